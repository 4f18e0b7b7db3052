/*
 * Ibay profile page. It wires its buttons to the tracking, saved, reviews and fines windows. Every
 * time the page is enabled it refreshes the basket, the rating stars and the sell count from
 * personalData.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageProfile : MonoBehaviour
{
    Ibay main;
    public Transform rater;
    Rater rating;
    public Text sellcount;
    public label tracking;
    public label saved;
    public label reviews;
    public label fines;
    void Awake()
    {
        main = GetComponentInParent<Ibay>();
        rating = new Rater(rater);

        tracking.OnClick.RemoveAllListeners();
        saved.OnClick.RemoveAllListeners();
        reviews.OnClick.RemoveAllListeners();
        tracking.OnClick.AddListener(()=>
        {
            main.tracking.Open();
            main.PlayShot(PhoneSounds.OpenWindow);
        });
        saved.OnClick.AddListener(() =>
        {
            main.saves.Open();
            main.PlayShot(PhoneSounds.OpenWindow);
        });
        reviews.OnClick.AddListener(() =>
        {
            main.reviewList.Open();
            main.PlayShot(PhoneSounds.OpenWindow);
        });
        fines.OnClick.AddListener(() =>
        {
            main.getFines.Open();
            main.PlayShot(PhoneSounds.OpenWindow);
        });
    }
    /// <summary>
    /// Runs on each show, so the rating and sell count reflect any changes made while the page was
    /// hidden.
    /// </summary>
    private void OnEnable()
    {
        main.basket.Update();
        rating.SetRating(main.personalData.myRating);
        sellcount.text = main.personalData.mySells.ToString();
    }
    void Start()
    {

    }

}
