using UnityEngine;

public class IKBody
{

    /// <summary>
    /// Turns each joint so the direction to the last joint points at the target; pointer and strots
    /// are not read.
    /// </summary>
    public static void CalculatePoses(Transform[] joints, Vector3 target, Transform pointer, Quaternion[] strots)
    {
        for (int i = 0; i < joints.Length; i++)
        {
            // For the last joint toEnd is zero, so its rotation is left to FromToRotation's
            // handling of a zero vector.
            Transform current = joints[i]; Vector3 toEnd = joints[joints.Length - 1].position - current.position;

            Vector3 toTarget = target - current.position;
            current.rotation = Quaternion.FromToRotation(toEnd, toTarget) * current.rotation;
        }
    }
}
