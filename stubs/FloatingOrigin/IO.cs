// Stand-in for the floating-origin framework's IO parts (not in the project): keyboard input read once per frame.
using UnityEngine;

namespace IO
{
    public static class KBInput
    {
        public static float deltaX;
        public static float deltaZ;
        public static bool vehicleChange;
        internal static bool releaseCursor;
        internal static bool nextVehicle;

        public static void GetArrowKeyInput()
        {
            deltaX = Input.GetAxis("Horizontal");
            deltaZ = Input.GetAxis("Vertical");
        }

        /// <summary>
        /// vehicleChange stays set until its reader clears it.
        /// </summary>
        public static void GetOtherKBInput()
        {
            nextVehicle = Input.GetKeyDown(KeyCode.V);
            if (nextVehicle) vehicleChange = true;
            releaseCursor = Input.GetKeyDown(KeyCode.Escape);
        }
    }

    public static class InputProcessor
    {
        /// <summary>
        /// V switches to the next vehicle; Escape gives back the cursor that CFOFramework hid and locked.
        /// </summary>
        public static void ProcessOtherInput()
        {
            if (KBInput.nextVehicle) OC.Vehicles.SwitchToNext();
            if (!KBInput.releaseCursor) return;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }
}
