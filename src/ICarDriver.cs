/*
 * Contract for anything that enters or is rejected from a car, exposing its Transform and
 * wDirection.
 */
using UnityEngine;

public interface ICarDriver
{
    void EnterCar(CarSalon salon, CarEntrance entrance);
    void RejectCar(CarSalon salon, CarEntrance rejectpos);
    Transform self { get; }
    Vector3 wDirection { get; }
}
