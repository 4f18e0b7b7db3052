/*
 * ParentedWindow records windows that were moved under another window's transform. Closing it
 * first closes any nested windows, then returns each one to a holder and deactivates it.
 * PhonePhotos opens the single photo viewer or the photo manager inside a given ParentedWindow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParentedWindow
{
    public struct Child
    {
        public Transform child;
        public ParentedWindow parenter;
        public Child(Transform t, ParentedWindow p)
        {
            child = t;
            parenter = p;
        }
    }
    Transform defholder;
    List<Child> childs = new List<Child>();
    public Transform transform;
    public ParentedWindow(Transform t)
    {
        transform = t;
    }
    public void Clear()
    {
        childs.Clear();
    }
    
    /// <summary>
    /// Child is a struct, so Remove compares it field by field and a repeated pair moves to the end
    /// instead of being listed twice. defholder is overwritten on each call, so Close returns every
    /// child to the most recent holder.
    /// </summary>
    public void SetAsParent(Transform ch, ParentedWindow wnd, Transform defhlder)
    {
        Child child = new Child(ch, wnd);
        defholder = defhlder;
        childs.Remove(child);
        childs.Add(child);
        child.child.parent = transform;
        child.child.SetAsLastSibling();
    }
    public void Close()
    {
        Utils.Modify(childs, delegate (Child x)
        {
            // Nested windows are closed before their host child is moved back and hidden.
            if (x.parenter != null) x.parenter.Close();
            x.child.SetParent(defholder);
            x.child.gameObject.SetActive(false);
        });
        Clear();
    }
}
public class PhonePhotos : MonoBehaviour
{
    public PF_PhotoManager photomanager;
    public PF_PhotoViewer photoviewer;
    public Transform windHolder;
    Phone ph;

    void Awake()
    {
        ph = Sing<Phone>.get;
    }
    void Start()
    {

    }
    public void ShowPhoto(ParentedWindow parent, InformedTexture photo)
    {
        photoviewer.Awake();
        // The viewer is given no ParentedWindow of its own, so closing the parent only hides it.
        parent.SetAsParent(photoviewer.transform, null, windHolder);
        photoviewer.Open(photo);
    }
    public void ShowPhotos(ParentedWindow parent, Action<InformedTexture> onselect)
    {
        photomanager.Awake();
        parent.SetAsParent(photomanager.transform, photomanager.prtWind, windHolder);
        photomanager.Open(onselect);
    }
    public void ShowPhotos(ParentedWindow parent)
    {
        photomanager.Awake();
        parent.SetAsParent(photomanager.transform, photomanager.prtWind, windHolder);
        photomanager.Open(null);
    }

}
