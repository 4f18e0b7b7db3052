/*
 * Drives a star rating widget from a Transform with a "stars" child holding star Images and a
 * "number" Text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
public struct Rater
{
    Transform main;
    Image[] stars;
    Text number;
    public Rater(Transform t)
    {
        main = t;
        stars = main.Find("stars").GetComponentsInChildren<Image>();
        number = main.Find("number").GetComponent<Text>();
    }
    /// <summary>
    /// Rounds to a whole star count; 3.6 colors four stars and greys the rest. Mathf.RoundToInt
    /// sends .5 to the even integer, so 2.5 gives two stars.
    /// </summary>
    public void SetRating(float val)
    {
        int starIndx = Mathf.RoundToInt(val);
        for (int i = 0; i < starIndx; i++)
        {
            stars[i].color = Ibay.ratingColor;
        }
        for (int i = starIndx; i < stars.Length; i++)
        {
            stars[i].color = new Color(0.7f, 0.7f, 0.7f);
        }
        number.text = System.Math.Round(val, 1).ToString();
    }
}
