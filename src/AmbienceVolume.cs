/*
 * Defines an ambience box from this transform's position and rotation and the size field. It adds
 * itself to AmbienceSound's volumes while enabled and removes itself when disabled. The condition
 * string names a non-public method of this class returning bool, such as IsNight, and reflection
 * binds it into useCondition. An empty string means always active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AmbienceVolume : MonoBehaviour
{
    public Func<bool> useCondition { get; private set; }

    /// <summary>
    /// Built fresh on each read, so moving or rotating the object moves the box.
    /// </summary>
    public OrientedBound bounds
    {
        get 
        {
            OrientedBound bnds = new OrientedBound(transform.position, size, transform.rotation);
            return bnds;
        }
    }

    public Vector3 size;
    public AmbienceSound.AmbienceObject obj;
    [SerializeField]
    string condition;

    AmbienceSound d;

    private void Awake()
    {
        d = Sing<AmbienceSound>.get;
        
        if (condition == string.Empty) useCondition = () => true;
        else
        {
            // A name that matches no such method makes GetMethod return null, and the
            // CreateDelegate call then throws.
            useCondition = (Func<bool>)typeof(AmbienceVolume).GetMethod(condition,
                System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Static)
                .CreateDelegate(typeof(Func<bool>), this);
        }
    }

    bool IsNight()
    {
        return Sing<DayCycle>.get.isNight;
    }

    private void OnEnable()
    {
        d.volumes.Add(this);
    }

    private void OnDisable()
    {
        // Unity's == also treats a destroyed AmbienceSound as null, so no removal is attempted
        // then.
        if (d == null) return;
        d.volumes.Remove(this);
    }
}
