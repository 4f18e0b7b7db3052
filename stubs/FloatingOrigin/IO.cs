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
            if (Input.GetKeyDown(KeyCode.V)) vehicleChange = true;
            releaseCursor = Input.GetKeyDown(KeyCode.Escape);
        }
    }

    public static class InputProcessor
    {
        /// <summary>
        /// Escape gives back the cursor that CFOFramework hid and locked.
        /// </summary>
        public static void ProcessOtherInput()
        {
            if (!KBInput.releaseCursor) return;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }
}
