/*
 * Objects that shift by a floating-origin offset and can return to their position.
 */
using UnityEngine;

public interface IFloatingOrigin
{
    void UpdateOrigin(Vector3 offset);
    void ReturnPosition();
}
