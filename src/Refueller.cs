/*
 * Opens the fuel dialog on raycast within 1.3 units, keeps one order per pump, and drives every
 * station's filling and fading through proceed each physics step.
 */
using UnityEngine;
using System;

public class Refueller : Raycast {
    ItemHighlight itemdescr;

    [SerializeField] GasStation[] stations;
    float distance = 1.3f;
    public int litreCost = 2;

    /// <summary>
    /// Per pump: litres still due, litres ordered, and the Time.time when placed; sized for four
    /// pumps.
    /// </summary>
    [NonSerialized]
    public (float, float, float)[] orders = new (float, float, float)[4];

    public event Action proceed = delegate () {};

    public bool AddOrder(int litres, int pump, out int code) {
        code = 0;
        // A pump with 0.01 litres or more still due rejects a new order with code 1702.
        if (orders[pump].Item1 >= 0.01f) {
            code = 1702;
            return false;
        }
        orders[pump] = (litres, litres, Time.time);
        stations[pump].StartFill();
        return true;
    }

    public override void OnRaycast(float dist) {
        if (dist > distance) return;
        Sing<Player>.get.OpenDialog<GasStationDialog>(this, this);
    }

    void FixedUpdate() {
        proceed();
        for (int x = 0; x < orders.Length; x++) {
            // Orders older than 120 s are zeroed, so a station still filling ends at its next
            // tick.
            if (Time.time - orders[x].Item3 > 120f) {
                orders[x].Item1 = 0f;
            }
        }
    }

    void Start() {
        Utils.LateStart(1, () => {
            itemdescr = gameObject.AddComponent<ItemHighlight>();
            itemdescr.outlined = false;
            itemdescr.SetData(distance, new ItemDescriptor.Code[] { new ItemDescriptor.Code(SpecificControl.Control_1, "Interact") }, CursorType.Default, null);
        });
        Utils.Modify(stations, (x, y) => x.InitializeStation(this, y));
    }
}
