/*
 * Shows thumbnails of every photo in PhoneCamera.allImages. The page rebuilds them on enable and
 * whenever the list changes while the page is active. Clicking a thumbnail opens the photo viewer
 * nested in this page's ParentedWindow, and going home or hiding the phone closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhotoPage : MonoBehaviour
{
    Phone phone;
    PhoneCamera phonecam;
    PhonePhotos phonephotos;
    ParentedWindow prtWind;
    public GameObject imagepref;
    public Transform pivot;
    void Awake()
    {
        phone = Sing<Phone>.get;
        phonecam = phone.GetComponent<PhoneCamera>();
        phonephotos = phone.GetComponent<PhonePhotos>();
        prtWind = new ParentedWindow(transform);
    }
    void Start()
    {
        phonecam.allImages.Register(x => { 
            // Changes are skipped while the page is inactive; OnEnable rebuilds the thumbnails
            // when it is shown again.
            if(!gameObject.activeSelf)return;
            UpdateLabel();
        });
        phone.home += Close;
        Sing<LeftMenu>.get.OnPhoneHide += Close;
    }
    void Close(){
        prtWind.Close();
    }
    void UpdateLabel()
    {
        Utils.Edit(pivot, delegate (Transform x, int y)
        {
            Destroy(x.gameObject);
        });
        for (int i = 0; i < phonecam.allImages.Count; i++)
        {
            // The loop variable i is one variable shared by every closure, so each thumbnail
            // captures its own copy in id.
            int id = i;
            GameObject imagec = Instantiate(imagepref, pivot);
            imagec.SetActive(true);
            imagec.GetComponent<RawImage>().texture = phonecam.allImages[id].texture;
            imagec.GetComponent<Rawlabel>().OnClick.AddListener(delegate ()
            {
                phonephotos.ShowPhoto(prtWind, phonecam.allImages[id]);
            });
        }
    }
    void OnEnable()
    {
        UpdateLabel();
    }
}
