/*
 * Static simulation loop for the player alone, to be called once per frame from elsewhere. InitSim
 * sets up the framework, third-person mode, the camera and the player speed. StateMachine caches
 * the frame delta, runs one settle step in state 0 and then switches to PROCESS_IO. In either
 * input state it reads pointer and arrow input, processes rotation, moves with collisions, applies
 * the rotation and then handles other keys; the horizontal-lock state differs only in taking
 * horizontal rotation input.
 */
using UnityEngine;

public static class Sim
{
    static int settleFrameCtr = 1;
    static bool initialSettle = true;

    public static float timeDeltaCache;
    
    //x tmp version, only supporting player itself - in contrast to vehicle model.
    public static void InitSim(GameObject transportAndAvatars)
    {
        CFOFramework.InitFramework(transportAndAvatars);
        OC.Vehicles.SetToHumanThirdPerson();
        CFO.CFOPlayerViewf.Enable3PCam();

        if (CFO.CFOPlayerViewf.lensGraticule != null)
        {
            CFO.CFOPlayerViewf.lensGraticule.SetActive(true);
        }

        PlayerSpeedf.SetSpeed(3f);
        
    }

    public static void StateMachine()
    {
            // Cached first, so every call below, and RigidBodySpawn, reads the same delta for this
            // frame.
            timeDeltaCache = Time.deltaTime; //x caching a CPU interaction
            
            switch (SimState.state)
            {
                case 0:
                    // With settleFrameCtr at 1, one settle movement runs and the next frame
                    // switches to PROCESS_IO.
                    if (initialSettle && settleFrameCtr-- > 0)
                    {
                        CFO.CFOPlayerMovef.PerformSettleMvt();
                    }
                    else
                    {
                        SimState.state = SimState.SimStateMachine.PROCESS_IO;
                    }
                    break;
                
                // control loop
                case SimState.SimStateMachine.PROCESS_IO:
                    PointerInput.GetRotationInput();
                    IO.KBInput.GetArrowKeyInput();
                    CFO.CFOPlayerViewf.ProcessRotationInput();
                    CFO.CFOPlayerMovef.PerformMoveAndCollisions();
                    CFO.CFOPlayerViewf.ApplyViewRotation();
                    IO.KBInput.GetOtherKBInput();
                    IO.InputProcessor.ProcessOtherInput();
                    break;
                
                case SimState.SimStateMachine.PROCESS_IO_H_LOCK: // horizontal lock
                    PointerInput.GetRotationInput();
                    IO.KBInput.GetArrowKeyInput();
                    CFO.CFOPlayerViewf.ProcessHorizontalRotationInput();
                    CFO.CFOPlayerMovef.PerformMoveAndCollisions();
                    CFO.CFOPlayerViewf.ApplyViewRotation();
                    IO.KBInput.GetOtherKBInput();
                    IO.InputProcessor.ProcessOtherInput();
                    break;
            }
    }
}
