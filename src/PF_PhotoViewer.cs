/*
 * Shows a single photo with a trash button that removes it from the camera's image list and closes
 * the viewer. Awake is guarded so that Open can call it safely before Unity does.
 */
using UnityEngine;

public class PF_PhotoViewer : MonoBehaviour
{
    Phone ph;
    PhoneCamera phcam;
    PhonePhotos phphotos;

    public event System.Action onexit = delegate { };
    bool inited = false;
    public label exit;
    public UnityEngine.UI.RawImage image;
    public label trash;
   
    public void Awake()
    {
        if (inited) return;
        inited = true;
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
    }
    void Exit()
    {
        Sing<Phone>.get.ShutDown(this.gameObject);
        onexit();
        onexit = delegate { };
    }
    public void Open(InformedTexture tex)
    {
        Awake();
        onexit = delegate { };
        ph.ShowUp(this.gameObject);

        image.texture = tex.texture;

        // Handlers from earlier opens are dropped; otherwise one press would also remove photos
        // viewed before.
        trash.OnClick.RemoveAllListeners();
        trash.OnClick.AddListener(() => 
        {
            phcam.RemoveImage(tex);

            ph.PlayShot(PhoneSounds.No);

            Exit();
        });
    }
}
