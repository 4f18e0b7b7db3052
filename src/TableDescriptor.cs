/*
 * A UI label that shows which of a computer table's six parts are present, drawing a green tick or
 * a red cross in the matching Image. It remembers the last table passed in. The parameterless
 * UpdateLabel, called whenever equipment is placed or taken, redraws that remembered table.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TableDescriptor : DataShowerDescr
{
    public Sprite tick;
    public Sprite cross;
    public Vector2 ticksize;
    public Vector2 crossize;

    public Image[] ticks;
    ComputerTable tab;

    public void UpdateLabel()
    {
        UpdateLabel(tab);
    }

    public override void OnClose()
    {

    }

    public void UpdateLabel(ComputerTable table)
    {
        // A null table returns early and leaves the previously remembered one in place.
        if (table == null) return;

        tab = table;

        // This order (mouse, seat, headphone, keyboard, pc, monitor) must match the order of the
        // ticks array, which needs at least six entries.
        var comps = new UnityEngine.Object[] { table.mouse, table.seat, table.headphone, table.keyboard, table.pc, table.monitor };
        for(int i = 0; i < comps.Length; i++)
        {
            if(comps[i] == null)
            {
                ticks[i].sprite = cross;
                ticks[i].GetComponent<RectTransform>().sizeDelta = crossize;
                ticks[i].color = Color.red;
            }
            else
            {
                ticks[i].sprite = tick;
                ticks[i].GetComponent<RectTransform>().sizeDelta = ticksize;
                ticks[i].color = Color.green;
            }
        }
    }
}
