/*
 * Moves the player by translating the object tagged NavRoot opposite to keyboard input, so the
 * world shifts while the player transform stays put. InitMove must run first, because every move
 * method translates CFONavRootTrans. Each frame either ProcessMoveInput, AdjustMoveForCollision
 * and PerformMove run in that order, or PerformMoveAndCollisions does all three with its own
 * collision check. These steps share the static reverseMovement vector and toMove flag.
 * PerformExternalMove and PerformSettleMvt take their offsets from a transform's local position
 * instead of from keys.
 */
using UnityEngine;
using OC;

namespace CFO
{
    public static class CFOPlayerMovef
    {
        private const float DIV8 = 1f / 8f;
        private const float DIV10 = 1f / 10f;
        
        /// <summary>
        /// Input counts as motion only when |deltaX| + |deltaZ| exceeds this.
        /// </summary>
        public const float NAV_CHANGE_THRESHOLD = 0.01f;
        public const int VERTICAL = 0;
        public const int playerOrintation = 0;

        public static GameObject FONavRoot;
        public static Transform CFONavRootTrans;

        public static Vector3 reverseMovement;
        
        private static Vector3 ZeroVec = Vector3.zero;

        private static float tmpMoveAbsDelta1;
        private static float tmpMoveAbsDelta2;
        public static bool toMove;
        
        public static bool externalPlayerController; // tmp for other scripts
        public static Transform externalPlayerTrans;
        
        public static void InitMove(Vehicle navVehicle)
        {
            Vehicles.currentVehicle = navVehicle;

            FONavRoot = GameObject.FindGameObjectWithTag("NavRoot");
            if (FONavRoot == null)
            {
                Debug.Log(" cant move!");
            }
            CFONavRootTrans = FONavRoot.transform;
        }
        
        public static void SetExternalPlayerController(Transform externalTrans)
        {
            externalPlayerController = true;
            externalPlayerTrans = externalTrans;
            Vehicles.SetExternalVehicle(true);
        }
        
        public static void PerformExternalMove() // move via external 2 stick controller
        {
            // The external transform's offset is applied reversed to NavRoot, and zeroing it means
            // the next call sees only new motion; an offset of (0,0,1) shifts NavRoot by (0,0,-1).
            CFONavRootTrans.Translate(- externalPlayerTrans.localPosition);
            externalPlayerTrans.localPosition = ZeroVec;
        }

        static float tmpDeltaX;
        static float tmpDeltaZ;
        public static void ProcessMoveInput()
        {
            tmpDeltaX = - IO.KBInput.deltaX;
            tmpDeltaZ = - IO.KBInput.deltaZ;

            tmpMoveAbsDelta1 = (tmpDeltaX < 0) ? - tmpDeltaX : tmpDeltaX;
            // Adds |tmpDeltaZ| to |tmpDeltaX|: for x = -0.004 and z = 0.005 the sum is 0.009,
            // below the 0.01 threshold, so toMove is false.
            tmpMoveAbsDelta2 = (tmpDeltaZ < 0) ? tmpMoveAbsDelta1 - tmpDeltaZ : tmpMoveAbsDelta1 + tmpDeltaZ;
            
            toMove = tmpMoveAbsDelta2 > NAV_CHANGE_THRESHOLD;

            // Y stays zero, so keyboard movement never shifts the world vertically.
            reverseMovement.y = 0;
            reverseMovement.x = tmpDeltaX * Sim.timeDeltaCache * PlayerSpeedf.currentSpeed;
            reverseMovement.z = (tmpDeltaZ) * Sim.timeDeltaCache * PlayerSpeedf.currentSpeed;
        }

        /// <summary>
        /// Uses reboundVector from the latest StationaryCollider.CheckForCollisions, which this
        /// method does not call.
        /// </summary>
        public static void AdjustMoveForCollision() // assume preqs collision rotation moevment being applied at caller site
        {
            if (toMove)
            {
                // Pulls back the rebound scaled by 1 + speed/8, which is twice the rebound at
                // speed 8.
                reverseMovement -= StationaryCollider.reboundVector + DIV8 * PlayerSpeedf.currentSpeed * StationaryCollider.reboundVector;
            }
            // Set even without input, so the following PerformMove always translates, using the
            // small input when the input was under the threshold.
            toMove = true;
        }

        public static void PerformMove()
        {
            if (toMove)
            {
                // Turns the player-local vector by the player's local rotation; Translate then
                // applies it in NavRoot's own axes, the Space.Self default.
                reverseMovement = CFOPlayerViewf.playerTrans.localRotation * reverseMovement;
                CFONavRootTrans.Translate(reverseMovement);
            }
        }
        
        public static void PerformMoveAndCollisions()
        {
            tmpDeltaX = - IO.KBInput.deltaX;
            tmpDeltaZ = - IO.KBInput.deltaZ;

            tmpMoveAbsDelta1 = (tmpDeltaX < 0) ? - tmpDeltaX : tmpDeltaX;
            tmpMoveAbsDelta2 = (tmpDeltaZ < 0) ? tmpMoveAbsDelta1 - tmpDeltaZ : tmpMoveAbsDelta1 + tmpDeltaZ;
            toMove = tmpMoveAbsDelta2 > NAV_CHANGE_THRESHOLD;
            
            reverseMovement.y = 0;
            reverseMovement.x = tmpDeltaX * Sim.timeDeltaCache * PlayerSpeedf.currentSpeed;
            reverseMovement.z = (tmpDeltaZ) * Sim.timeDeltaCache * PlayerSpeedf.currentSpeed;
            
            if (StationaryCollider.CheckForCollisions(Vehicles.currentVehicle)) // just collide once for now
            {
                if (toMove)
                {
                    // Here the rebound is scaled by 1 + speed/10 instead, doubled at speed 10.
                    reverseMovement -= StationaryCollider.reboundVector + DIV10 * PlayerSpeedf.currentSpeed * StationaryCollider.reboundVector;
                }
                else
                {
                    // With no input, only the rebound is reversed.
                    reverseMovement = - StationaryCollider.reboundVector;
                }
                toMove = true;
            }
            
            if (toMove)
            {
                reverseMovement = CFOPlayerViewf.playerTrans.localRotation * reverseMovement;
                CFONavRootTrans.Translate(reverseMovement);
            }
        }

        public static void PerformSettleMvt() // exit ctrl for now, do in direct sim mvt ctrl like external, this is due to reverse sim logic's rule
        {
            // The rigidbody's drift becomes both the new default and the world shift, so the next
            // CheckForCollisions sees no rebound unless the rigidbody moves again.
            reverseMovement = Vehicles.currentVehicle.rbTrans.localPosition - Vehicles.currentVehicle.defaultRbLocalPos;
            Vehicles.currentVehicle.defaultRbLocalPos += reverseMovement; // ie Equality, causes settle motion to settle
            ReverseShift(reverseMovement);
        }
        
        public static void ReverseShift(Vector3 delta)
        {
            CFONavRootTrans.Translate(delta);
        }
    }
}
