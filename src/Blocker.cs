/*
 * Places a transparent full-size Image on top of a parent's children to catch clicks; a left click
 * runs the close callback and then removes the blocker.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Blocker : MonoBehaviour, IPointerDownHandler, IEventSystemHandler
{
    private Action closer;

    public static Blocker CreateBlocker(Action close, GameObject dropdown, GameObject parent, Vector2 size)
    {
        GameObject gameObject = new GameObject();
        gameObject.name = "blocker";
        Blocker blocker = gameObject.AddComponent<Blocker>();
        blocker.Create(close, dropdown, parent, size);
        return blocker;
    }

    private void Create(Action closer, GameObject dropdown, GameObject parent, Vector2 size)
    {
        base.gameObject.AddComponent<CanvasRenderer>();
        // A clear Image is invisible but still a raycast target, and adding it brings in the
        // RectTransform that is read below.
        Image image = base.gameObject.AddComponent<Image>();
        image.color = Color.clear;
        RectTransform component = base.GetComponent<RectTransform>();
        base.transform.SetParent(parent.transform);
        // As the last sibling it draws above the parent's other children and receives pointer
        // events before them.
        base.transform.SetAsLastSibling();
        base.transform.localPosition = default(Vector3);
        base.transform.localScale = new Vector3(1f, 1f, 1f);
        component.sizeDelta = size;
        this.closer = closer;
    }

    public void DestroyBlocker()
    {
        UnityEngine.Object.Destroy(base.gameObject);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && this.closer != null)
        {
            this.closer();
            this.DestroyBlocker();
        }
    }
}
