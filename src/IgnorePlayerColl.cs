/*
 * At Start, turns off physics contacts between the player's controller and the colliders of this
 * object and its children.
 */
using UnityEngine;

public class IgnorePlayerColl : MonoBehaviour
{
    void Start()
    {
        var plcol = Sing<Player>.get.controller;
        Utils.Modify(GetComponentsInChildren<Collider>(), x => Physics.IgnoreCollision(x, plcol, true));
    }
}
