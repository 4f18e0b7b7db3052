/*
 * Shop counter: interacting within castDistance calls shop.Buy. Start adds a non-outlined
 * highlight showing prompt 8793 on the Interact key with the money cursor.
 */
using UnityEngine;

public class Terminal : Raycast
{
    public float castDistance;
    private ItemHighlight highlighter;
    public Shop shop;
    public override void OnRaycast(float dist)
    {
        if (dist > castDistance) return;
        shop.Buy();
    }

    private void Start()
    {
        highlighter = gameObject.AddComponent<ItemHighlight>();
        highlighter.outlined = false;
        highlighter.SetData(castDistance, new ItemDescriptor.Code[] { new ItemDescriptor.Code(8793, nameof(Controls.Interact)) }, CursorType.Money, manualtags);
    }
}
