/*
 * Detects whether a vehicle's rigidbody transform has drifted from its default local position and
 * keeps that drift in reboundVector. It then snaps the transform back, so each call measures only
 * new drift.
 */
using UnityEngine;

namespace CFO
{
    public static class StationaryCollider
    {
        private const float COLLISION_DETECT_THRESHOLD = 0.000000000001f;

        public static bool collisionTranslationOrRotationDetected;
        public static bool rotationChangeDetected;
        public static Vector3 reboundVector;
        public static Vector3 rotVector;

        public static readonly Vector3 vibRotVector = new Vector3(0, 0.00000001f, 0); 
        public static bool CheckForCollisions(Vehicle currentVehicle)
        {
            reboundVector = currentVehicle.rbTrans.localPosition - currentVehicle.defaultRbLocalPos;
            // Collision means |x|+|y|+|z| of the drift exceeds 1e-12, so nearly any displacement
            // counts.
            collisionTranslationOrRotationDetected = (MyMathUtilsf.Abs(reboundVector.x)
                                                     + MyMathUtilsf.Abs(reboundVector.y)
                                                     + MyMathUtilsf.Abs(reboundVector.z)) > COLLISION_DETECT_THRESHOLD;
                                                 
            if (!collisionTranslationOrRotationDetected && !OC.Phys.avatarGravOn)
            {
                // Overwrites the whole rotation with a tiny yaw when nothing drifted and avatar
                // gravity is off.
                currentVehicle.rbTrans.localEulerAngles = vibRotVector; // viber
            }
            currentVehicle.rbTrans.localPosition = currentVehicle.defaultRbLocalPos;
            return collisionTranslationOrRotationDetected;
        }
        
    }
}
