/*
 * Vehicle subclass whose make is the Animator.StringToHash value of "Human"; thirdPCameraPos holds
 * (0,0,-3.5).
 */
using UnityEngine;

namespace CFO
{
    public class Human : Vehicle
    {
        private static string HumanStringName = "Human";
        
        public static readonly Vector3 CapsulePos = new Vector3(0f, 0.0f, 0f);
        public static readonly Quaternion VshipQRot = new Quaternion();
        
        protected Vector3 thirdPCameraPos = new Vector3(0, 0, -3.5f);

        public Human() : base()
        {
            SetMyVehicleMake(Animator.StringToHash(HumanStringName));
        }
    }
}
