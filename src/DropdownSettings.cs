/*
 * Holds a blocker size set in the inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropdownSettings : MonoBehaviour
{

    public Vector2 blockerSize = new Vector2(100, 200);
}
