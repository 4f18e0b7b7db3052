/*
 * A seat with several sit points that hands out one SitterUser per free point and tracks occupancy
 * in a bool array sized in OnStart. Each new user calls ClubEquipment.Activate on the seat, and
 * releasing the last user deactivates it.
 */
using UnityEngine;

public class Sitter : ClubEquipment
{
    [SerializeField]
    Transform[] sitpoints;

    /// <summary>
    /// st[i] is true while sit point i is taken; it has one entry per sit point.
    /// </summary>
    bool[] st;

    public struct SitterUser
    {
        Transform t;
        Sitter sitter;
        int sitId;

        public SitterUser(int sitId, Sitter sitter)
        {
            valid = true;
            this.sitId = sitId;
            this.sitter = sitter;
            sitter.st[sitId] = true;
            this.t = sitter.sitpoints[sitId];
            // Activate runs for each new user, even when the seat is already active.
            sitter.Activate();
        }
        public (Vector3, Vector3) seatPosDir => (t.transform.position, t.forward);

        public bool valid { get; private set; }
        public float sitterRating => sitter.rating;

        public void Release()
        {
            if (!valid) return;
            valid = false;
            sitter.st[sitId] = false;

            if (sitter.totallyFree)  //если все рабочие места освобождены, то деактивируем кресло
            {
                sitter.Deactivate();
            }
        }
    }

    public bool totallyFree { 
        get { 
            bool res = true;
            // Stays true only if no sit point is marked taken.
            st.Modify(x => { res &= !x; });
            return res;
        } 
    }

    /// <summary>
    /// Returns the lowest-index free sit point, or false when all are taken.
    /// </summary>
    public (bool, SitterUser) GetSitterUser()
    {
        
        for(int i = 0; i < st.Length; i++)
        {
            if(!st[i])
            {
                return (true, new SitterUser(i, this));
            }
        }
        return (false, default);
    }

    /// <summary>
    /// Does not call base.OnStart, which is empty in ClubEquipment.
    /// </summary>
    protected override void OnStart()
    {
        st = new bool[sitpoints.Length];
    }
}
