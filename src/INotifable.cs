/*
 * Supplies the sprite and header string used for a notification.
 */
using UnityEngine;

public interface INotifable
{
    Sprite notifyImage { get; }
    string header { get; }
}
