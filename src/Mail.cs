/*
 * Runs an in-world mail terminal: Mailman is a raycast target that opens MailDialog, passing
 * itself as the dialog data, and owns the send and pick-up colliders, spawn points and a camera
 * that renders into a 256x256 render texture. MailDialog switches between a pick-up list of bought
 * items not flagged OnWay, a shipping-code entry panel and a send panel that shows the camera
 * image every 0.2 seconds. Sending goes through Mailman.CanSend, which matches the code to one of
 * the player's sell listings and inspects what lies in the send area. A bare sold item gets boxed
 * first, and a matching box is then shipped. LanguageFile parses a brace-and-bracket text file
 * into lists of sentences keyed by id.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Steamworks;
using System.Text.RegularExpressions;

using Random = UnityEngine.Random;

public class MailDialog : PlayerDialog
{
    /// <summary>
    /// Main buttons; hidden while the code or send panel is open, shown again when those panels
    /// close by escape and in OnClose.
    /// </summary>
    public label getButton;
    public label sendButton;

    public Transform sendDialog;
    public RawImage sendWindow;
    public Text sendtext;
    /// <summary>
    /// Built in Start around sendtext; carries the item name and red error notices on the send
    /// panel.
    /// </summary>
    NotifibleText sendNotifer;
    public label send;
    public Text sendlabtext;
    /// <summary>
    /// currsell and shipcode are set together on the first frame of the send panel's opening
    /// animation, and later CanSend and SendPackage calls use shipcode.
    /// </summary>
    SellItem currsell;
    string shipcode;

    public Transform enterCode;
    public label codesendlab;
    public InputField codeField;

    public RectTransform getDialog;
    public Transform gt_pack_pivot;
    public GameObject pack_instance;

    public Sprite card;
    public Sprite wallet;

    public Text packinfo;
    public Text payInfo;
    public Image paymentIco;
    public label take_pack;

    IbayItem currentItem;
    label currLabel;

    /// <summary>
    /// Holds the camera refresh loop; Reset in OnClose and in the send panel's escape handler stops
    /// it.
    /// </summary>
    SingleCoroutine cameraupdater;
    UIAnimer animer;
    DataShower shower;

    Ibay ibay;
    Player pl;
    Phone ph;
    Mailman man;
    /// <summary>
    /// Renders cam by hand every interval seconds of real time, so a zero timeScale does not stall
    /// it; it loops until the owning coroutine is stopped.
    /// </summary>
    System.Collections.IEnumerator cameraUpdate(Camera cam, float interval)
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(interval);
            cam.Render();
        }
    }

    /// <summary>
    /// Stores the selection that take_pack will pay for and fills both info texts from localized
    /// sentence ids plus the item's fields.
    /// </summary>
    void UpdateInfo(IbayItem item)
    {
        currentItem = item;
        packinfo.text = Language.ReadSentence(95, true) + ":\n" + currentItem.name + "\n" + Language.ReadSentence(97,true) + ": " + Language.ReadSentence(currentItem.seller.name, true) + "\n" + Language.ReadSentence(96, true) + ": " + currentItem.deliveryDay.sData;
        payInfo.text = Language.ReadSentence(94, true) + ": " + currentItem.deliveryPrice+"$";
    }

    /// <summary>
    /// Does nothing unless the send button is visible; the label switches from sentence 116 to 90
    /// when CanSend reports a box in the send area, whatever CanSend returns.
    /// </summary>
    void UpdateSendButton()
    {
        if (!send.gameObject.activeInHierarchy) return;

        IbaySold seld;
        BoxedItem boxitm;
        int retc;
        man.CanSend(shipcode, out seld, out boxitm, out retc);
        sendlabtext.text = Language.ReadSentence(116, true);
        if (boxitm != null) sendlabtext.text = Language.ReadSentence(90, true);
    }

    void SendCodeActive()
    {
        codeField.text = "";
    }

    /// <summary>
    /// Needs man from LoadData and currsell from the code check; points the preview at the
    /// mailman's render texture and starts refreshing it at 0.2 s.
    /// </summary>
    void snddiaActive()
    {
        sendWindow.texture = man.tex;
        cameraupdater.StartCoroutine(cameraUpdate(man.cam, 0.2f));
        sendlabtext.text = Language.ReadSentence(116, true);
        sendNotifer.SetMainText(Language.ReadSentence(95, true) + ":\n" + currsell.name);

        UpdateSendButton();
    }

    /// <summary>
    /// Rebuilds the pick-up list on every opening: clears the selection, hides take_pack, removes
    /// earlier rows, then adds one row per bought item that is not OnWay.
    /// </summary>
    void gtdiaActive()
    {
        currLabel = null;
        currentItem = null;
        packinfo.text = "";
        payInfo.text = "";
        take_pack.gameObject.SetActive(false);

        gt_pack_pivot.Edit((Transform x, int y) => Destroy(x.gameObject));

        var reversepack = ibay.buyedItems;
        for(int i=0;i<reversepack.Count;i++)
        {
            IbayItem itm = reversepack[i];
            if (itm.OnWay) continue;

            GameObject instant = Instantiate(pack_instance, gt_pack_pivot);
            instant.SetActive(true);
            // A row's first child is the clickable label, and that label's second child is the
            // text showing sentence 98 and the seller name.
            label lab = instant.transform.GetChild(0).GetComponent<label>();
            lab.transform.GetChild(1).GetComponent<Text>().text = Language.ReadSentence(98, true)+Language.ReadSentence(itm.seller.name, true);


            // itm and lab are per-iteration locals, so each listener keeps its own row; the
            // previous row goes back to white, the new one turns grey (0.7), and take_pack appears
            // only once something is selected.
            lab.OnClick.AddListener(() =>
            {
                pl.PlaySound(PhoneSounds.SelectPaper, 0.2f);
                if (currLabel != null) currLabel.ChangeMainColor(Color.white);
                currLabel = lab;
                currLabel.ChangeMainColor(new Color(0.7f, 0.7f, 0.7f));
                take_pack.gameObject.SetActive(true);
                UpdateInfo(itm);
            });
        }
    }

    void ActiveMainButtons(bool state)
    {
        getButton.gameObject.SetActive(state);
        sendButton.gameObject.SetActive(state);
    }

    void Start()
    {
        cameraupdater = new SingleCoroutine(this);
        ibay = Sing<Ibay>.get;
        shower = Sing<DataShower>.get;
        pl = Sing<Player>.get;
        ph = Sing<Phone>.get;

        var gl = Sing<GlobalLoader>.get;
        
        sendNotifer = new NotifibleText(sendtext);
        // Each sub-panel handler plays a shrink animation and only applies while that panel is
        // active; the code and send panels also restore the main buttons, and the send panel also
        // stops the camera loop.
        gl.WantEscape(this, () => CloseDialog(), () => gameObject.activeInHierarchy, false, 10);
        // The curve is sampled at 1 - y, so the scale runs from the curve's end value toward its
        // start value as the animation progresses.
        gl.WantEscape(getDialog,()=> animer.Animate(getDialog.gameObject, (x, y, z) => { y = shower.curve.Evaluate(1f - y); getDialog.transform.localScale = new Vector3(y, y, 1); },0.25f, (x) => getDialog.gameObject.SetActive(false) ,true),
            ()=>getDialog.gameObject.activeInHierarchy,false,20);
        gl.WantEscape(sendDialog, () => animer.Animate(sendDialog.gameObject, (x, y, z) => { y = shower.curve.Evaluate(1f - y); sendDialog.transform.localScale = new Vector3(y, y, 1); }, 0.25f, (x) => { sendDialog.gameObject.SetActive(false); ActiveMainButtons(true);cameraupdater.Reset(); }, true),
            () => sendDialog.gameObject.activeInHierarchy, false, 22);
        gl.WantEscape(enterCode, () => animer.Animate(enterCode.gameObject, (x, y, z) => { y = shower.curve.Evaluate(1f - y); enterCode.transform.localScale = new Vector3(y, y, 1); }, 0.25f, (x) => { enterCode.gameObject.SetActive(false); ActiveMainButtons(true); }, true),
            () => enterCode.gameObject.activeInHierarchy, false, 23);

        // The escape lambdas above read animer only when invoked, so assigning it here after
        // registering them still works.
        animer = Sing<Ibay>.get.uianimer;
        animer.Register(getDialog.gameObject);
        animer.Register(sendDialog.gameObject);
        animer.Register(enterCode.gameObject);

        getButton.OnClick.AddListener(()=>
        {
            animer.Animate(getDialog.gameObject, (x, y, z) =>
            {
                // On the first frame of the opening animation (z true, y 0) the panel is activated
                // and filled; scale is 0.7 + 0.3 × curve(y), e.g. a curve value of 0.5 gives 0.85.
                if (z&&y == 0f)
                {
                    getDialog.gameObject.SetActive(true);
                    gtdiaActive();
                }
                y = shower.curve.Evaluate(y);
                getDialog.transform.localScale = new Vector3(0.7f + 0.3f * y, 0.7f + 0.3f * y, 1f);
            }, 0.25f,null,true);
        });

        sendButton.OnClick.AddListener(() =>
        {
            animer.Animate(enterCode.gameObject, (x, y, z) =>
            {
                if (z && y == 0f)
                {
                    enterCode.gameObject.SetActive(true);
                    SendCodeActive();
                    ActiveMainButtons(false);
                }
                y = shower.curve.Evaluate(y);
                enterCode.transform.localScale = Vector3.one*0.7f+Vector3.one*0.3f*y;
            }, 0.25f, null, true);
        });

        take_pack.OnClick.AddListener(() =>
        {
            if (currentItem == null) return;

            Money m = Sing<Money>.get;
            // tm keeps the item because currentItem is cleared right after Buy returns, while the
            // payment callback may run later.
            CloseDialog();
            var tm = currentItem;
            m.Buy(() => tm.deliveryPrice,(x) =>
            {
                // Only a successful payment marks the item taken in Ibay and spawns its box at the
                // pick-up point.
                if (!x) return;
                ibay.TakeDeliveredItem(tm);
                man.TakePackage(tm);
            });
            currentItem = null;
        });

        // Strips every character outside this set after uppercasing, e.g. "ab5c" becomes "ABC".
        var regignore = new Regex("[^ABCDFG123467]");

        codeField.onValueChanged.AddListener((string x) =>
        {
            string main = regignore.Replace(x.ToUpper(), "");
            // SetTextWithoutNotify keeps the rewrite from firing onValueChanged again.
            codeField.SetTextWithoutNotify(main);
        });
        codeField.onEndEdit.AddListener((string x) =>
        {
            string main = regignore.Replace(x.ToUpper(), "");
            codeField.SetTextWithoutNotify(main);
        });
        codesendlab.OnClick.AddListener(() =>
        {
            // Only a code that matches a sell item marked reserved opens the send panel; any other
            // code plays the refusal sound, shows error 114 and empties the field.
            var frl = ibay.FindSellItemCode(codeField.text);
            if (frl!=null&&frl.reserved)
            {
                animer.Animate(sendDialog.gameObject, (x, y, z) =>
                {
                    if (z && y == 0f)
                    {
                        currsell = frl;
                        shipcode = codeField.text;
                        sendDialog.gameObject.SetActive(true);
                        snddiaActive();
                    }
                    y = shower.curve.Evaluate(y);
                    sendDialog.transform.localScale = new Vector3(0.7f + 0.3f * y, 0.7f + 0.3f * y, 1f);
                }, 0.25f, null, true);
                // The code panel is hidden at once without its own closing animation.
                enterCode.gameObject.SetActive(false);

                ph.PlayShot(PhoneSounds.SelectPaper);
            }
            else
            {
                ph.PlayShot(PhoneSounds.No);
                Sing<ErrorHandler>.get.ShowError(114, ErrorType.Negative);
                codeField.text = "";
            }
        });

        send.OnClick.AddListener(()=>
        {
            ph.PlayShot(PhoneSounds.SelectPaper);

            IbaySold seld;
            BoxedItem boxitm;
            int retc;
            if (!man.CanSend(shipcode,out seld,out boxitm,out retc))
            {
                sendNotifer.AddNotify("<color=red>"+Language.ReadSentence(retc, true)+"</color>" , 0.8f, false, true);
            }
            else
            {
                // A bare sold item in the send area is boxed in place; the label refresh is
                // deferred via LateStart so that the next CanSend call can find the new box.
                if (seld != null)
                {
                    man.CreatePackage(seld);
                    Utils.LateStart(2, UpdateSendButton);
                }
                else if (boxitm != null)
                {
                    // The box is shipped; success shows message 117 and closes the whole dialog,
                    // and failure leaves the panel open.
                    if (man.SendPackage(shipcode, boxitm))
                    {
                        Sing<ErrorHandler>.get.ShowError(117, ErrorType.Positive);
                        CloseDialog();
                    }
                }
            }
        });
    }

    void OnDestroy()
    {
        var gl = Sing<GlobalLoader>.get;
        // The loader may already be gone during teardown, so the four escape handlers are only
        // removed when it exists.
        if (gl != null)
        {
            gl.LeftEscape(this);
            gl.LeftEscape(getDialog);
            gl.LeftEscape(sendDialog);
            gl.LeftEscape(enterCode);
        }
    }

    /// <summary>
    /// Puts the dialog back to its main state with all three sub-panels hidden, and stops the
    /// camera loop.
    /// </summary>
    public override void OnClose()
    {
        getDialog.gameObject.SetActive(false);
        sendDialog.gameObject.SetActive(false);
        enterCode.gameObject.SetActive(false);
        getButton.gameObject.SetActive(true);
        sendButton.gameObject.SetActive(true);
        cameraupdater.Reset();
    }

    public override void LoadData(object data)
    {
        // data must be a Mailman; anything else makes the cast throw InvalidCastException.
        man = (Mailman)data;
    }
}

public class Mailman : Raycast
{
    /// <summary>
    /// The first sell item whose ship code equals sendcode is the target, else code 114. Then the
    /// first unparented collider in the send area that carries IbaySold or BoxedItem decides: a
    /// matching item id returns true, a mismatch or a box id of -1 gives 113, and nothing found
    /// gives 112. product and boxed come from the same collider, so both can be set.
    /// </summary>
    public bool CanSend(string sendcode,out IbaySold product,out BoxedItem boxed,out int retcode)
    {
        var ib = Sing<Ibay>.get;
        SellItem item = null;
        product = null;
        boxed = null;

        for(int i=0;i<ib.mySellItems.Count;i++)
        {
            if (ib.mySellItems[i].GetShipCode() == sendcode)
            {
                item = ib.mySellItems[i];
                break;
            }
        }

        if (item == null)
        {
            retcode = 114;
            return false;
        }

        retcode = 0;
        // OverlapBox takes half sizes, and Bounds.extents is half the world AABB of the send
        // collider, so the query covers exactly that axis-aligned box.
        var colls = Physics.OverlapBox(sendBounds.bounds.center, sendBounds.bounds.extents, Quaternion.identity);
        foreach(var x in colls)
        {
            if (x.transform.parent != null) continue;
            product = x.transform.GetComponent<IbaySold>();
            boxed = x.transform.GetComponent<BoxedItem>();

            if (product != null)
            {
                if (product.item.getId != item.item.getId)
                {
                    retcode = 113;
                    return false;
                }
                return true;
            }
            else if (boxed != null)
            {
                if (item.item.getId != boxed.GetItemID() || boxed.GetItemID()==-1)
                {
                    retcode = 113;
                    return false;
                }
                return true;
            }
        }
        retcode = 112; return false;
    }

    ItemHighlight itemdescr;
    public Collider getBounds;
    public Collider sendBounds;
    public Transform getSpawn;
    public Transform junkSpawn;
    public Camera cam;
    public RenderTexture tex;

    /// <summary>
    /// Maximum raycast distance for opening the dialog; the same value goes to the highlight in
    /// Start.
    /// </summary>
    float distance = 1.7f;
    public override void OnRaycast(float dist)
    {
        if (dist > distance) return;
        Sing<Player>.get.OpenDialog<MailDialog>(this,this);
    }

    /// <summary>
    /// Spawns prefab 623 as a box around the sold item, landed from the bottom centre of the send
    /// area, e.g. a centre y of 1.0 with extents y of 0.5 starts it at 0.5.
    /// </summary>
    public BoxedItem CreatePackage(IbaySold item)
    {
        BoxedItem boxinst = Sing<GlobalLoader>.get.CreateItem(623).GetComponent<BoxedItem>();
        Bounds bounds = sendBounds.bounds;
        boxinst.PackItem(item.item,true, true);
        boxinst.transform.position = Utils.LandedSpawn(bounds.center - bounds.extents.y * Vector3.up, boxinst.collid);
        return boxinst;
    }

    /// <summary>
    /// Rebuilds a real item from the box's stored id, loads the box contents into it and hands it
    /// to Ibay; only when Ibay accepts are both the box and the rebuilt item destroyed.
    /// </summary>
    public bool SendPackage(string code,BoxedItem item)
    {
        Ibay ib = Sing<Ibay>.get;
        if (item.GetItemID() == -1) return false;

        Item inst = Sing<GlobalLoader>.get.CreateItem(item.GetItemID());
        item.LoadIn(inst);
        bool add = ib.SendItem(code, inst.GetComponent<IbaySold>());
        if (add)
        {
            Destroy(item.gameObject);
            Destroy(inst.gameObject);
        }
        return add;
    }

    /// <summary>
    /// Spawns a box at the pick-up point holding the bought item's id; the callback copies the
    /// stored wear onto the packed object's TechnicItem.
    /// </summary>
    public void TakePackage(IbayItem item)
    {
        BoxedItem itms = Sing<GlobalLoader>.get.CreateItem(623).GetComponent<BoxedItem>();
        itms.PackItem(item.item.getId, (GameObject x) => x.GetComponent<TechnicItem>().SetWearTearExtern(item.weartear),true);
        itms.transform.position = Utils.LandedSpawn(getSpawn.transform.position,itms.collid);
    }

    /// <summary>
    /// The highlight and LOD components are added after LateStart, while the render texture is
    /// allocated immediately as 256x256 ARGB32 with no depth buffer.
    /// </summary>
    private void Start()
    {
        Utils.LateStart(1, () =>
        {
            itemdescr = gameObject.AddComponent<ItemHighlight>();
            itemdescr.outlined = false;
            itemdescr.SetData(distance, new[] { new ItemDescriptor.Code(88, "Interact") });
            LODItem lod = gameObject.AddComponent<LODItem>();
            lod.hideGameObject = true;
        });
        tex = RenderTexture.GetTemporary(new RenderTextureDescriptor(256,256,RenderTextureFormat.ARGB32,0));
        cam.targetTexture = tex;
    }

    private void OnDestroy()
    {
        // The texture came from GetTemporary, so it goes back through ReleaseTemporary.
        if (tex!=null)RenderTexture.ReleaseTemporary(tex);
    }

}

public static class LanguageFile
{
    /// <summary>
    /// Reads eng.ln, rus.ln or trk.ln, picked by the enum's index, from a lang folder beside the
    /// data folder; returns null if the file is missing. After "{id}", each entry runs up to the
    /// next '[', and "[[" ends the block, e.g. "{5}Hello[World[[" gives 5 → ["Hello", "World"].
    /// </summary>
    public static Dictionary<int, List<string>> LoadLanguage(LanguageType langType)
    {
        string path = Directory.GetParent(Application.dataPath).FullName+ "/lang/"+(new string[] { "eng.ln", "rus.ln", "trk.ln" })[(int)langType];
        if (!File.Exists(path)) return null;

        FileStream stream = new FileStream(path, FileMode.Open);
        stream.Position = 0;
        StreamReader strm = new StreamReader(stream,System.Text.Encoding.UTF8);
        string main = strm.ReadToEnd();
        strm.Close(); strm.Dispose();
        int i = 0;

        Dictionary<int, List<string>> retvl = new Dictionary<int, List<string>>();
        List<string> curr = new List<string>();

        int idex = 0;
        int len = 0;
        int pos = 0;

        while (i < main.Length)
        {
            if (main[i] == '{')
            {
                // curr is reused across blocks, so each finished block is stored as a copy.
                curr.Clear();

                i++;
                pos = i;
                len = 0;
                while (main[i] != '}')
                {
                    len++;
                    i++;
                }
                // A non-numeric id makes int.Parse throw FormatException, and a missing '}' or '['
                // runs past the end of the string and throws.
                idex = int.Parse(main.Substring(pos, len));
                // The non-short-circuit | always reads main[i + 1]; this loop stops only when i
                // sits on "[[".
                while (main[i] != '[' | main[i + 1] != '[')
                {
                    i++; pos = i; len = 0;

                    while (main[i] != '[')
                    {
                        len++;
                        i++;
                    }
                    curr.Add(main.Substring(pos, len));
                }
                // Dictionary.Add throws ArgumentException when an id repeats.
                retvl.Add(idex, new List<string>(curr));
            }
            else
            {
                i++;
            }
        }
        return retvl;
    }
}
