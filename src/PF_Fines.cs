/*
 * Lists the user's outstanding fines and lets each one be paid. UpdateLabel rebuilds one row per
 * fine, using child indices 2 to 5 of productPref for the type, the data, the pay button and the
 * cost. Paying removes the fine through main.fines.Change. The listener registered in Awake then
 * rebuilds the list while the window is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class PF_Fines : MonoBehaviour
{
    Ibay main;
    public label exit;
    public GameObject productPref;
    public Transform pivot;
    void Awake()
    {
        main = GetComponentInParent<Ibay>();
        exit.OnClick.AddListener(() =>
        {
            Exit();
            main.PlayShot(PhoneSounds.CloseWindow);
        });
        // Fires when the fines list changes, and refreshes only while this window is shown.
        main.fines.Register(x =>
        {
            if (!gameObject.activeInHierarchy) return;
            UpdateLabel();
        });
    }
    public event System.Action onexit;
    void Exit()
    {
        Sing<Phone>.@get.ShutDown(gameObject);
        onexit();
        onexit = () => { };
    }
    void UpdateLabel()
    {
        pivot.Edit((x, y) => Object.Destroy(x.gameObject));
        string[] dataholder = new string[]
        {
            ": ", "$"
        };
        for (int x = 0; x < main.fines.Count; x++)
        {
            IbayFine fine = main.fines[x];
            GameObject val = Object.Instantiate(productPref, pivot);
            val.SetActive(true);
            val.transform.GetChild(2).GetComponent<Text>().text = Language.ReadSentence(fine.typename);
            val.transform.GetChild(3).GetComponent<Text>().text = fine.data.sData;
            label payFine = val.transform.GetChild(4).GetComponent<label>();
            // Each button captures its own fine. A successful payment removes exactly that entry,
            // and a failed one only plays the refusal sound.
            payFine.OnClick.AddListener(() => {
                if (Sing<PhoneWallet>.@get.MakePayment(fine.finecost, main.header))
                {
                    main.fines.Change(list => list.Remove(fine));
                    Sing<Phone>.@get.PlayShot(PhoneSounds.Payment, 0.2f);
                }
                else
                {
                    Sing<Phone>.@get.PlayShot(PhoneSounds.No);
                }
            });
            // Produces text such as the sentence 55 label, then ": 40$" for a cost of 40.
            val.transform.GetChild(5).GetComponent<Text>().text = $"{Language.ReadSentence(55)}{dataholder[0]}{fine.finecost}{dataholder[1]}";

        }
    }
    public void Open()
    {
        gameObject.SetActive(true);
        onexit = () => { };
        transform.SetAsLastSibling();
        UpdateLabel();
    }
}
