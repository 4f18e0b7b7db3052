/*
 * Runs an interactive ATM screen. A raycast within 1.1 units calls Enable, which hands the view to
 * this object's camera, shows the canvas and eases the camera to its stored pose. The canvas has
 * three top pages (main, putTake, balance), and only one is shown at a time. The put and withdraw
 * buttons reuse one form whose submit handler is rebuilt for each mode, and a timed delegate on
 * loader settles the money after a short wait. Disable eases the camera back to the player's
 * camera and hands the view back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ATM : Raycast
{
    /// <summary>
    /// Maximum raycast distance that still opens the ATM. It is also passed to the highlight
    /// component.
    /// </summary>
    private float castDistance = 1.1f;
    private ItemHighlight highlight;

    public GameObject gate;
    public Camera camer;
    public Canvas canvas;

    private Player pl;
    public AudioClip bibSound;
    public AudioClip takeSound;
    public AnimationCurve camMoveCurve;

    private Transform putTake, main, balance;
    private Transform[] arrayedPages;

    private NotifibleText notifTx;
    private InputField input;
    private label submit;

    public Texture2D cardAnim;

    GlobalLoader loader;

    /// <summary>
    /// The camera's local pose at startup. MoveCam eases toward it, and MoveBackCam restores it
    /// after handing the view back.
    /// </summary>
    Vector3 stpos;
    Quaternion strot;
    private void Start()
    {
        loader = Sing<GlobalLoader>.get;
        stpos = camer.transform.localPosition;
        strot = camer.transform.localRotation;
        corut = new SingleCoroutine(this);
        pl = Sing<Player>.get;
        highlight = gameObject.AddComponent<ItemHighlight>();
        highlight.outlined = false;
        highlight.SetData(castDistance, new ItemDescriptor.Code[] { new ItemDescriptor.Code(184, "Interact")}, CursorType.Computer, manualtags);


        main = canvas.transform.Find("main");
        balance = canvas.transform.Find("balance");
        putTake = canvas.transform.Find("putTake");

        // Only these three pages are hidden by DisableAll. The sub-pages under putTake are toggled
        // separately.
        arrayedPages = new Transform[] { main, putTake, balance };

        // Shared handler for both back buttons: beep, then return to the main page.
        Action act = () =>
        {
            BibSound();
            LoadMainPage();
        };

        balance.Find("back").GetComponent<label>().OnClick.AddListener(new UnityEngine.Events.UnityAction(() => act()));
        putTake.GetChild(0).Find("back").GetComponent<label>().OnClick.AddListener(new UnityEngine.Events.UnityAction(() => act()));

        main.Find("exit").GetComponent<label>().OnClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            BibSound();
            Disable();
        }));
        main.Find("puton").GetComponent<label>().OnClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            BibSound();
            LoadPutTakePage(true);
        }));
        main.Find("withdraw").GetComponent<label>().OnClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            BibSound();
            LoadPutTakePage(false);
        }));
        main.Find("check").GetComponent<label>().OnClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            BibSound();
            LoadBalancePage();
        }));
        notifTx = new NotifibleText(putTake.GetChild(0).Find("text").GetComponent<Text>(), null);
        submit = putTake.GetChild(0).Find("submit").GetComponent<label>();
        input = putTake.GetChild(0).Find("summ").GetComponent<InputField>();
        // Replaces a parsed number with its absolute value, so "-50" becomes "50". Text that does
        // not parse is left as typed. SetTextWithoutNotify keeps the rewrite from firing this
        // listener again.
        input.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<string>(x =>
        {
            int res;
            if (!int.TryParse(x, out res)) return;
            input.SetTextWithoutNotify(Mathf.Abs(res).ToString());
        }));
        notifTx.SetMainText(Language.ReadSentence(291));

        cardImage = putTake.GetChild(1).Find("anim").gameObject.AddComponent<AnimatedImage>();
        cardImage.Init(false,cardAnim);

        // The delegate stores each Transform at the index it is given. Later code uses index 0
        // (the form), 1 (the take-card page) and 2 (the waiting page), so putTake needs at least
        // three children.
        putTakeSubPages = new Transform[putTake.childCount];
        putTake.Edit(delegate (Transform x, int i)
        {
            putTakeSubPages[i] = x;
        });

        // Taking the card after a withdrawal closes the whole ATM, not just the page.
        putTakeSubPages[1].Find("take").GetComponent<label>().OnClick.AddListener(new UnityEngine.Events.UnityAction(() => { BibSound(); Disable(); }));
    }

    private void BibSound()
    {
        pl.PlaySound(bibSound, 0.1f);
    }

    void DisableAll()
    {
        arrayedPages.Modify(delegate (Transform x)
        {
            if (x.gameObject.activeSelf) x.gameObject.SetActive(false);
        });
    }
    void LoadMainPage()
    {
        DisableAll();
        main.gameObject.SetActive(true);
    }
    void LoadBalancePage()
    {
        DisableAll();
        balance.gameObject.SetActive(true);
        balance.Find("text").GetComponent<Text>().text = Language.ReadSentence(294) + Sing<Money>.get.cardmoney.val + Money.currency;
    }
    /// <summary>
    /// Children of putTake, filled in Start.
    /// </summary>
    private Transform[] putTakeSubPages;

    void LoadPutTakePage(bool put)
    {
        // Each visit opens on the form sub-page with the amount field cleared.
        DisableAll();
        putTakeSubPages[0].gameObject.SetActive(true);
        for (int i = 1; i < putTakeSubPages.Length; i++)
        {
            putTakeSubPages[i].gameObject.SetActive(false);
        }
        
        putTake.gameObject.SetActive(true);
        input.text = string.Empty;

        Money mn = Sing<Money>.get;

        // Clears the handler from the previous visit, so a put handler and a withdraw handler
        // never stack on one button.
        submit.OnClick.RemoveAllListeners();

        if (put)
        {
            submit.OnClick.AddListener(new UnityEngine.Events.UnityAction(() =>
            {
                BibSound();
                int val = 0;
                // Amounts that do not parse, or are 2 or less, are rejected; the smallest accepted
                // amount is 3.
                if (!int.TryParse(input.text, out val) || val <= 2)
                {
                    notifTx.AddNotify("<color=red>" + Language.ReadSentence(296) + "</color>", 1, false, true);
                    return;
                }
                if (mn.walletmoney.val < val)
                {
                    notifTx.AddNotify("<color=red>" + Language.ReadSentence(1700) + "</color>", 1, false, true);
                    return;
                }
                
                // Hiding the form removes the submit button while the wait runs, so the transfer
                // cannot be started twice.
                putTakeSubPages[0].gameObject.SetActive(false);
                putTakeSubPages[2].gameObject.SetActive(true);

                float timer = 0;
                // The delegate returns false while its own timer is at 2 seconds or less. After
                // that it charges val with PayType.Wallet, adds val with PayType.Card, returns to
                // the main page and returns true. For val 50, the wallet check needs at least 50
                // and 50 then moves to the card.
                loader.Updater(()=> 
                {
                    if (timer > 2f)
                    {
                        mn.MakePurchase(val, PayType.Wallet);
                        mn.AddMoney(val, PayType.Card);
                        pl.PlaySound(PhoneSounds.Payment);
                        LoadMainPage();
                        return true;
                    }
                    else
                    {
                        timer += Time.deltaTime;
                        return false;
                    }
                });
            }));
        }
        else
        {
            submit.OnClick.AddListener(new UnityEngine.Events.UnityAction(() =>
            {
                BibSound();
                int val = 0;
                if (!int.TryParse(input.text, out val) || val <= 2 )
                {
                    notifTx.AddNotify("<color=red>" + Language.ReadSentence(296) + "</color>", 1, false, true);
                    return;
                }
                // A withdrawal is checked against the card balance instead of the wallet.
                if (mn.cardmoney.val < val)
                {
                    notifTx.AddNotify("<color=red>" + Language.ReadSentence(1700) + "</color>", 1, false, true);
                    return;
                }

                putTakeSubPages[0].gameObject.SetActive(false);
                putTakeSubPages[2].gameObject.SetActive(true);

                pl.PlaySound(takeSound, 0.5f);

                float timer = 0;
                // Same waiting pattern with a 3-second threshold. At the end the card is charged
                // and a money object worth val is created. It sits 0.01 units in front of the gate
                // and 0.1 units toward the gate's negative right axis, with this ATM's rotation.
                // The take-card sub-page is then shown.
                loader.Updater(() =>
                {
                    if (timer > 3) {
                        mn.MakePurchase(val, PayType.Card);
                        MoneyStack.CreateMoney(gate.transform.position + gate.transform.forward * 0.01f - gate.transform.right * 0.1f, transform.rotation, val);
                        putTakeSubPages[2].gameObject.SetActive(false);
                        putTakeSubPages[1].gameObject.SetActive(true);

                        cardImage.Animate(true, 2, 4, 2);
                        return true;
                    }
                    else
                    {
                        timer += Time.deltaTime;
                        return false;
                    }
                });
            }));
        }
    }

    AnimatedImage cardImage;
    SingleCoroutine corut;
    /// <summary>
    /// Camera returned by pl.ChangeView in Enable. MoveBackCam reads it, so Disable only works
    /// after Enable, and MoveBackCam clears it at the end.
    /// </summary>
    Camera playerCam;

    /// <summary>
    /// Eases from the pose Enable copied from the player camera to stpos/strot. The ease is
    /// camMoveCurve evaluated at elapsed/time. The final snap puts the camera exactly on target
    /// even when the last frame overshoots time, and the cursor is marked busy only once the move
    /// is finished.
    /// </summary>
    IEnumerator MoveCam(float time)
    {
        float timer = 0;
        Quaternion locrot = camer.transform.localRotation;
        Vector3 locpos = camer.transform.localPosition;
        float delta = 0;
        while (timer < time)
        {
            yield return null;
            timer += Time.deltaTime;
            delta = camMoveCurve.Evaluate(timer / time);

            camer.transform.localPosition = Vector3.Lerp(locpos, stpos, delta);
            camer.transform.localRotation = Quaternion.Lerp(locrot, strot, delta);
        }
        camer.transform.localPosition = stpos;
        camer.transform.localRotation = strot;
        CursorData.Busy("atm");
        corut.EndCoroutine();
    }

    IEnumerator MoveBackCam(float time)
    {
        float timer = 0;
        float delta = 0;
        Vector3 currPos = camer.transform.localPosition;
        Quaternion currRot = camer.transform.localRotation;
        while (timer < time)
        {
            yield return null;
            timer += Time.deltaTime;
            delta = camMoveCurve.Evaluate(timer / time);

            // The player camera's world pose is converted into this transform's local space, so
            // the target follows the player camera even if it moves during the ease.
            camer.transform.localPosition = Vector3.Lerp(currPos, transform.InverseTransformPoint(playerCam.transform.position), delta);
            camer.transform.localRotation = Quaternion.Lerp(currRot, Quaternion.Inverse(transform.rotation) * playerCam.transform.rotation, delta);
        }
        camer.gameObject.SetActive(false);
        pl.ReturnView();
        playerCam = null;
        // Resetting the local pose leaves the disabled camera at its stored position.
        camer.transform.localPosition = stpos;
        camer.transform.localRotation = strot;
        canvas.gameObject.SetActive(false);
        Sing<CursorFade>.get.Fade(CursorType.Default, 0.1f);
        corut.EndCoroutine();
    }

    void Enable()
    {
        playerCam = pl.ChangeView();
        // The ATM camera starts exactly where the player's view is, so MoveCam eases from there
        // with no jump.
        camer.transform.position = playerCam.transform.position;
        camer.transform.rotation = playerCam.transform.rotation;

        camer.gameObject.SetActive(true);
        LoadMainPage();
        canvas.gameObject.SetActive(true);
        Utils.LateStart(5, ()=>Sing<CursorFade>.get.Fade(CursorType.Empty, 0.1f));
        Sing<LeftMenu>.get.Hide();

        corut.StartCoroutine(MoveCam(0.8f));
    }

    void Disable()
    {
        // Releases the "atm" cursor claim made at the end of MoveCam, before the camera starts
        // moving back.
        CursorData.Free("atm");
        corut.StartCoroutine(MoveBackCam(0.8f));
    }

    public override void OnRaycast(float dist)
    {
        if (dist > castDistance) return;

        Enable();
    }
}
