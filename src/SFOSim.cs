/*
 * A MonoBehaviour that moves the world instead of the player. Start finds the player capsule, the
 * vehicle group and the navigation root, and locks the cursor. Each Update caches the frame delta
 * and steps SimState. In state 0 it settles once by moving the nav root to undo the vehicle body's
 * drift from its default position, then switches to PROCESS_IO. There, mouse input turns the
 * player transform and keyboard input translates the nav root against the wanted movement, with
 * rebound from StationaryCollider. Other keys then go to the IO handlers.
 */
using UnityEngine;

public class SFOSim : MonoBehaviour
{
    /// <summary>
    /// Number of settle frames; with 1, the post-decrement in Update lets one frame settle (1 &gt;
    /// 0) and the next switch state (0 &gt; 0 fails).
    /// </summary>
    public static int settleFrameCtr = 1;
    static readonly bool initialSettle = true;
    public static float timeDeltaCache;
    private float deltaX;
    private float tmpMoveAbsDelta1;
    private float deltaZ;
    private float tmpMoveAbsDelta2;
    private float viewChangedAbsDelta;
    private Vector3 currentLocalEulerDelta;
    private bool viewChanged;
    public GameObject FONavRoot;
    public Transform CFONavRootTrans;
    public Vector3 reverseMovement;

    private GameObject player;
    public Transform playerTrans;

    private Vehicle currentVehicle;
    

    public bool moved;

    public void Start()
    {
        CFO.CFOPlayerViewf.InitView();

        player = GameObject.FindGameObjectWithTag("playerCapsule");
        playerTrans = player.transform;
        
        GameObject parent = GameObject.FindGameObjectWithTag("PlayerVehichleGroup");
        if (parent == null)
        {
            Debug.Log("We have a big Problem: no player vehichle/avatar! ");
        }

        // Only the group's first child is considered; it has to be active in the hierarchy and
        // have children before a Vehicle is made from it.
        GameObject g = parent.transform.GetChild(0).gameObject;
        if (g != null)
        {
            if (g.activeInHierarchy) 
            {
                if (g.transform.childCount > 0)
                {
                    currentVehicle = new Vehicle();
                    #pragma warning disable CS0612
                    currentVehicle.VehicleInit(g);
                    #pragma warning restore CS0612
                    // NavRoot is looked up only when a vehicle was made; otherwise FONavRoot keeps
                    // whatever the Inspector assigned.
                    FONavRoot = GameObject.FindGameObjectWithTag("NavRoot");
                }                    
            }
        }

        if (FONavRoot == null)
        {
            Debug.Log(" Fatal Error: NavRoot not set: can't move!");
        }

        CFONavRootTrans = FONavRoot.transform;

        // Hiding and locking the cursor keeps the mouse axes usable as view deltas.
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        CFO.CFOPlayerViewf.SetMainCameraActiveState(false);
        CFO.CFOPlayerViewf.Set3PCameraActiveState(true);

        if (CFO.CFOPlayerViewf.lensGraticule != null)
        {
            CFO.CFOPlayerViewf.lensGraticule.SetActive(true);
        }

        PlayerSpeedf.SetSpeed(3f);
        
    }

    
    
    

    // Update is called once per frame
    public void Update()
    {
        #pragma warning disable CS0612
        //x caching a CPU communication access, that would otherwise by in modules/components using it.
        timeDeltaCache = Time.deltaTime;
          
        switch (SimState.state)
        {
            case 0:
                if (initialSettle && settleFrameCtr-- > 0)
                {
                    if (currentVehicle.rbTrans == null)
                    {
                        Debug.Log("Sim Vehicles.currentVehicle.rbTrans null");
                    }

                    // The body's offset from where VehicleInit recorded it, e.g. a body that
                    // dropped from y 1.0 to 0.8 gives (0, -0.2, 0); the default is moved to match
                    // and the nav root is translated by the same amount.
                    reverseMovement = currentVehicle.rbTrans.localPosition - currentVehicle.defaultRbLocalPos;
                    
                    currentVehicle.defaultRbLocalPos = currentVehicle.defaultRbLocalPos + reverseMovement;
                    CFONavRootTrans.Translate(reverseMovement);
                }
                else
                {
                    SimState.state = SimState.SimStateMachine.PROCESS_IO; 
                }
                break;
            
             
            // control loop
            case SimState.SimStateMachine.PROCESS_IO:
                if (!OC.Vehicles.ISExternalController()) //else: client handles input
                {
                    // Mouse X becomes yaw and negated Mouse Y becomes pitch, both added to the
                    // player's local Euler angles.
                    currentLocalEulerDelta.y = Input.GetAxis("Mouse X");
                    currentLocalEulerDelta.x = - Input.GetAxis("Mouse Y");
                    
                    // Sum of the absolute deltas; a total below 0.001 leaves the view unchanged.
                    viewChangedAbsDelta = currentLocalEulerDelta.y< 0f ? -currentLocalEulerDelta.y : currentLocalEulerDelta.y;
                    viewChangedAbsDelta += currentLocalEulerDelta.x < 0f ? -currentLocalEulerDelta.x : currentLocalEulerDelta.x;
                    viewChanged = (viewChangedAbsDelta > 0.001f);

                    // Axes are negated because the nav root moves opposite to the player's
                    // intended movement.
                    deltaX = -Input.GetAxis("Horizontal");
                    tmpMoveAbsDelta1 = deltaX< 0f ? -deltaX : deltaX;
                    deltaZ = -Input.GetAxis( "Vertical");
                    // Adds |deltaZ| to |deltaX|, e.g. deltaX 0.5 and deltaZ -0.3 give 0.8; a total
                    // above 0.01 counts as movement.
                    tmpMoveAbsDelta2 = deltaZ < 0f ? tmpMoveAbsDelta1 - deltaZ: tmpMoveAbsDelta1 + deltaZ;
                    moved = (tmpMoveAbsDelta2 > 0.01f);

                    reverseMovement.y = 0.0f;
                    // Scaled by frame time and speed, e.g. full input at 60 fps and speed 3 gives
                    // 0.05 per frame.
                    reverseMovement.x = deltaX * timeDeltaCache * PlayerSpeedf.currentSpeed;
                    reverseMovement.z = deltaZ * timeDeltaCache * PlayerSpeedf.currentSpeed;
                    // On a hit, a moving player has the rebound times (1 + 0.1 × speed)
                    // subtracted, 1.3 at speed 3, while a still player gets the negated rebound
                    // alone; either way the nav root moves this frame.
                    if (CFO.StationaryCollider.CheckForCollisions(currentVehicle))
                    {
                        if (moved)
                        {
                            reverseMovement = reverseMovement - (CFO.StationaryCollider.reboundVector + (0.1f * PlayerSpeedf.currentSpeed * CFO.StationaryCollider.reboundVector));
                        }
                        else
                        {
                            reverseMovement = -CFO.StationaryCollider.reboundVector;    
                        }
                        moved = true;
                    }
                    
                    
                    // Rotating by the player's local rotation makes the input follow the way the
                    // player faces.
                    reverseMovement = playerTrans.localRotation * reverseMovement;

                    if (moved)
                    {
                        CFONavRootTrans.Translate(reverseMovement);
                    }

                    if (viewChanged)
                    {
                        playerTrans.localEulerAngles += currentLocalEulerDelta;  //y
                    }

                    // Other keyboard input is read and processed after movement and view changes
                    // each frame.
                    IO.KBInput.GetOtherKBInput();
                    IO.InputProcessor.ProcessOtherInput();
                }

                break;
        }
        #pragma warning restore CS0612
    }
}
