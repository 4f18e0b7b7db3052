/*
 * Holds the player's car driver and forwards entrance requests to it; Init must set target before
 * Enter is called.
 */
using UnityEngine;

public class CarInner : MonoBehaviour
{
    public ICarDriver target;

    public void Init(ICarDriver d) => target = d;

    public void Enter(CarSalon salon, CarEntrance entrance)
    {
        target.EnterCar(salon, entrance);
    }
}
