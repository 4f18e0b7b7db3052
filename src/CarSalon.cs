/*
 * Treats the seat row as a line in salon local space from the left entrance to the right one and
 * moves a driver along it. Start records both entrance points. Move turns the input direction into
 * progress t along that line, ejects the driver through the matching entrance at either end, and
 * raises the height toward addHeight along inout. EnterSeat and RejectSeat keep at most one
 * current driver.
 */
using UnityEngine;

public class CarSalon : MonoBehaviour
{
    public CarEntrance left, right;
    Vector3 stpoint, epoint, mainvec;

    public AnimationCurve inout, inCurve, outCurve;

    public Transform enterSeat;
    [HideInInspector]
    public ScrCarController car;//ссылка на машину

    private ICarDriver currentDriver; //Person driving the car inside the salon

    /// <summary>
    /// A closed left door raises the lower bound to 0.2 and a closed right door lowers the upper
    /// bound to 0.8, so t cannot reach the exit threshold on that side.
    /// </summary>
    private float inrange => left.closed ? 0.2f : 0f;
    private float outrange => right.closed ? 0.8f : 1f;

    public bool saddled => currentDriver != null;
    public int IntSaddled => saddled ? 1 : 0;
    public float addHeight => 1.15f;

    private void Start()
    {
        car = GetComponentInParent<ScrCarController>();
        left.salon = this;
        right.salon = this;
        stpoint = transform.InverseTransformPoint(left.transform.position);
        epoint = transform.InverseTransformPoint(right.transform.position);
        mainvec = epoint - stpoint;
    }

    public Vector3 GetPosition(float height, Vector3 bcenter, Vector3 exitpoint)
    {
        return exitpoint + Vector3.up * (height/2f) - bcenter;
    }

    /// <summary>
    /// Fails when no seat is set or the seat is already taken, so a second driver is refused.
    /// </summary>
    public bool EnterSeat(ICarDriver driver)
    {
        if (enterSeat == null || currentDriver!=null)
            return false;
        currentDriver = driver;
        return true;
    }

    /// <summary>
    /// Only the current driver can leave the seat.
    /// </summary>
    public bool RejectSeat(ICarDriver driver)
    {
        if (enterSeat == null || currentDriver!=driver)
            return false;
        currentDriver = null;
        return true;

    }

    public Vector3 Move(ICarDriver self, Vector3 potential, Vector3 direction)
    {
        // Signed speed along the left-to-right axis: an input of magnitude 2 pointing straight
        // right gives 2.
        float power = Vector3.Dot(transform.InverseTransformDirection(direction.normalized), mainvec.normalized) * direction.magnitude;

        Vector3 p = transform.InverseTransformPoint(potential) - stpoint;
        p = Vector3.Project(p, mainvec);
        // Points behind the left entrance count as t 0.
        if (Vector3.Dot(p, mainvec) < 0f) p = Vector3.zero;
        float t = p.magnitude / mainvec.magnitude;

        if (power>0f && t > 0.99f)
        {
            self.RejectCar(this, right);
            return Vector3.zero;
        }
        if (power<0f && t < 0.01f)
        {
            self.RejectCar(this, left);
        }

        // For example, t 0.5 with power 1 over a 0.02 s frame gives 0.52, which is then clamped by
        // the door limits.
        t = Mathf.Clamp(t + power * Time.deltaTime, inrange, outrange);

        float time = inout.Evaluate(t);
        Vector3 ret = stpoint + mainvec * t;
        // Height follows the inout curve from the left entrance height to addHeight rather than
        // following t linearly.
        ret.y = Mathf.Lerp(stpoint.y, addHeight, time);
        return ret;
    }
}
