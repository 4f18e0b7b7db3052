/*
 * Runs a guided tutorial as a chain of four stages: table setup, PC assembly, the Ibay stage and
 * the vending stage. Start links the stages through Initialize so each knows the next one, then
 * starts the table stage. Each stage holds one registered step check. Education calls that check
 * every frame, and a passing check shows the next prompt, moves the marker to a new target and
 * registers the next check. When a stage sets ended, Education plays a sound and switches to the
 * next stage. The vending stage's onEnd exits the current game and loads the scene again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Education : MonoBehaviour
{
    [SerializeField]
    private Text texter;
    [SerializeField]
    private Image img;
    /// <summary>
    /// Supplies the key icons shown beside the prompt text in UpdateLabel.
    /// </summary>
    private MainItemDescriptor desc;
    [SerializeField]
    private Image targetShower;
    /// <summary>
    /// The player's camera, used to project the current target into viewport coordinates for the
    /// on-screen marker.
    /// </summary>
    private Camera cam;
    private Canvas canvas;

    [SerializeField]
    private SetTable tableEduc;
    [SerializeField]
    private SetPC pcEduc;
    [SerializeField]
    private SetIbay ibayEduc;
    [SerializeField]
    private SetVending vendingEduc;

    private Player pl;

    private string prevText;

    private void Start()
    {
        pl = Sing<Player>.get;
        desc = Sing<MainItemDescriptor>.get;
        // The camera is read once here, so the marker always projects through this camera.
        cam = Sing<Player>.get.cam;
        canvas = img.canvas;
        // These calls build the chain table → PC → Ibay → vending → null. They must run before
        // SetEducator, because Initialize stores next, resets yOffset and calls each stage's Init.
        tableEduc.Initialize(this, pcEduc);
        pcEduc.Initialize(this, ibayEduc);
        ibayEduc.Initialize(this, vendingEduc);
        vendingEduc.Initialize(this, null);
        // Subscribed on the last stage only. Educator.End fires onEnd once and then clears it, so
        // this handler runs at most once.
        vendingEduc.onEnd += () =>
        {
            Sing<GlobalLoader>.get.ExitFromCurrentGame();
            MenuManager.LoadGameScene(true, "SampleScene");
        };
        SetEducator(tableEduc);
    }

    /// <summary>
    /// Unsubscribing the old stage first stops a finished stage from still writing the label.
    /// Passing null leaves currentEducator null, and Update then only hides the marker.
    /// </summary>
    private void SetEducator(Educator newEduc)
    {
        if (currentEducator != null) currentEducator.onTextUpdate -= UpdateLabel;

        currentEducator = null;
        if (newEduc == null) return;
        currentEducator = newEduc;
        // The subscription must come before Start, because OnStart calls UpdateText right away and
        // UpdateText invokes onTextUpdate without a null check.
        currentEducator.onTextUpdate += UpdateLabel;
        currentEducator.Start();
        // The player's controller is switched off while the player is moved to the new stage's
        // spawn point, then switched back on.
        pl.controller.enabled = false;
        pl.transform.position = currentEducator.spawn.transform.position;
        pl.controller.enabled = true;
    }

    private Educator currentEducator;

    /// <summary>
    /// func records whether the marker should be visible this frame. It stays false when there is
    /// no stage or no target in front of the camera.
    /// </summary>
    private void Update()
    {
        bool func = false;
        Vector3 pos = default(Vector3);
        if (currentEducator != null) {
            // Checked before the step runs, so an ended stage never runs its check again. The
            // early return skips the marker update, so for that frame the marker keeps its
            // previous visibility.
            if (currentEducator.ended){
                pl.PlaySound(PhoneSounds.Done, 0.5f);
                SetEducator(currentEducator.next);
                return;
            }
            // Pulses the label's parent between scale 0.95 and 1.05 (1 ± 0.05·sin(3t)), one cycle
            // about every 2.1 seconds.
            texter.transform.parent.localScale = Vector3.one + Vector3.one * 0.05f * Mathf.Sin(Time.time * 3);
            // Projects the target position raised by yOffset plus a ±0.01 bob. z > 0 means the
            // point is in front of the camera, so a target behind the player hides the marker
            // instead of mirroring it.
            if(currentEducator.target.obj != null && (pos = cam.WorldToViewportPoint(currentEducator.target.obj.transform.position +
                Vector3.up * currentEducator.target.yOffset + Vector3.up * 0.01f * Mathf.Sin(Time.time * 3))).z > 0)
            {
                func = true; 
                var sr = canvas.pixelRect;
                // Clamping to 0.02–0.98 pins an off-screen target to the screen edge. For example,
                // pos.x = 1.3 on a 1920-pixel-wide canvas gives 0.98 × 1920 = 1881.6.
                targetShower.transform.position = new Vector3(Mathf.Clamp( pos.x , 0.02f, 0.98f ) * sr.width, Mathf.Clamp( pos.y,0.02f,0.98f) * sr.height, 0);
            }
            else
            {
                func = false;
            }
            // The step check runs after the marker is placed, so a target changed by this check is
            // first drawn on the next frame.
            currentEducator.Update();
        }
        targetShower.gameObject.SetActive(func);
    }

    /// <summary>
    /// Shows the key icon only when a key is given. The label width is capped at maxWidth: a
    /// preferred width of 200 becomes 120, while 80 stays 80.
    /// </summary>
    private void UpdateLabel(string text, KeyCode button)
    {
        img.enabled = button != KeyCode.None;
        texter.text = text;
        if(button != KeyCode.None) img.sprite = desc.GetIco(button);
        var siz = texter.rectTransform.sizeDelta;
        siz.x = Mathf.Min(texter.preferredWidth, maxWidth);
        texter.rectTransform.sizeDelta = siz;
        prevText = text;
    }

    [SerializeField]
    private float maxWidth = 120f;

    /// <summary>
    /// Signature shared by Educator.onTextUpdate and UpdateLabel: the prompt text plus an optional
    /// key, where KeyCode.None means no icon.
    /// </summary>
    private delegate void TextRequest(string text, KeyCode key);

    /// <summary>
    /// Base class for a tutorial stage. At any moment it holds exactly one step check in
    /// currentAct. Each step method sets the prompt, the marker target and its check, and the check
    /// calls the next step method once its condition holds.
    /// </summary>
    private abstract class Educator
    { 
        public Transform spawn;
        protected Education ed; 
        public Educator next;
        /// <summary>
        /// A struct field, so step methods change obj and yOffset in place and Education reads them
        /// every frame.
        /// </summary>
        public Target target;
        public event Action onEnd;
        public event TextRequest onTextUpdate;
        private Action currentAct;

        public bool ended { get; protected set; }

        protected abstract void Init();
        protected abstract void OnStart();

        /// <summary>
        /// Must be called once before Start. It sets the link to the next stage and the default
        /// marker height, then runs the subclass's Init.
        /// </summary>
        public void Initialize(Education ed, Educator next)
        {
            this.next = next;
            this.ed = ed;
            target.yOffset = 0.3f;
            Init();
        }

        /// <summary>
        /// Clearing ended lets the same stage object be started again.
        /// </summary>
        public void Start()
        {
            ended = false;
            OnStart();
        }
        /// <summary>
        /// Replaces any earlier check, so only one condition is ever live. It also resets yOffset
        /// to 0.3, which is why steps set their own yOffset after calling Register. target.obj is
        /// not reset, so a step that leaves it alone keeps the previous step's target.
        /// </summary>
        protected void Register(Action act)
        {
            currentAct = act;
            target.yOffset = 0.3f;
        }

        /// <summary>
        /// A check may call Register from inside itself. The new check then takes effect from the
        /// next frame.
        /// </summary>
        public void Update()
        {
            if(currentAct != null)
                currentAct();
        }

        /// <summary>
        /// Sets ended before firing onEnd, then clears the subscribers so a repeated End does not
        /// fire them again.
        /// </summary>
        protected void End()
        {
            ended = true;
            if (onEnd != null) onEnd();
            onEnd = null;
        }

        /// <summary>
        /// Throws if nothing is subscribed, so a stage must not produce text before Education
        /// subscribes to it.
        /// </summary>
        protected void UpdateText(string text, KeyCode code)
        {
            onTextUpdate(text, code);
        }

        public struct Target { public GameObject obj; public float yOffset; }
    }

    /// <summary>
    /// Steps run in this order: RAM, processor, video card, the vertka tool, cooler, cap removal,
    /// motherboard, power block, HDD, then Fade. Most "Take" steps wait until the player holds the
    /// part's child Item. "Put" steps wait for the part's TechnicItem data to report attached. The
    /// motherboard, power block and HDD steps instead wait for vertka's attachedItem to be that
    /// part.
    /// </summary>
    [Serializable]
    private class SetPC : Educator
    {
        [SerializeField]
        private TechnicItem cap;
        [SerializeField]
        private TechnicItem motherBoard;
        [SerializeField]
        private Transform gpuPlace;
        [SerializeField]
        private Transform cpuPlace;
        [SerializeField]
        private Transform ramPlace;
        [SerializeField]
        private Transform coolerPlace;
        [SerializeField]
        private Transform motherboardPlace;
        [SerializeField]
        private Transform hddPlace;
        [SerializeField]
        private Transform powerblockPlace;

        [SerializeField]
        private TechnicItem ram;
        [SerializeField]
        private TechnicItem processor;
        [SerializeField]
        private TechnicItem videoCard;
        [SerializeField]
        private TechnicItem cooler;
        [SerializeField]
        private GaechItem vertka;
        [SerializeField]
        private TechnicItem hdd;
        [SerializeField]
        private TechnicItem powerBlock;


        protected override void Init()
        {
        }

        protected override void OnStart()
        {
            TakeRam();
        }

        /// <summary>
        /// Reached after the cooler. It waits until the cap reports it is no longer attached, then
        /// moves on to the motherboard.
        /// </summary>
        private void TakeOffCap()
        {
            UpdateText(Language.ReadSentence(7012), KeyCode.None);
            
            var edc = new TechnicItem.EducatorData(cap);
            Register(() =>
            {
                if (!edc.attached) { TakeMotherboard(); }
            });
            target.obj = cap.gameObject;
        }

        /// <summary>
        /// The child Item is looked up once when the step begins. The check then compares the
        /// player's current item against that reference every frame.
        /// </summary>
        private void TakeRam()
        {
            UpdateText(Language.ReadSentence(7013), KeyCode.None);

            var dat = new Player.EducatorData(Sing<Player>.get);
            var tm = ram.GetComponentInChildren<Item>();
            Register(() =>
            {
                if(dat.currentItem == tm) { PutRam(); }
            });
            target.obj = ram.gameObject;
        }

        /// <summary>
        /// Uses the same sentence id as TakeRam, so the prompt stays the same while the marker
        /// moves from the part to its slot.
        /// </summary>
        private void PutRam()
        {
            UpdateText(Language.ReadSentence(7013), KeyCode.None);

            var edc = new TechnicItem.EducatorData(ram);
            Register(() => {
                if (edc.attached) { TakeProcessor(); }
            });
            target.obj = ramPlace.gameObject;
            target.yOffset = 0.1f;
        }

        private void PutProcessor()
        {
            UpdateText(Language.ReadSentence(7014), KeyCode.None);

            var edc = new TechnicItem.EducatorData(processor);
            Register(() =>
            {
                if (edc.attached) { TakeVideoCard(); }
            });

            target.obj = cpuPlace.gameObject;
            target.yOffset = 0.1f;
        }

        private void TakeProcessor()
        {
            UpdateText(Language.ReadSentence(7014), KeyCode.None);

            var dat = new Player.EducatorData(Sing<Player>.get);
            var tm = processor.GetComponentInChildren<Item>();
            Register(() =>
            {
                if (dat.currentItem == tm) { PutProcessor(); }
            });
            target.obj = processor.gameObject;
            target.yOffset = 0.1f;
        }

        private void TakeVideoCard()
        {
            UpdateText(Language.ReadSentence(7015), KeyCode.None);

            var dat = new Player.EducatorData(Sing<Player>.get);
            var tm = videoCard.GetComponentInChildren<Item>();
            Register(() =>
            {
                if (dat.currentItem == tm) { PutVideoCard(); }
            });
            target.obj = videoCard.gameObject;
            target.yOffset = 0.1f;
        }

        private void PutVideoCard()
        {
            UpdateText(Language.ReadSentence(7015), KeyCode.None);

            var edc = new TechnicItem.EducatorData(videoCard);
            Register(() =>
            {
                if (edc.attached) { TakeGaechItem(); }
            });

            target.obj = gpuPlace.gameObject;
            target.yOffset = 0.1f;
        }

        private void TakeGaechItem()
        {
            UpdateText(Language.ReadSentence(7016), KeyCode.None);

            var dat = new Player.EducatorData(Sing<Player>.get);
            var tm = vertka.GetComponentInChildren<Item>();
            Register(() =>
            {
                if (dat.currentItem == tm) { AimToCooler(); }
            });
            target.obj = vertka.gameObject;
            target.yOffset = 0.1f;
        }

        /// <summary>
        /// Passes once vertka's attachedItem is the cooler object itself.
        /// </summary>
        private void AimToCooler()
        {
            UpdateText(Language.ReadSentence(7017), KeyCode.None);

            var edc = new GaechItem.EducatorData(vertka);
            Register(() =>
            {
                if (edc.attachedItem == cooler) { PutCooler(); }
            });
            target.obj = cooler.gameObject;
            target.yOffset = 0.2f;
        }

        private void PutCooler()
        {
            UpdateText(Language.ReadSentence(7018), KeyCode.None);

            var edc = new TechnicItem.EducatorData(cooler);
            Register(() =>
            {
                if (edc.attached) { TakeOffCap(); }
            });
            target.obj = coolerPlace.gameObject;
            target.yOffset = 0.06f;
        }

        private void TakeMotherboard()
        {
            UpdateText(Language.ReadSentence(7019), KeyCode.None);

            var dat = new GaechItem.EducatorData(vertka);
            Register(() =>
            {
                if (dat.attachedItem == motherBoard) { PutMotherboard(); }
            });
            target.obj = motherBoard.gameObject;
            target.yOffset = 0.1f;
        }

        private void PutMotherboard()
        {
            UpdateText(Language.ReadSentence(7019), KeyCode.None);

            var edc = new TechnicItem.EducatorData(motherBoard);
            Register(() =>
            {
                if (edc.attached) { TakePowerBlock(); }
            });
            target.obj = motherboardPlace.gameObject;
            target.yOffset = 0.0f;
        }

        /// <summary>
        /// yOffset is not set here, so the marker uses the 0.3 default that Register applies.
        /// </summary>
        private void TakePowerBlock()
        {
            UpdateText(Language.ReadSentence(7020), KeyCode.None);

            var dat = new GaechItem.EducatorData(vertka);
            Register(() =>
            {
                if (dat.attachedItem == powerBlock) { PutPowerBlock(); }
            });
            target.obj = powerBlock.gameObject;
        }

        private void PutPowerBlock()
        {
            UpdateText(Language.ReadSentence(7020), KeyCode.None);

            var edc = new TechnicItem.EducatorData(powerBlock);
            Register(() =>
            {
                if (edc.attached) { TakeHdd(); }
            });
            target.obj = powerblockPlace.gameObject;
            target.yOffset = 0.0f;
        }

        private void TakeHdd()
        {
            UpdateText(Language.ReadSentence(7021), KeyCode.None);

            var edc = new GaechItem.EducatorData(vertka);
            Register(() =>
            {
                if (edc.attachedItem == hdd) { PutHdd(); }
            });
            target.obj = hdd.gameObject;
            target.yOffset = 0.1f;
        }

        private void PutHdd()
        {
            UpdateText(Language.ReadSentence(7021), KeyCode.None);

            var edc = new TechnicItem.EducatorData(hdd);
            Register(() =>
            {
                if (edc.attached) { Fade(); }
            });
            target.obj = hddPlace.gameObject;
            target.yOffset = 0.1f;
        }

        /// <summary>
        /// timer is a local captured by the closure, so each call to Fade starts counting from
        /// zero. The stage ends after more than 2 seconds of accumulated frame time. A null target
        /// hides the marker meanwhile.
        /// </summary>
        private void Fade()
        {
            UpdateText(Language.ReadSentence(7011), KeyCode.None);

            float timer = 0;
            Register(() =>
            {
                timer += Time.deltaTime;
                if (timer > 2) { End(); }
            });
            target.obj = null;
        }
    }

    /// <summary>
    /// Init takes the VendingMachine component from the same object as clubMachine. Steps run in
    /// this order: place the machine, open the door, take the product, close the door, then Fade.
    /// </summary>
    [Serializable]
    private class SetVending : Educator
    {
        [SerializeField]
        private VendingMachineClub clubMachine;
        private VendingMachine machine;

        [SerializeField]
        private GameObject door;
        [SerializeField]
        private Item product;

        protected override void Init()
        {
            machine = clubMachine.GetComponent<VendingMachine>();
        }

        protected override void OnStart()
        {
            PutMachine();
        }

        private void PutMachine()
        {
            UpdateText(Language.ReadSentence(7033), KeyCode.None);
            var edc = new VendingMachineClub.EducatorData(clubMachine);
            Register(() =>
            {
                if (edc.putted) { OpenDoor(); }
            });
            target.obj = clubMachine.gameObject;
            target.yOffset = 0.4f;
        }

        private void OpenDoor()
        {
            UpdateText(Language.ReadSentence(7034), KeyCode.None);
            var edc = new VendingMachine.EducatorData(machine);
            Register(() =>
            {
                if (edc.doorOpened) { TakeProduct(); }
            });
            target.obj = door;
            target.yOffset = 0.2f;
        }

        private void TakeProduct()
        {
            UpdateText(Language.ReadSentence(7035), KeyCode.None);
            var edc = new Player.EducatorData(Sing<Player>.get);
            Register(() =>
            {
                if (edc.currentItem == product) { CloseDoor(); }
            });
            target.obj = product.gameObject;
            target.yOffset = 0.3f;
        }

        /// <summary>
        /// Passes when the machine's data reports hasItem.
        /// </summary>
        private void CloseDoor()
        {
            UpdateText(Language.ReadSentence(7036), KeyCode.None);
            var edc = new VendingMachine.EducatorData(machine);
            Register(() =>
            {
                if (edc.hasItem) { Fade(); }
            });
            target.obj = door;
            target.yOffset = 0.2f;
        }

        private void Fade()
        {
            UpdateText(Language.ReadSentence(7032), KeyCode.None);

            float timer = 0;
            Register(() =>
            {
                timer += Time.deltaTime;
                if (timer > 2) { End(); }
            });
            target.obj = null;
        }
    }

    /// <summary>
    /// Steps run in this order: walk near the processor, open the left menu, open the camera, start
    /// a camera session, aim at the processor, zoom, shoot it, leave the camera, open the Ibay
    /// window, list an item, then Fade.
    /// </summary>
    [Serializable]
    private class SetIbay : Educator
    {
        [SerializeField]
        private GameObject ibayWindow;
        [SerializeField]
        private IbaySold processor;
        private LeftMenu lf;

        [SerializeField]
        private PhoneCamera phCam;
        [SerializeField]
        private GameObject cameraApp;
        [SerializeField]
        private GameObject ibayApp;
        [SerializeField]
        private PageSells sellsPage;
        [SerializeField]
        private CameraPage camPage;
        [SerializeField]
        private GameObject photoButton;
        private Ibay ibay;
        private Player pl;

        protected override void Init()
        {
            lf = Sing<LeftMenu>.get;
            ibay = Sing<Ibay>.get;
            pl = Sing<Player>.get;
        }

        protected override void OnStart()
        {
            GoToProc();
        }

        private void GoToProc()
        {
            UpdateText(Language.ReadSentence(7022), KeyCode.None);

            Register(() =>
            {
                // Distance is measured from the player's camera, not the body. Being within 2
                // units of the processor advances the stage.
                if((pl.cam.transform.position - processor.transform.position).magnitude < 2f) { OpenPhone(); }
            });
            target.obj =processor.gameObject;
            target.yOffset = 0.025f;
        }

        private void OpenPhone()
        {
            UpdateText(Language.ReadSentence(7023), KeyCode.None);

            Register(() =>
            {
                // Waits for the left menu's currentid to become 0.
                if(lf.currentid == 0) { OpenCamera(); }
            });
            target.obj = null;
        }

        private void OpenCamera()
        {
            UpdateText(Language.ReadSentence(7024), KeyCode.None);

            Register(() =>
            {
                if (camPage.gameObject.activeInHierarchy) { PhotoButton(); }
            });
            target.obj = cameraApp;
            target.yOffset = 0.025f;
        }

        private void PhotoButton()
        {
            UpdateText(Language.ReadSentence(7025), KeyCode.None);

            var edc = new PhoneCamera.EducatorData(phCam);
            Register(() =>
            {
                if (edc.sessionStarted) { AimProcessor(); }
            });
            target.obj = photoButton;
            target.yOffset = 0.025f;
        }

        private void AimProcessor()
        {
            UpdateText(Language.ReadSentence(7026), KeyCode.None);

            var edc = new PhoneCamera.EducatorData(phCam);
            Register(() =>
            {
                // CheckCast is asked every frame whether the camera is aimed at the processor's
                // GameObject.
                if (edc.CheckCast(processor.gameObject)) { Zoom(); }
            });

            target.obj = null;
        }

        /// <summary>
        /// Does not set a target, so the null target from AimProcessor stays and the marker remains
        /// hidden through the zoom, shot and exit steps.
        /// </summary>
        private void Zoom()
        {
            UpdateText(Language.ReadSentence(7027), KeyCode.None);

            var edc = new PhoneCamera.EducatorData(phCam);
            Register(() =>
            {
                // Advances once the camera's zoom reaches 0.45 or more.
                if (edc.zoom >= 0.45f) { TakePhoto(); }
            });
        }

        private void TakePhoto()
        {
            UpdateText(Language.ReadSentence(7028), KeyCode.None);

            var edc = new PhoneCamera.EducatorData(phCam);
            Register(() =>
            {
                if (edc.IsShoted(processor)) { QuitCamera(); }
            });
        }

        private void QuitCamera()
        {
            // Passes KeyCode.Mouse1 so the label shows that button's icon. The step completes when
            // the camera session is no longer started.
            UpdateText(Language.ReadSentence(7029), KeyCode.Mouse1);

            var edc = new PhoneCamera.EducatorData(phCam);
            Register(() =>
            {
                if (!edc.sessionStarted) { OpenIbay(); }
            });
        }

        private void OpenIbay()
        {
            UpdateText(Language.ReadSentence(7030), KeyCode.None);

            Register(() =>
            {
                if(ibayWindow.gameObject.activeInHierarchy) { SetAdvert(); }
            });
            target.obj = ibayApp.gameObject;
            target.yOffset = 0.025f;
        }

        private void SetAdvert()
        {
            UpdateText(Language.ReadSentence(7031), KeyCode.None);

            Register(() => {
                // Count is checked before indexing, so an empty list never throws here. A null
                // first entry does not count as a listing.
                if (ibay.mySellItems.Count > 0 && ibay.mySellItems[0] != null) { Fade(); }
            });
            target.obj = null;
        }

        private void Fade()
        {
            UpdateText(Language.ReadSentence(7011), KeyCode.None);
            float timer = 0;
            Register(() =>
            {
                timer += Time.deltaTime;
                if (timer > 2) { End(); }
            });
            target.obj = null;
        }
    }

    /// <summary>
    /// Steps run in this order: enter mebel mode, pick up the table, enter put mode, place the
    /// table, a 2-second notice, then place the monitor, keyboard, mouse, PC and seat. Each
    /// placement is read from the table's own EducatorData flags. Finally the PC is switched on,
    /// then Fade.
    /// </summary>
    [Serializable]
    private class SetTable : Educator
    {
        [SerializeField]
        private ComputerTable table;
        [SerializeField]
        private MouseClub mouse;
        [SerializeField]
        private KeyboardClub keyboard;
        [SerializeField]
        private PcClub pc;
        [SerializeField]
        private MonitorClub monitor;
        [SerializeField]
        private ClubSeat seat;

        protected override void Init()
        {
        }

        protected override void OnStart()
        {
            EnableChangeMode();
        }

        private void EnableChangeMode()
        {
            target.obj = null;
            // Passes the key bound to Controls.MebelMode so the label shows its icon.
            UpdateText(Language.ReadSentence(7000), Controls.MebelMode);
            var dat = new Player.EducatorData(Sing<Player>.get);
            Register(() => { if (dat.mebelMode) { TakeTable(); } });
        }

        private void TakeTable()
        {
            target.obj = table.gameObject;
            UpdateText(Language.ReadSentence(7001), KeyCode.None);
            var dat = new Player.EducatorData(Sing<Player>.get);
            // GetComponent runs on every frame of this check rather than once when the step
            // begins.
            Register(() => { if (dat.currentItem == table.GetComponent<Item>()) { PutMode(); } });
        }

        private void PutMode()
        {
            target.obj = null;
            UpdateText(Language.ReadSentence(7002), Controls.PutMode);
            var dat = new Player.EducatorData(Sing<Player>.get);
            Register(() => { if (dat.putmode) { PutTable(); } });
        }

        /// <summary>
        /// Does not set a target, so the null target from PutMode stays and the marker is hidden
        /// while the table is placed.
        /// </summary>
        private void PutTable()
        {
            UpdateText(Language.ReadSentence(7003), KeyCode.None);
            var dat = new ComputerTable.EducatorData(table);
            Register(() => { if (dat.putted) { Notify(); } });
        }

        /// <summary>
        /// A 2-second pause that shows a message and then continues to PutMonitor automatically,
        /// with no player action.
        /// </summary>
        private void Notify()
        {
            UpdateText(Language.ReadSentence(7009), KeyCode.None);
            float timer = 0;
            Register(() => {
                timer += Time.deltaTime;
                if (timer > 2f) { PutMonitor(); }
            });
        }

        private void PutMonitor()
        {
            target.obj = monitor.gameObject;
            UpdateText(Language.ReadSentence(7004), KeyCode.None);
            var dat = new ComputerTable.EducatorData(table);
            Register(() => { if (dat.monitor) { PutKeyboard(); } });
        }

        private void PutKeyboard()
        {
            target.obj = keyboard.gameObject;
            UpdateText(Language.ReadSentence(7005), KeyCode.None);
            var dat = new ComputerTable.EducatorData(table);
            Register(() => { if (dat.keyboard) { PutMouse(); } });
        }

        private void PutMouse()
        {
            target.obj = mouse.gameObject;
            UpdateText(Language.ReadSentence(7006), KeyCode.None);
            var dat = new ComputerTable.EducatorData(table);
            Register(() => { if (dat.mouse) { PutPC(); } });
        }

        private void PutPC()
        {
            target.obj = pc.gameObject;
            UpdateText(Language.ReadSentence(7007), KeyCode.None);
            var dat = new ComputerTable.EducatorData(table);
            Register(() => { if (dat.pc) { PutSeat(); } });
        }

        private void PutSeat()
        {
            target.obj = seat.gameObject;
            UpdateText(Language.ReadSentence(7008), KeyCode.None);
            var dat = new ComputerTable.EducatorData(table);
            Register(() => { if (dat.seat) { EnablePC(); } });
        }

        private void EnablePC()
        {
            // The marker points at the Switcher child of the PC, and the step waits for pc.runned.
            target.obj = pc.GetComponentInChildren<Switcher>().gameObject;
            UpdateText(Language.ReadSentence(7010), KeyCode.None);
            Register(() => { if (pc.runned) { Fade(); } });
            target.yOffset = 0.1f;
        }

        private void Fade()
        {
            target.obj = null;
            UpdateText(Language.ReadSentence(7011), KeyCode.None);
            float timer = 0;
            Register(() => {
                timer += Time.deltaTime;
                if (timer > 2f) { End(); }
            });
        }

    }
}
