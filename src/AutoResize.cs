/*
 * Sets the rect height to startheight plus one heightstep per child of holder. This happens on
 * enable and whenever OnChildrenChanged is called. For example, with startheight 20, heightstep 30
 * and three children, the height is 110.
 */
using UnityEngine;

public class AutoResize : MonoBehaviour
{
    public bool height;
    public bool width;
    public float startheight;
    public float startwidth;
    public float heightstep;
    public float widthstep;
    public Resizable holder;
    public RectTransform rectTransform;

    private void OnEnable()
    {
        holder.instance = this;
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, startheight + holder.transform.childCount * heightstep);
    }

    void Start()
    {
        
    }

    public void OnChildrenChanged()
    {
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, startheight + holder.transform.childCount * heightstep);
    }
}
