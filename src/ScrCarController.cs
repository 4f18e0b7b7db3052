/*
 * Simulates a drivable rigidbody car. Each Update reads the throttle and steering axes, which are
 * zeroed unless the engine runs and the seat is occupied. It steers the front wheels with
 * Ackermann angles, sets brakes, moves the normalised rpm toward speed over the current gear's
 * target, and drives the engine, wheel and whistle sounds. Each FixedUpdate measures speed,
 * direction and inertia. It heats or cools the engine, uses fuel, oil and coolant, charges the
 * battery, stops the engine on overheating or an empty tank, and attaches items lying in transport
 * boxes. Setting rpm also picks a gear from speed, and headlights fade in a coroutine.
 */
using Club.Saves;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Opt-in serialization means only the [JsonProperty] fluid fields are written to JSON.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ScrCarController : MonoBehaviour, TechnicItem.AttachNotifier, Club.Saves.ISaveable, ITrailerAttached
{
    /// <summary>
    /// One headlight: a Light, its volumetric glow and the intensity it has when fully on.
    /// </summary>
    [Serializable]
    public struct CarLightning
    {
        public Light light;
        public VolumeLightInstance volume;
        public float maxIntensity;
        /// <summary>
        /// Current intensity as a share of full, e.g. 2 of 4 gives 0.5; lightcor uses it to resume
        /// a fade from the present brightness.
        /// </summary>
        public float rIntens => light.intensity / maxIntensity;

        public void Enable()
        {
            light.intensity = maxIntensity;
            volume.State(true);
            light.enabled = true;
        }

        public void Disable()
        {
            light.intensity = 0;
            volume.State(false);
            light.enabled = false;
        }

        /// <summary>
        /// Changes intensity only; Enable or Disable must follow to switch the light and its
        /// volume.
        /// </summary>
        public void Lerp(float t)
        {
            light.intensity = maxIntensity * t;
        }
    }

    private Rigidbody rigid;
    public ScrWheel[] front, rear, torqued;
    [Header("Car Specs")]
    public float wheelBase;
    public float rearTrack, turnRadius;
    [Header("Inputs")]
    public float steerInput;
    public float ackermannAngleLeft, ackermannAngleRight;
    public Animator engineShake;
    public ParticleSystem exhaustParticle, motorSmoke;
    public AudioClip exhaust, motorSound;
    public AudioClip[] knocks;
    public AudioSource steamSound, brokeEngSound, salonSound, exhaustSource, pitchedSource, wheelSource, gasSource, whistleSource;
    public float[] gearForce = new float[] { 0.2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.2f };
    /// <summary>
    /// Gear g targets element g+1, so gear 0 aims at 14 and gear 1 at 38; element 0 is the lower
    /// bound used in gear selection.
    /// </summary>
    float[] gearRecommendSpeed = new float[] { 0, 14, 38, 57, 77, 120 };
    float ReverseSpeed = 8f;
    /// <summary>
    /// Backing fields: gear index, normalised rpm capped at rpm_restr, and a flag that blocks gear
    /// selection while a shift runs.
    /// </summary>
    int c_gear = 0;
    float l_rpm = 0.0f;
    float rpm_restr = 1;
    bool allowd = true;

    private Club.Saves.Save.Saver m_saver;
    public Club.Saves.Save.Saver saver => m_saver;

    private Collider[] owncolliders;
    private CarStarter starter;

    private CarSalon salon;

    /// <summary>
    /// Fluid litres copied out by OnSave and back in by OnLoaded; the only JSON state of this
    /// class.
    /// </summary>
    [JsonProperty] float savedTosol, savedMotorOil, savedFuel;

    /// <summary>
    /// Grip factor per wheel in 0..1, seeded to 1 for four wheels in Start and rewritten each
    /// Update for the torqued wheels; any torqued wheel must be one of those keys.
    /// </summary>
    public Dictionary<ScrWheel, float> stiffness = new Dictionary<ScrWheel, float>();

    [SerializeField] Transform centerOfMass;

    /// <summary>
    /// Resamples by linear interpolation; with 3 samples into 4, outputs are data[0], the midpoint
    /// of 0 and 1, data[1], and the midpoint of 1 and 2, because delta stays below 1.
    /// </summary>
    public static float[] ScaleSound(float[] data, int newlength)
    {
        float[] ret = new float[newlength];
        for (int i = 0; i < ret.Length; i++)
        {
            float delta = (float)i / newlength;
            float actIndex = (data.Length - 1) * delta;
            int prevIndex = Mathf.FloorToInt(actIndex);
            ret[i] = Mathf.Lerp(data[prevIndex], data[prevIndex + 1], actIndex - prevIndex);
        }
        return ret;
    }

    public List<CarSubscriber> carsubs = new List<CarSubscriber>();

    public enum CarEvents
    {
        EngineOn,
        EngineOff
    }

    /// <summary>
    /// A subscriber lists the events it wants and receives them through UpdateData.
    /// </summary>
    public interface CarSubscriber
    {
        CarEvents[] events { get; }
        void UpdateData(CarEvents eventtype);
    }

    public AnimationCurve engineRoar;

    public AnimationCurve brakeCurve;
    /// <summary>
    /// Divisor for speedCoeff and the cabin sound volume.
    /// </summary>
    public float maxSpeed = 70;

    /// <summary>
    /// Attaching makes the car's own colliders ignore every collider of the item that sits on
    /// another rigidbody; detaching restores those collisions. A CarBattery item becomes this car's
    /// battery on attach; on detach the battery is cleared and the engine and lights are switched
    /// off.
    /// </summary>
    public void NotifyAttach(bool attached, TechnicItem tech)
    {
        var colls = tech.GetComponentsInChildren<Collider>();

        colls.Modify((x) =>
        {
            if (x.attachedRigidbody != rigid)
            {
                owncolliders.Modify(y => Physics.IgnoreCollision(y, x, attached));
            }
        });

		if (tech.TryGetComponent<CarBattery>(out var battery))
		{
            this.battery = attached ? battery : null;

			if (this.battery == null)
			{
                PushEngine(false);
                Light(false);
			}
		}
    }

    private void Awake()
    {
        rigid = GetComponent<Rigidbody>();
        // Kept kinematic until Start's delayed callback releases it.
        rigid.isKinematic = true;

        lightcorut = new SingleCoroutine(this);

        // Emission materials and the light coroutine must exist before InitLight, whose first fade
        // (lightstate false) darkens the lights.
        InitEmitMats();
        InitLight();

        salon = GetComponent<CarSalon>();

        starter = GetComponentInChildren<CarStarter>();

        var tech = GetComponentInChildren<TechnicItem>();
        // Removing first keeps a single registration for this controller.
        tech.notifiers.Remove(this);
        tech.notifiers.Add(this);

        m_saver = new Club.Saves.Save.Saver(this);

        m_saver.OnSave += OnSave;
        m_saver.OnLoaded += OnLoaded;
    }

    void OnSave()
    {
        savedMotorOil = new Fillable.CarSaveData(motorOil).GetLitres();
        savedTosol = new Fillable.CarSaveData(tosol).GetLitres();
        savedFuel = new Fillable.CarSaveData(fuel).GetLitres();
    }

    /// <summary>
    /// Fuel is raised to at least 2 litres before being applied, so a loaded car never starts with
    /// less.
    /// </summary>
    void OnLoaded()
    {
        if (savedFuel < 2)
            savedFuel = 2;

        new Fillable.CarSaveData(motorOil).SetLitres(savedMotorOil);
        new Fillable.CarSaveData(tosol).SetLitres(savedTosol);
        new Fillable.CarSaveData(fuel).SetLitres(savedFuel);
    }

    public float longitSpeed;
    public float GetReverseSpeed()
    {
        return ReverseSpeed;
    }

    /// <summary>
    /// True only for negative throttle while moving backward along the car's forward axis; the
    /// throttle is already 0 when the engine is off or nobody is seated.
    /// </summary>
    public bool isReverse => verticalAxis < 0 && directionDot < 0;

    /// <summary>
    /// Gear 1, for instance, returns 38; reversing returns ReverseSpeed whatever the gear.
    /// </summary>
    public float GetRecommendSpeed()
    {
        if (isReverse)
            return ReverseSpeed;
        else
            return gearRecommendSpeed[currentGear + 1];
    }

    public float GetRecommendSpeed(int gear)
    {
        return gearRecommendSpeed[gear + 1];
    }

    public int currentGear
    {
        get
        {
            return c_gear;
        }
        set
        {
            c_gear = Mathf.Clamp(value, 0, gearRecommendSpeed.Length - 1);
        }
    }

    /// <summary>
    /// Clamps to [0, rpm_restr], then reselects the gear, but only while Vertical is held and no
    /// shift is in progress.
    /// </summary>
    public float rpm
    {
        get
        {
            return l_rpm;
        }
        set
        {
            l_rpm = Mathf.Clamp(value, 0, rpm_restr);
            if (Input.GetButton("Vertical") && allowd)
            {
                int stge = currentGear;
                if (isReverse)
                {
                    currentGear = 0;
                }
                else
                {
                    // Threshold works out to target*(scl + 1 - clutch). With full grip in gear 1:
                    // at speed 30, i=2 gives 38*0.87=33.06 and the gear stays 1; at 35, i=3 gives
                    // 49.6 and the gear becomes 2. The 0.6 factor for lower gears delays
                    // downshifts, lower grip raises every threshold, i=0 never matches, and no
                    // match keeps the gear.
                    for (int i = 0; i < gearRecommendSpeed.Length; i++)
                    {
                        float scl = i > currentGear ? 0.87f : 0.6f;
                        if (vcMagn < gearRecommendSpeed[i] * scl * (1 + 1 / scl * (1 - GetRoadClutch())))
                        {
                            stge = i - 1;
                            break;
                        }
                    }
                    // The gear changes at once and again when the coroutine's action runs; the
                    // coroutine clears allowd, and the callback given to gearchange sets it back.
                    if (currentGear != stge)
                    {
                        gearchange.Reset();
                        gearchange.StartCoroutine(changeGear(0.4f, () =>
                        {
                            currentGear = stge;
                        }), () => allowd = true);
                        currentGear = stge;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Setting gearchVol to 0 stops Update from pulling rpm toward speed during the shift. The
    /// coroutine plays an exhaust puff, waits, restores gearchVol, applies endact, then stays alive
    /// one more second before ending.
    /// </summary>
    IEnumerator changeGear(float time, System.Action endact)
    {
        gearchVol = 0;
        exhaustSource.PlayOneShot(exhaust, 0.1f);
        allowd = false;
        yield return new WaitForSeconds(time);
        gearchVol = 1;
        endact();
        yield return new WaitForSeconds(1f);
        gearchange.EndCoroutine();
    }

    /// <summary>
    /// Speed as a fraction of maxSpeed, e.g. 35 of 70 gives 0.5.
    /// </summary>
    public float speedCoeff => Mathf.Clamp01(rigid.velocity.magnitude / maxSpeed);

    public float gearchVol = 1;

    /// <summary>
    /// Each subscriber is called at most once per event, even if it lists the event twice.
    /// </summary>
    public void SendCarEvents(CarEvents eventtype)
    {
        carsubs.Modify(x =>
        {
            foreach (var ev in x.events)
            {
                if (ev == eventtype)
                {
                    x.UpdateData(eventtype);
                    break;
                }
            }
        });
    }

    /// <summary>
    /// Stored as 0 or 1 so it can multiply input axes and the seat flag.
    /// </summary>
    int working = 0;

    /// <summary>
    /// Returns early if the state is unchanged, so sounds, events and the achievement do not
    /// repeat. Turning off zeroes rpm through the setter and mutes the engine sources. Turning on
    /// sets the Steam achievement only when the stats request succeeds.
    /// </summary>
    public void PushEngine(bool state)
    {
        if (isWorking == state) return;
        engineShake.enabled = state;
        working = state ? 1 : 0;

        starter.StarterSound(state);

        if (!state)
        {
            rpm = 0;
            brokeEngSound.volume = 0;
            gasSource.volume = 0;
            pitchedSource.volume = 0;
            wheelSource.volume = 0;
            salonSound.volume = 0;
            whistleSource.volume = 0;
        }

        SendCarEvents(state ? CarEvents.EngineOn : CarEvents.EngineOff);

        if (state)
        {
            //Steamachievement
            if (SteamUserStats.RequestCurrentStats())
            {
                SteamUserStats.SetAchievement("drive");
                SteamUserStats.StoreStats();
            }
        }
    }

    public bool isWorking => working == 1;
    public int IntIsWorking => working;

    public float MaximumSpeed = 140;

    public Fillable fuel;
    public Fillable motorOil;
    public Fillable tosol;

    private CarBattery battery;

    /// <summary>
    /// Uses MaximumSpeed (140), not maxSpeed.
    /// </summary>
    public float RelativeSpeed => Mathf.Clamp01(longitSpeed / MaximumSpeed);

    public float RelativeFuel => fuel.currentLitres / fuel.maxCapacity;
    public float RelativeOil => motorOil.currentLitres / motorOil.maxCapacity;

    public float RelativeTemperature => temperature;

    public float RelativeTosol => tosol.currentLitres / tosol.maxCapacity;

    public CarBattery getBattery => battery;

    /// <summary>
    /// Reused buffer for sphere overlaps; hits beyond 200 are dropped.
    /// </summary>
    Collider[] checkResults = new Collider[200];

    /// <summary>
    /// Items found in transport boxes by the current scan, and those from the previous scan.
    /// </summary>
    private HashSet<AttachItem> parentedItems = new HashSet<AttachItem>();
	private HashSet<AttachItem> removableItems = new HashSet<AttachItem>();

    bool updt = false;

	/// <summary>
	/// Equality and hash use only the rigidbody, so the same body found by two boxes or two scans
	/// counts as one entry and Except matches it.
	/// </summary>
	private struct AttachItem
	{
        public AttachItem(Rigidbody rb, Transform parent)
		{
            this.rb = rb;
            this.parent = parent;
            itm = rb.GetComponent<Item>();
		}

        public override int GetHashCode()
        {
            return rb.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return obj.GetType() == typeof(AttachItem) && ((AttachItem)obj).rb == rb;
		}
        public Rigidbody rb;
        public Transform parent;
        public Item itm;
	}

    int updatecnt = 0;

	/// <summary>
	/// temperature lives in 0..1; tempVal is the change applied on the next fixed step.
	/// </summary>
	private float temperature = 0;
    float tempVal = 0;
    /// <summary>
    /// Oil level scaled so that 40% or more full gives 1, e.g. 20% gives 0.5; it mixes the engine
    /// sounds and tints the exhaust.
    /// </summary>
    public float negativeOil = 0;
    bool lightstate = false;
    [Header("Headlights")]
    public CarLightning lefthd, righthd;
    public MeshRenderer[] emitters;
    Material[] emitmats;

    SingleCoroutine lightcorut;

    /// <summary>
    /// Speed at which heating drops to its coolant-dependent minimum.
    /// </summary>
    public const float maxHeatingSpeed = 55;

    public Camera[] backviews;

    /// <summary>
    /// Each distinct shared material is cloned once, keyed by instance id, so renderers that share
    /// a material share one clone and the source asset's emission stays untouched; lightcor writes
    /// to the first two clones.
    /// </summary>
    void InitEmitMats()
    {
        Dictionary<int, Material> mats = new Dictionary<int, Material>();

        emitters.Modify(x =>
        {
            var mymats = x.sharedMaterials;

            mymats.Modify((y, id) =>
            {
                if (!mats.ContainsKey(y.GetInstanceID()))
                {
                    var mat = new Material(y);
                    mat.name += "1";
                    mats.Add(y.GetInstanceID(), mat);
                }
                mymats[id] = mats[y.GetInstanceID()];
            });

            x.sharedMaterials = mymats;
        });

        emitmats = mats.Values.ToArray();
    }

    /// <summary>
    /// A 0.1 s fade that starts from the current brightness: turning on from 50% starts the timer
    /// at 0.05, so only 0.05 s remains. The first emission material reaches 3x white and the second
    /// 1x, and Enable or Disable snaps the final values.
    /// </summary>
    IEnumerator lightcor()
    {
        float len = 0.1f;

        if (lightstate)
        {
            lefthd.light.enabled = true;
            righthd.light.enabled = true;
            float timer = 0;

            timer = lefthd.rIntens * len;

            while (timer < len)
            {
                timer += Time.deltaTime;
                float delta = timer / len;

                righthd.Lerp(delta);
                lefthd.Lerp(delta);

                emitmats[0].SetColor("_EmissionColor", Color.white * 3 * delta);
                emitmats[1].SetColor("_EmissionColor", Color.white * delta);

                yield return null;
            }

            emitmats[0].SetColor("_EmissionColor", Color.white * 3);
            emitmats[1].SetColor("_EmissionColor", Color.white);

            lefthd.Enable();
            righthd.Enable();
        }
        else
        {
            float timer = 0;
            timer = (1 - lefthd.rIntens) * len;
            while (timer < len)
            {
                timer += Time.deltaTime;
                float delta = 1 - timer / len;

                righthd.Lerp(delta);
                lefthd.Lerp(delta);

                emitmats[0].SetColor("_EmissionColor", Color.white * 3 * delta);
                emitmats[1].SetColor("_EmissionColor", Color.white * delta);

                yield return null;
            }

            emitmats[0].SetColor("_EmissionColor", Color.black);
            emitmats[1].SetColor("_EmissionColor", Color.black);

            lefthd.Disable();
            righthd.Disable();
        }

        lightcorut.EndCoroutine();
    }

    public bool LightState()
    {
        return lightstate;
    }

    public void Light()
    {
        Light(!lightstate);
    }

    void InitLight()
    {
        lightcorut.StartCoroutine(lightcor());
    }

    /// <summary>
    /// Switching on needs a battery with charge of at least 0.03; switching off is always allowed;
    /// either change restarts the fade.
    /// </summary>
    public void Light(bool state)
    {
        if (lightstate == state) return;
        if (state && (getBattery == null || getBattery.getCharge() < 0.03f)) return;

        lightstate = state;

        InitLight();
    }

    /// <summary>
    /// Litres over time divided by 60, e.g. (1, 8) gives about 0.00208; callers multiply by
    /// fixedDeltaTime.
    /// </summary>
    public static float CalculateConsumption(float litres, float time)
    {
        return litres / time / 60;
    }

    [HideInInspector] public Vector3 inertia;

    /// <summary>
    /// 1 with the cap open and 0 when closed; it scales the steam and engine sound volumes.
    /// </summary>
    int capCoeff = 1;
	private void FixedUpdate()
	{
        vcMagn = rigid.velocity.magnitude;

        // Projection magnitude, so it is never negative even when reversing.
        longitSpeed = Vector3.Project(rigid.velocity, transform.forward).magnitude;

        negativeOil = Mathf.Clamp01(RelativeOil / 0.4f);

        // Above speed 1 the cosine between heading and velocity is used. Below it the raw dot
        // product fades toward 0 at rest, e.g. 0.5 straight ahead gives 0.5.
        float dotv = 0;
        if (rigid.velocity.magnitude > 1)
            dotv = Vector3.Dot(transform.forward, rigid.velocity.normalized);
        else
        {
            dotv = Vector3.Dot(transform.forward, rigid.velocity);
        }
        directionDot = Mathf.Clamp(dotv, -1, 1);

        // Halved, negated change in local velocity since the last step; Update exposes it as
        // inertia.
        var delt = transform.InverseTransformDirection(rigid.velocity);
        zDiff = -(delt.z - zlast) * 0.5f;
        xDiff = -(delt.x - xlast) * 0.5f;
        yDiff = -(delt.y - ylast) * 0.5f;
        zlast = delt.z;
        xlast = delt.x;
        ylast = delt.y;

		// Applies the previous step's change, then defaults to cooling at 0.01 per second; the
		// heating branch below may overwrite it.
		temperature = Mathf.Clamp01(temperature + tempVal);

		tempVal = -Time.fixedDeltaTime * 0.01f;

        var emis = exhaustParticle.emission;
        // Exhaust puffs only near idle, with rpm below 0.18 and the engine running.
        emis.enabled = rpm < 0.18f && isWorking;

        emis = motorSmoke.emission;

        // 0 until temperature reaches 0.7, rising to 1 at 1.0; at 0.85 it is 0.5, giving 5 smoke
        // particles per second and steam volume 0.5 with the cap open.
        float v = Mathf.Clamp01(RelativeTemperature - 0.7f) / 0.3f;

        emis.rateOverTime = (int)(11 * v);
        steamSound.volume = v * (0.5f + 0.5f * capCoeff);
        steamSound.pitch = Random.Range(0.95f, 1.05f);

		if (getBattery!=null)
		{
            if (getBattery.getCharge() < 0.03f)
            {
                Light(false);
            }
        }

        // updt is true every 11th fixed step and gates the item scan.
        updt = false;
        updatecnt++;
        if (updatecnt > 10)
        {
            updatecnt = 0;

            updt = true;
        }

        // Items in the previous scan but missing from the latest one are detached and given the
        // car's velocity. After the swap, removableItems holds the latest scan and parentedItems
        // is an empty set to refill; if no scan runs, everything is detached on the next pass.
        if (updt)
        {
            if (removableItems.Count > 0)
            {
                var exept = removableItems.Except(parentedItems);
                foreach (var i in exept)
                {
                    i.itm.UnAttach(i.parent);
                    i.rb.velocity = rigid.velocity;
                }

            }

            var temp = removableItems;
            removableItems.Clear();
            removableItems = parentedItems;
            parentedItems = temp;
        }
        

        if (!isWorking) return;

        // Scans only when the engine flag times the seat flag equals 1.
        if (working * salon.IntSaddled == 1)
        {
			if (updt)
			{
                parentedItems.Clear();
                foreach (var box in tboxes)
                {
                    int rescount = Physics.OverlapSphereNonAlloc(box.center, box.radius, checkResults, 1 << CachedLayers.hand);

                    for (int i = 0; i < rescount; i++)
                    {
                        Collider coll = checkResults[i];

                        // Skips colliders parented under anything other than this box's parent.
                        if (coll.transform.parent != null && coll.transform.parent != box.parent)
                            continue;

                        // The sphere only preselects; an item attaches only if it really overlaps
                        // the box collider.
                        if (Physics.ComputePenetration(box.collid, box.collid.transform.position, box.collid.transform.rotation, coll, coll.transform.position, coll.transform.rotation, out var vect, out var dia))
                        {
                            var itm = new AttachItem(coll.attachedRigidbody, box.parent);
                            parentedItems.Add(itm);

                            itm.itm.Attach(box.parent);
                        }
                    }
                }
            }
        }

        if (getBattery != null)
            getBattery.Charge(Time.fixedDeltaTime * (rpm * CalculateConsumption(1, 3) + CalculateConsumption(1, 8)));

        if (RelativeTemperature > 0.97f)
            PushEngine(false);

        if (RelativeFuel < 0.001f)
        {
            PushEngine(false);
        }

        // Exhaust goes from grey 0.5 with no oil to white at 40% oil, and its alpha from 0.7 down
        // to 0.3.
        var col = new Color(0.5f, 0.5f, 0.5f) * negativeOil + new Color(0.5f, 0.5f, 0.5f);

        var col_small = exhaustParticle.colorOverLifetime;
        col_small.color = new Gradient() { colorKeys = new GradientColorKey[] { new GradientColorKey() { color = col, time = 0}, new GradientColorKey() { color = col, time = 1 } }, alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey() { alpha = 0.3f + (1 - negativeOil) * 0.4f, time = 0 }, new GradientAlphaKey() { alpha = 0, time = 1 } } };

        rigid.velocity = Vector3.ClampMagnitude(rigid.velocity, 115);

        // Fuel use is proportional to throttle plus a constant idle rate of 0.005 per second.
        fuel.Use(Time.fixedDeltaTime * absAxis * CalculateConsumption(30, 17) + Time.fixedDeltaTime * 0.005f);
        motorOil.Use(Time.fixedDeltaTime * rpm * CalculateConsumption(2, 15));

        // Heating applies only above 30% throttle. With coolant, the factor goes from 1.1 at rest
        // to 0.1 at maxHeatingSpeed; with empty coolant it only eases to 1. At full throttle, rpm
        // 1 and standing still it is 0.055 per second, against 0.01 of cooling.
        if (absAxis > 0.3f)
        {
            tosol.Use(Time.fixedDeltaTime * rpm * CalculateConsumption(1, 8));
            float tlr = RelativeTosol > 0.01f ? 0.1f : 1f;
            tempVal = Time.fixedDeltaTime * absAxis * rpm * Mathf.Lerp(1.1f, tlr, vcMagn / maxHeatingSpeed) * 0.05f;
        }
    }

    /// <summary>
    /// Divides by 2π and multiplies by degrees per radian.
    /// </summary>
    public float GetWheelVelocity()
    {
        return longitSpeed / (2 * Mathf.PI) * 57.29578f;
    }

    /// <summary>
    /// Average grip times average grounded share of the torqued wheels, e.g. grips 1 and 0.5 with
    /// both grounded give 0.75.
    /// </summary>
    private float GetRoadClutch()
    {
        float st = 0;
        float grs = 0;
        for (int i = 0; i < torqued.Length; i++)
        {
            grs += torqued[i].grounded;
            st += stiffness[torqued[i]];
        }
        st /= torqued.Length;
        grs /= torqued.Length;
        return st * grs;
    }

    public float vcMagn;
    private SingleCoroutine gearchange;
    public float directionDot;
    private ScrWheel[] nontorqued;

    /// <summary>
    /// Real axes ignore the engine state; the plain axes are also zero when the engine is off.
    /// </summary>
    public float verticalRealAxis => Input.GetAxis("Vertical") * salon.IntSaddled;
    public float horizontalRealAxis => Input.GetAxis("Horizontal") * salon.IntSaddled;

    public float verticalAxis => Input.GetAxis("Vertical") * working * salon.IntSaddled;
    public float horizontalAxis => Input.GetAxis("Horizontal") * working * salon.IntSaddled;
    public void OpenCap()
	{
        capCoeff = 1;
    }

    public void CloseCap()
	{
		capCoeff = 0;
	}

    private Vector3 startpos;

    public Transform steeringWheel;
    float zlast, xlast, ylast, zDiff, xDiff, yDiff;

    float absAxis;

    float cameratimer = 0;

    float wheelSteer = 0;

    /// <summary>
    /// The steering wheel eases toward the input and turns up to 120 degrees. With wheelBase 2.5,
    /// turnRadius 5 and rearTrack 1.5, the outer wheel gets about 23.5 and the inner about 30.5
    /// degrees, times the input; positive input makes the right wheel inner.
    /// </summary>
    private void Steering()
    {
        steerInput = Input.GetAxis("SteeringWheel") * salon.IntSaddled;
        wheelSteer = Mathf.Lerp(wheelSteer, steerInput, Time.deltaTime * 10);
        steeringWheel.localRotation = Quaternion.Euler(new Vector3(steeringWheel.localEulerAngles.x, steeringWheel.localEulerAngles.y, -wheelSteer * 120));

        if (steerInput > 0)
        {
            ackermannAngleLeft = 57.29578f * Mathf.Atan(wheelBase / (turnRadius + rearTrack / 2)) * steerInput;
            ackermannAngleRight = 57.29578f * Mathf.Atan(wheelBase / (turnRadius - rearTrack / 2)) * steerInput;
        }
        else if (steerInput < 0)
        {
            ackermannAngleLeft = 57.29578f * Mathf.Atan(wheelBase / (turnRadius - rearTrack / 2)) * steerInput;
            ackermannAngleRight = 57.29578f * Mathf.Atan(wheelBase / (turnRadius + rearTrack / 2)) * steerInput;
        }
        else
        {
            ackermannAngleLeft = 0;
            ackermannAngleRight = 0;
        }

        foreach (ScrWheel wheel in front)
        {
            if (wheel.wheelFrontLeft) wheel.steerAngle = ackermannAngleLeft;
            if (wheel.wheelFrontRight) wheel.steerAngle = ackermannAngleRight;
        }
    }

    void Update()
    {
        absAxis = Mathf.Abs(verticalAxis);
        Steering();

        salonSound.volume = vcMagn / maxSpeed;


        float st = 0;
        float grs = 0;

        float wheelsound_lvl = 1;

        // Averages grip and grounded share, and tracks the lowest grip, which is then lowered
        // further by the four wheels' drift sounds.
        for (int i = 0; i < torqued.Length; i++)
        {
            st += stiffness[torqued[i]];
            grs += torqued[i].grounded;
            if (stiffness[torqued[i]] < wheelsound_lvl)
                wheelsound_lvl = stiffness[torqued[i]];
        }

        wheelsound_lvl = Mathf.Min(wheelsound_lvl, front[0].GetDriftSound(), front[1].GetDriftSound(), rear[0].GetDriftSound(), rear[1].GetDriftSound());

        st /= torqued.Length;
        grs /= torqued.Length;


        inertia = new Vector3(xDiff, yDiff, zDiff);

        // Brakes reset each frame; the front wheels brake on Space, or above speed 0.5 when
        // throttle sign opposes motion. Mathf.Sign(0) is 1, so coasting backward with no throttle
        // also brakes.
        front[0].brake_ = 0;
        front[1].brake_ = 0;
        rear[0].brake_ = 0;
        rear[1].brake_ = 0;

        if (Input.GetKey(KeyCode.Space) || Mathf.Sign(directionDot) != Mathf.Sign(verticalAxis) && vcMagn > 0.5f)
        {
            foreach (ScrWheel wheel in front)
            {
                wheel.brake_ = 1;
            }
        }


        for (int i = 0; i < torqued.Length; i++)
        {
            // Full grip below rpm 0.25; otherwise, e.g. rpm 0.5 with drift 0.2 gives 1 - 0.6*0.75
            // = 0.55.
            stiffness[torqued[i]] = rpm < 0.25f ? 1 : Mathf.Clamp01(1 - (rpm - front[i].GetDrift()) / rpm * 0.75f);
        }

        // Skid volume rises once the lowest grip falls below 0.85, scaled by the grounded share.
        wheelSource.volume = Mathf.Lerp(wheelSource.volume, Mathf.Clamp01(1 - wheelsound_lvl - 0.15f) * 0.5f * grs, Time.deltaTime * 5);
        wheelSource.pitch = Mathf.Lerp(wheelSource.pitch, Random.Range(0.7f, 1.3f), Time.deltaTime * 5);

        if (isWorking)
		{
			// Back-view cameras render manually, at most every 0.1 s of unscaled time.
			cameratimer += Time.unscaledDeltaTime;
            if (cameratimer > 0.1f)
			{
                backviews.Modify(x => x.Render());
                cameratimer = 0;
			}

            whistleSource.volume = rpm * 0.09f;
            whistleSource.pitch = Mathf.Lerp(whistleSource.pitch, 2.5f + rpm * 16, Time.deltaTime * 5);

            gasSource.volume = absAxis * rpm * 0.24f;
            gasSource.pitch = Mathf.Lerp(1, 2, rpm);

            // Under throttle and outside a shift, rpm rises 10x throttle per second below 0.18.
            // Above that it blends toward speed over the gear target, weighted by grip and
            // grounding; gear 0 at speed 7 targets 0.5. Each assignment runs the setter, which
            // clamps and reselects the gear.
            if (absAxis > 0 && gearchVol > 0f)
            {
                if (rpm < 0.18f)
                {
                    rpm += Time.deltaTime * absAxis * 10f;
                }
                else
                {
                    rpm = Mathf.Lerp(rpm + Time.deltaTime * absAxis * 10f, vcMagn / gearRecommendSpeed[currentGear + 1], st * grs * Time.deltaTime * 80);
                }
            }
            else
            {
                // Released or mid-shift, rpm decays 1 per second; with gearchVol at 0 the blend
                // weight is zero, so it only decays.
                rpm = Mathf.Lerp(rpm - Time.deltaTime, vcMagn / gearRecommendSpeed[currentGear + 1], st * grs * Time.deltaTime * 80 * gearchVol);
            }

            // Low oil favours the rough engine sound, and good oil favours the pitched one.
            brokeEngSound.volume = (0.2f + capCoeff * 0.13f) * (1 - negativeOil);
            brokeEngSound.pitch = 1 + rpm * 5;

            pitchedSource.volume = (0.15f + capCoeff * 0.13f) * negativeOil;
            pitchedSource.pitch = Mathf.Lerp(pitchedSource.pitch, 1 + rpm * 5, Time.deltaTime * 12);
        }
    }

	/// <summary>
	/// A trailer's box joins the set scanned for items.
	/// </summary>
	public void OnTrailerAttach(TrailerBehaviour beh)
	{
        tboxes.Add(beh.checkBox);
	}

	public void OnTrailerDetach(TrailerBehaviour beh)
	{
		tboxes.Remove(beh.checkBox);
	}

	public TransportBox[] trBoxes;

    private HashSet<TransportBox> tboxes;

    /// <summary>
    /// The rigidbody is released through the callback given to Utils.LateStart. The centre of mass
    /// is lowered by 0.06 or placed at the marker. Child colliders on other rigidbodies are set to
    /// ignore the car's own colliders. gearchange is created here, and the four wheels are seeded
    /// in stiffness before the torqued wheels are marked.
    /// </summary>
    private void Start()
	{
        Utils.LateStart(2,()=>rigid.isKinematic = false);

        if (centerOfMass == null)
        {
            rigid.centerOfMass -= new Vector3(0, 0.06f, 0);
        }
        else
        {
            rigid.centerOfMass = rigid.transform.InverseTransformPoint(centerOfMass.transform.position);
        }

        trBoxes.Modify((x,y)=> trBoxes[y].Initiailize(transform));
        tboxes = new HashSet<TransportBox>(trBoxes);

        backviews.Modify(x => x.Render());

        rigid.maxDepenetrationVelocity = 3;

        Collider[] arr = gameObject.GetComponentsInChildren<Collider>();

        owncolliders = arr.Where(x => x.attachedRigidbody == rigid).ToArray();

        arr.Modify((x) =>
        {
            if (x.attachedRigidbody != rigid)
            {
                owncolliders.Modify(y => Physics.IgnoreCollision(y, x));
            }
        });

        gearchange = new SingleCoroutine(this);

        stiffness.Add(front[0], 1);
        stiffness.Add(front[1], 1);
        stiffness.Add(rear[0], 1);
        stiffness.Add(rear[1], 1);

        for (int i = 0; i < torqued.Length; i++)
        {
            torqued[i].Torqued = 1;
        }

        InitSounds();
    }

    /// <summary>
    /// Engine loops start silent and get volumes only while the engine runs.
    /// </summary>
    private void InitSounds()
    {
        brokeEngSound.volume = 0;
        gasSource.volume = 0;
        pitchedSource.volume = 0;
        wheelSource.volume = 0;
        salonSound.volume = 0;
        whistleSource.volume = 0;
    }
}
