/*
 * Drives dashboard needles from a car controller and the day cycle. Start stores each needle's
 * rest local rotation, and every update applies a z rotation relative to it. Speed, oil, fuel and
 * temperature needles move toward their target at 100 degrees per second, while the clock hand is
 * set directly.
 */
using UnityEngine;

public class CarDashboard : MonoBehaviour
{
    private ScrCarController car;
    public Transform speedarrow;
    public Transform fuelarrow, oilarrow, timearrow, temparrow;

    public float speedMaxAngle = 270f, smallMaxAngle = 100f;
    private Quaternion sp, fl, oil, time, temp;
    private DayCycle cycle;

    private void Start()
    {
        car = GetComponent<ScrCarController>();
        sp = speedarrow.localRotation;
        fl = fuelarrow.localRotation;
        oil = oilarrow.localRotation;
        time = timearrow.localRotation;
        temp = temparrow.localRotation;
        cycle = Sing<DayCycle>.get;
    }

    private void FixedUpdate()
    {
        // The clock hand makes two full turns as relativeTime goes from 0 to 1.
        timearrow.localRotation = time * Quaternion.Euler(0, 0, -cycle.relativeTime * 720f);
    }
    private void Update()
    {
        // The target angle is 359 minus the scaled reading, relative to the rest rotation;
        // RelativeSpeed 0.5 with a 270 maximum gives 224. With IntIsWorking at 0 the target is 359
        // for every needle.
        speedarrow.localRotation = sp * Quaternion.Euler(0, 0, Mathf.MoveTowards((Quaternion.Inverse(sp) * speedarrow.localRotation).eulerAngles.z, 359f - (car.RelativeSpeed *speedMaxAngle)*car.IntIsWorking, Time.deltaTime * 100f));
        oilarrow.localRotation = oil * Quaternion.Euler(0, 0, Mathf.MoveTowards((Quaternion.Inverse(oil) * oilarrow.localRotation).eulerAngles.z, 359f - (car.RelativeOil*smallMaxAngle) * car.IntIsWorking, Time.deltaTime * 100f));
        fuelarrow.localRotation = fl * Quaternion.Euler(0, 0, Mathf.MoveTowards((Quaternion.Inverse(fl) * fuelarrow.localRotation).eulerAngles.z, 359f - (car.RelativeFuel * smallMaxAngle) * car.IntIsWorking, Time.deltaTime * 100f));
        temparrow.localRotation = temp * Quaternion.Euler(0, 0, Mathf.MoveTowards((Quaternion.Inverse(temp) * temparrow.localRotation).eulerAngles.z, 359f - (car.RelativeTemperature * smallMaxAngle) * car.IntIsWorking, Time.deltaTime * 100f));
    }
}
