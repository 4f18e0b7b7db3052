using UnityEngine;

/// <summary>
/// The clickable Graphic label; Init runs the Awake setup on demand, for a new row whose object may
/// not have woken yet.
/// </summary>
public class label : labelBase
{
    public void Init() => Awake();
}
