/*
 * Draws a solid quad UI button that shows and edits one KeyCode held in a static field reached by
 * reflection. Initialize reads that field and subscribes OnSet to the owner's shared delegate, and
 * a left click reports this key through onSelect. KeyPressed writes the new key, then fires setAct
 * with the old one. Every other subscribed GameKey that now holds the same key takes the old key
 * instead, unless it was created with letDoubles.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class GameKey : MaskableGraphic, IPointerDownHandler
{
    public KeyCode bindKey { get; private set; }
    private Color stColor;
    private FieldInfo field;
    private System.Action<GameKey> onSelect;
    private System.Action<GameKey, KeyCode> setAct;
    private Text text;

    private bool letDoubles;
    public void Select()
    {
        color = Color.Lerp(stColor, Color.blue, 0.5f);
    }
    public void Deselect()
    {
        color = stColor;
    }

    public void KeyPressed(KeyCode key)
    {
        KeyCode prev = bindKey;
        // Stored before setAct so OnSet handlers compare against the new binding. For example, A
        // holds E and B holds F; when B picks E, A takes F. The swap in OnSet does not fire setAct
        // again, so it never cascades.
        UpdateKey(key);
        setAct(this, prev);
        onSelect(this);
    }
    public void UpdateValue()
    {
        bindKey = (KeyCode)field.GetValue(null);
        text.text = bindKey.ToString();
    }
    void UpdateKey(KeyCode key)
    {
        bindKey = key;
        field.SetValue(null,key);
        text.text = key.ToString();
    }
    private void OnSet(GameKey key, KeyCode previousKey)
    {
        if (key == this || letDoubles) return;
        if (key.bindKey == bindKey) {
            UpdateKey(previousKey);
        }
    }
    public void Initialize(Color col, FieldInfo field, System.Action<GameKey> onSelect, ref System.Action<GameKey, KeyCode> onSet, System.Action<GameKey, KeyCode> setAct, bool letDoubles)
    {
        bindKey = (KeyCode)field.GetValue(null);
        color = col;
        this.letDoubles = letDoubles;
        text = transform.GetChild(0).GetComponent < Text>();
        text.text = ((KeyCode)field.GetValue(null)).ToString();
        this.onSelect = onSelect;
        stColor = color;
        this.field = field;
        // Passed by ref so the handler joins the caller's delegate field rather than a local copy.
        onSet += OnSet;
        this.setAct = setAct;
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if(eventData.button != PointerEventData.InputButton.Left) return;
        onSelect(this);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);
        vh.Clear();
        Rect r = rectTransform.rect;
        Vector2 res = new Vector2(r.width / 2f, r.height / 2f);
        vh.AddVert(new Vector3(-res.x, res.y), color, new Vector2(-1f, 1f));
        vh.AddVert(new Vector3(res.x, res.y), color, new Vector2(1f, 1f));
        vh.AddVert(new Vector3(-res.x, -res.y), color, new Vector2(-1f, -1f));
        vh.AddVert(new Vector3(res.x, -res.y), color, new Vector2(1f, -1f));
        vh.AddTriangle(0,1,2);
        vh.AddTriangle(2, 1, 3);
    }
}
