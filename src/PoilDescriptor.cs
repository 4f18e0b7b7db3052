/*
 * Shows a canister's fill level. On first use it maps every FillType value to a sprite loaded from
 * an Icons path named after that value. After that, UpdateLabel swaps the icon only when the
 * canister changes, and it always rewrites the litres text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI; 

public class PoilDescriptor : DataShowerDescr
{
    public Image image;
    public Text text; 

    Dictionary<FillType, Sprite> imageholder = new Dictionary<FillType, Sprite>();
    bool inited = false;

    void Start()
    {
        if (inited)
            return;
        inited = true;
        Type type = typeof(FillType);
        var values = Enum.GetValues(typeof(FillType));
        for(int i = 0; i < values.Length; i++)
        {
            var fill = (FillType)values.GetValue(i);
            imageholder.Add(fill, Res<Sprite>.Load("Icons/" + Enum.GetName(type, fill)));
        }
    }

    Canister currentcan;

    public override void OnClose()
    {
        currentcan = null;
    }

    public void UpdateLabel(Canister can, Fillable fill)
    {
        Start();
        if(currentcan != can)
        {
            image.sprite = imageholder[can.filltype];
        }
        // Example: 3.456 litres in a 20-litre canister shows as "3.5L / 20L".
        text.text = Math.Round(fill.currentLitres, 1) + "L / " + fill.maxCapacity + "L";
        currentcan = can;
    }
}
