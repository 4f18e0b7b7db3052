/*
 * Turns the player capsule from pointer input and switches between first-person and third-person
 * cameras. InitView must run first to find the tagged objects. Each frame, ProcessRotationInput or
 * ProcessHorizontalRotationInput fills the shared currentLocalEulerDelta and viewChanged.
 * ApplyViewRotation then adds that delta to the player's local Euler angles.
 */
using UnityEngine;
using OC;

namespace CFO
{
     public static class CFOPlayerViewf
    {
        private const float VIEW_CHANGE_THRESHOLD = 0.001f;

        private static GameObject mainCameraObj;
        private static GameObject mainCamera3PObj;
        
        public static Vector3 currentLocalEuler;
        
        public static GameObject lensGraticule;
        public static GameObject player;
        public static Transform playerTrans;
        
        private static float viewChangedAbsDelta;
        private static Vector3 currentLocalEulerDelta;
        
        public static bool viewChanged;

        private static Vector3 tmpV;
        public static void InitView()
        {
            player = GameObject.FindGameObjectWithTag("playerCapsule");
            playerTrans = player.transform;
            
            // FindGameObjectWithTag throws for an undefined tag, and the empty catch leaves that
            // field and any later ones null.
            try
            {
                mainCameraObj = GameObject.FindGameObjectWithTag("CFOMainCam");
                mainCamera3PObj = GameObject.FindGameObjectWithTag("CFO3PCam");
                lensGraticule = GameObject.FindGameObjectWithTag("graticule");
            }
            catch (System.Exception)
            {
            }
            // When no first-person camera is found, Vehicles is switched to external control.
            if (mainCameraObj == null)
            {
                Vehicles.externalController = true;
            }
        }

        public static void ProcessRotationInput()
        {
            currentLocalEulerDelta.y = PointerInput.horizontalDelta;
            // Pitch is the negated vertical delta.
            currentLocalEulerDelta.x = - PointerInput.verticalDelta;

            viewChangedAbsDelta = (currentLocalEulerDelta.y < 0) ? - currentLocalEulerDelta.y : currentLocalEulerDelta.y;
            // Sum of absolute yaw and pitch deltas: 0.0004 and -0.0005 give 0.0009, which is below
            // 0.001, so the view stays.
            viewChangedAbsDelta += (currentLocalEulerDelta.x < 0) ? - currentLocalEulerDelta.x : currentLocalEulerDelta.x;
            
            viewChanged = viewChangedAbsDelta > VIEW_CHANGE_THRESHOLD;
        }

        public static void ProcessHorizontalRotationInput()
        {
            currentLocalEulerDelta.y = PointerInput.horizontalDelta;
            // Pitch is zeroed so only yaw can change the view.
            currentLocalEulerDelta.x = 0f;
            viewChangedAbsDelta = (currentLocalEulerDelta.y < 0) ? - currentLocalEulerDelta.y : currentLocalEulerDelta.y;
            viewChanged = viewChangedAbsDelta > VIEW_CHANGE_THRESHOLD;
        }
        
        public static void ApplyViewRotation()
        {
            // Applies only when the last Process call passed the threshold; otherwise the stored
            // delta is kept but ignored.
            if (viewChanged)
            {
               playerTrans.localEulerAngles += currentLocalEulerDelta;
            }
        }
        
        public static void ChangeToNewViewRotation(Vector3 newViewRotation)
        {
            // Adding (new - current) sets the angles to newViewRotation: current (0,90,0) and new
            // (0,30,0) add (0,-60,0).
            playerTrans.localEulerAngles += newViewRotation - playerTrans.localEulerAngles;
        }
        
        public static void Enable1PCam()
        {
            SetMainCameraActiveState(true);
            Set3PCameraActiveState(false);
            CameraPerspectives.Set1PView();
        }

        public static void Enable3PCam()
        {
            SetMainCameraActiveState(false);
            Set3PCameraActiveState(true);
            CameraPerspectives.Set3PView();
        }

        public static void SetMainCameraActiveState(bool flag)
        {
            // This is null when InitView found no such camera, and then the toggle is skipped.
            if (mainCameraObj != null)
            {
                mainCameraObj.SetActive(flag);
            }
        }
        
        public static void Set3PCameraActiveState(bool flag)
        {
            if (mainCamera3PObj != null)
            {
                mainCamera3PObj.SetActive(flag);
            }
        }
        
        public static void Change3PZPos(Vector3 newPos)
        {
            tmpV = mainCamera3PObj.transform.localPosition;
            // X is kept, and only y and z come from newPos.
            tmpV.y = newPos.y;
            tmpV.z = newPos.z;
            mainCamera3PObj.transform.localPosition = tmpV;
        }

        public static GameObject GetMainCameraObject()
        {
            return mainCameraObj;
        }
    }
}
