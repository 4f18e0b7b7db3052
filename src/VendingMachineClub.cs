/*
 * Lets customers queue at a club vending machine. An Order callback joins a queue of at most two.
 * GetMachineUser hands out a MachineUser only while the machine is free; that user buys items and
 * then calls Release. Release moves waiting orders forward and gives the head of the queue a new
 * MachineUser. Taking the machine away fires onDestroy and clears both the queue and its
 * subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VendingMachineClub : ClubEquipment
{
    [SerializeField] Transform standPos_t;
    public struct EducatorData
    {
        VendingMachineClub machine;

        public EducatorData(VendingMachineClub machine)
        {
            this.machine = machine;
        }

        public bool putted => machine.attachedClub != null;
    }

    List<Order> onOrderUpdate = new();

    bool used = false;

    public bool CanBeOrdered()
    {
        var pl = Sing<Player>.get;
        // Needs fewer than two queued orders, and either the player's camera more than 3 units
        // away or the door shut.
        return onOrderUpdate.Count < 2 && ((pl.cam.transform.position - transform.position).magnitude > 3f || !vending.doorOpened);
    }
    public bool RegisterOrder(Order onOrderUpdate, out (Vector3 pos, Vector3 dir) standPos)
    {
        standPos = default;
        if (this.onOrderUpdate.Count > 1)
            return false;

        standPos = this.standPosDir;
        standPos = (transform.TransformPoint(standPos.pos), transform.TransformDirection(standPos.dir));

        this.onOrderUpdate.Add(onOrderUpdate);
        // Each queued order stands 0.6 further back along the stand direction: the first at 0.6,
        // the second at 1.2.
        standPos.pos -= standPos.dir * 0.6f * this.onOrderUpdate.Count;
        return true;
    }


    public void LeaveOrder(Order onOrderUpdate)
    {
        this.onOrderUpdate.Remove(onOrderUpdate);        
    }

    public (bool ok, MachineUser mchUser) GetMachineUser()
    {
        if(used)
        {
            return (false, default);
        }
        // Constructing MachineUser marks the machine used and activates it, so later calls get
        // false until Release.
        return (true, new(this));
    }

    protected override void OnStart()
    {
        base.OnStart();
        vending = GetComponent<VendingMachine>();
        standPosDir = (standPos_t.localPosition, standPos_t.localRotation * Vector3.forward);
        // Only the marker's local position and forward are needed, so they are cached before the
        // object is destroyed.
        Destroy(standPos_t.gameObject);
        standPos_t = null;
    }

    protected override void OnPlace()
    {
        base.OnPlace();
        used = false;
    }

    protected override void OnTake()
    {
        base.OnTake();
        onDestroy();
        onOrderUpdate.Clear();
        used = false;
        // Swapping in the empty delegate drops every subscriber once they have been notified.
        onDestroy = StreetWalker.emptyDelegate;
    }

    public event Action onDestroy = StreetWalker.emptyDelegate;

    public delegate void Order(bool yourTurn, (Vector3 pos, Vector3 dr) posDir, MachineUser mchUser);

    (Vector3 pos, Vector3 dir) standPosDir;
    VendingMachine vending;


    public struct MachineUser
    {
        VendingMachineClub machine;

        /// <summary>
        /// Set by the constructor and cleared by the first Release, so later Release calls on this
        /// value do nothing.
        /// </summary>
        bool valid;

        public (Vector3 pos, Vector3 dir) standPosDir => (machine.transform.TransformPoint(machine.standPosDir.pos), machine.transform.TransformDirection(machine.standPosDir.dir));

        public bool doorOpened => machine.vending.doorOpened;

        public MachineUser(VendingMachineClub machine)
        {
            this.machine = machine;
            valid = true;
            machine.used = true;
            machine.Activate();
        }

        public void DropSound()
        {
            machine.vending.PlayDropSound();
        }

        public bool CanTakeItem(int id, out bool freeToTake)
        {
            machine.vending.UpdateContent();
            var pl = Sing<Player>.get;
            // The item is free when the door is open and the player is more than 5 units from the
            // machine.
            freeToTake = doorOpened && (pl.transform.position - machine.transform.position).magnitude > 5f;
            return machine.vending.CanGetItem(id);
        }

        public bool TakeItem(int id, out Item itm, out bool freeToTake)
        {
            itm = machine.vending.TakeItem(id);
            var pl = Sing<Player>.get;
            freeToTake = doorOpened && (pl.transform.position - machine.transform.position).magnitude > 5f;
            if (!freeToTake && itm != null)
            {
                // A paid take adds the item's price to the machine's money.
                machine.vending.money += GetPrice(id);
            }
            return itm != null;
        }

        public int GetPrice(int id)
        {
            return machine.vending.GetPrice(id);
        }

        public void Release(Action onDestroy)
        {
            if (!valid)
                return;
            valid = false;
            var tpl = this.standPosDir;
            machine.onDestroy -= onDestroy;
            machine.used = false;
            // Waiting orders from index 1 are told it is not their turn and get positions pushed
            // back cumulatively: 0.6 for index 1, 1.8 for index 2.
            for (int i = 1; i < machine.onOrderUpdate.Count; i++)
            {

                tpl.pos -= tpl.dir * 0.6f * i;
                machine.onOrderUpdate[i].Invoke(false, tpl, default);
            }
            if(machine.onOrderUpdate.Count > 0)
            {
                // The head order gets its turn with a new MachineUser, which marks the machine
                // used again, and is then removed; with an empty queue the machine deactivates.
                machine.onOrderUpdate[0].Invoke(true, default, new(machine));
                machine.LeaveOrder(machine.onOrderUpdate[0]);
            }
            else
            {
                machine.Deactivate();
            }
        }
    }
}
