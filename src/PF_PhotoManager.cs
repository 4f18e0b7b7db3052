/*
 * Shows the camera's saved photos as a grid of thumbnails. When Open gets a non-null callback,
 * clicking a photo hands it to that callback and closes the window; with null, the photo opens in
 * the PhonePhotos viewer. Awake is guarded by inited because Open calls it directly, possibly
 * before Unity does. Start subscribes to changes in allImages and rebuilds the grid only while the
 * window is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class PF_PhotoManager : MonoBehaviour
{
    Phone ph;
    PhoneCamera phcam;
    PhonePhotos phphotos;

    public event System.Action onexit = delegate { };
    bool inited = false;
    public label exit;
    public GameObject photoPref;
    public Transform photoPivot;
    public ParentedWindow prtWind;
    public UnityEngine.UI.Text textlabel;

    System.Action<InformedTexture> selected;
    public void Awake()
    {
        if (inited) return;
        inited = true;
        prtWind = new ParentedWindow(transform);
        ph = Sing<Phone>.get;
        phcam = GetComponentInParent<PhoneCamera>();
        phphotos = GetComponentInParent<PhonePhotos>();

        exit.OnClick.AddListener(() =>
        {
            Exit();
            ph.PlayShot(PhoneSounds.CloseWindow);
        });
    }
    private void Start()
    {
        phcam.allImages.Register((x) =>
        {
            if (!gameObject.activeSelf) return;
            UpdateLabel();
        });
    }
    void Exit()
    {
        Sing<Phone>.get.ShutDown(this.gameObject);
        onexit();
        onexit = delegate { };
        prtWind.Close();

    }
    void UpdateLabel()
    {
        // Existing thumbnails are destroyed before the list is rebuilt, so repeated updates do not
        // stack duplicates.
        Utils.Edit(photoPivot, (x, y) => UnityEngine.Object.Destroy(x.gameObject));

        if(selected!=null)
        {
            textlabel.text = Language.ReadSentence(73, true);
        }
        else
        {
            textlabel.text = Language.ReadSentence(72, true);
        }


        for (int i = 0; i < phcam.allImages.Count; i++)
        {
            // curr is captured per iteration, so each click handler refers to its own photo.
            var curr = phcam.allImages[i];
            int id = i;
            GameObject prt = Instantiate(photoPref, photoPivot);
            prt.gameObject.SetActive(true);
            prt.GetComponent<RawImage>().texture = curr.texture;
            prt.GetComponent<Rawlabel>().OnClick.AddListener(() =>
            {
                if(selected != null)
                {
                    selected(curr);
                    Exit();
                    ph.PlayShot(PhoneSounds.Click);

                }
                else
                {
                    ph.PlayShot(PhoneSounds.OpenWindow);

                    phphotos.ShowPhoto(prtWind, curr);

                }
            });

        }
    }
    /// <summary>
    /// selected stays set until the next Open, which decides between pick mode and browse mode.
    /// </summary>
    public void Open(System.Action<InformedTexture> selected)
    {
        Awake();
        onexit = delegate { };
        ph.ShowUp(this.gameObject);
        this.selected = selected;

        UpdateLabel();
    }
}
