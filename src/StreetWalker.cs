/*
 * Drives a pooled NPC that walks NavMesh routes as a pedestrian and, when a route ends at a club
 * that it decides to enter, becomes a club visitor who may buy from a vending machine, wait on a
 * seat, play games at a computer table, eat, and leave a review before walking away again. Every
 * per-tick behaviour is a handler in the multicast delegate behaviourActs, which FixedUpdate
 * invokes. Timers, rotations and moves each add their _act handler, remove it when finished and
 * then run a callback, so long sequences are chains of nested callbacks. RegisterState swaps the
 * top-level state: it runs the old state's end action and clears every handler first.
 * Floating-origin shifts pause the NavMeshAgent, drift the NPC at its saved velocity, and later
 * warp it back onto the mesh.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Implements IFloatingOrigin so that FloatingOrigin, which holds it in its agents list, can call
/// UpdateOrigin and ReturnPosition when the world is shifted.
/// </summary>
public class StreetWalker : MonoBehaviour, IFloatingOrigin
{
    public float rotationSpeed = 11f;
    /// <summary>
    /// A shared no-op used as the reset value, so every delegate field can be invoked without a
    /// null check.
    /// </summary>
    static public System.Action emptyDelegate = () => { };
    /// <summary>
    /// Handlers are added with -= followed by +=, so each one appears at most once in the list,
    /// however often its starter runs.
    /// </summary>
    private System.Action behaviourActs = emptyDelegate;
    /// <summary>
    /// Holds the end action of the current top-level state; RegisterState invokes it before
    /// switching to a new state.
    /// </summary>
    private System.Action onRegisterNewAction = emptyDelegate;

    /// <summary>
    /// True from UpdateOrigin until the delayed restore in ReturnPosition; Pedestrian does not
    /// return the object to the pool while it is set.
    /// </summary>
    private bool lockForDestroy = false;
    /// <summary>
    /// Records whether the agent was enabled at the moment of the shift; ReturnPosition does
    /// nothing if it was not.
    /// </summary>
    private bool allowUpdateOrigin = true;

    private NavMeshAgent agent;

    /// <summary>
    /// The last agent.nextPosition seen by Walking, used to get the horizontal movement direction
    /// for facing; UpdateOrigin shifts it by the offset so that the next difference does not jump.
    /// </summary>
    private Vector3 prevpos;

    private Animator animer;
    private static int walkParam = Animator.StringToHash("walk");
    private Player pl;
    private GlobalLoader ld;

    public DirtSpawner dirtspawner;
    private AudioSource src;

    /// <summary>
    /// State saved by UpdateOrigin and used by ReturnPosition: the shifted position, the behaviour
    /// list to restore (delta), the velocity to drift with and reapply, and the drift gathered
    /// while the agent is off.
    /// </summary>
    private Vector3 updatedpos;
    private System.Action delta;
    private Vector3 veloc;
    private Vector3 tempOffset;
    /// <summary>
    /// A reusable path object, so ReturnPosition can recompute the route without allocating.
    /// </summary>
    private NavMeshPath cachedPath;

    [SerializeField] private Transform itemBindTransform;
    [SerializeField] private Transform mouseBindBone;
    [SerializeField] private Transform headphoneTransformHead, headphoneTransformHand;

    /// <summary>
    /// Refilled on every FixedUpdate with the method names of the current behaviourActs handlers;
    /// being serialized, it shows in the inspector which handlers are active.
    /// </summary>
    [SerializeField]
    string[] ss;

    /// <summary>
    /// Handles to the club resources in use; ClubManEnd releases all of them when the club state
    /// ends, whichever were actually used.
    /// </summary>
    private MyClub.ClubUser currentClub;
    private ComputerTable.TableUser tableUser;
    private PcClub.PCUser pcUser;
    private Sitter.SitterUser sitterUser;
    private VendingMachineClub.MachineUser machineUser;
    private VendingMachineClub machine;
    /// <summary>
    /// The club floor cleanliness on arrival; the table rating averages it with the cleanliness at
    /// leaving time.
    /// </summary>
    private float startClearness;
    private System.Action goEndPos;
    /// <summary>
    /// Seconds spent stopped without arriving; ClubGoToPos_act gives up after 10.
    /// </summary>
    private float clubBeingTime;

    /// <summary>
    /// The bones the table draws the headphone and mouse at, or null; drawMouse and drawHeadphone
    /// keep the ClubDraw updaters running until LeaveTable clears them.
    /// </summary>
    private Transform headphoneBindPos;
    private Transform mouseBindPos;
    private bool drawMouse = false;
    private bool drawHeadphone = false;

    private void Awake()
    {
        itemDrawer = new SingleCoroutine(this);
        cachedPath = new NavMeshPath();
        src = GetComponent<AudioSource>();
        ld = Sing<GlobalLoader>.get;
        pl = Sing<Player>.get;
        animer = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        // Rotation is handled by Walking and the manual rotators, so the agent must not turn the
        // transform itself.
        agent.updateRotation = false;
        prevpos = transform.position;
        // Each instance gets its own dirt value, drawn uniformly from 0.75 to 0.9.
        dirtspawner.Initilize(Random.Range(0.75f, 0.9f));
        UpdateAnimer();
    }

    /// <summary>
    /// Order matters: the previous end action runs first, then the new end action is stored, then
    /// every handler is dropped, and only then does the start action subscribe new handlers.
    /// Clearing after the start would wipe the new state's handlers.
    /// </summary>
    public void RegisterState(System.Action registerAction, System.Action registerActionEnd)
    {
        onRegisterNewAction();
        onRegisterNewAction = registerActionEnd;
        behaviourActs = emptyDelegate;
        registerAction();
    }

    /// <summary>
    /// Draws dirt for the given index, then raycasts 0.5 down from 0.1 above the feet; on a hit it
    /// plays the clip for the hit Surface type, or the Stone clip if there is no Surface. With no
    /// hit no sound plays, but the dirt is still drawn.
    /// </summary>
    private void FeetDown(int ind)
    {
        dirtspawner.Draw(ind);
        RaycastHit hit;
        if (Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, out hit, 0.5f, Player.normalCastLayer))
        {
            Surface surf = hit.transform.GetComponent<Surface>();
            if (surf != null)
                src.PlayOneShot(ld.GetNpcClip(surf.surface), 0.045f);
            else
                src.PlayOneShot(ld.GetNpcClip(SurfaceType.Stone), 0.045f);
        }
    }

    /// <summary>
    /// Remove followed by Add keeps this walker in the agents list once, even if it is enabled
    /// several times.
    /// </summary>
    private void OnEnable()
    {
        FloatingOrigin origin = Sing<FloatingOrigin>.get;
        origin.agents.Remove(this);
        origin.agents.Add(this);
    }

    /// <summary>
    /// Skips the removal when the FloatingOrigin lookup returns null.
    /// </summary>
    private void OnDisable()
    {
        FloatingOrigin origin = Sing<FloatingOrigin>.get;
        if (origin != null)
            origin.agents.Remove(this);
    }

    public void UpdateOrigin(Vector3 offset)
    {
        // timedPos is shifted even when the agent is disabled, so the stuck check in Walking keeps
        // comparing positions in the same frame.
        timedPos += offset;
        allowUpdateOrigin = agent.enabled;

        if (!allowUpdateOrigin)
            return;
 
        // The agent is turned off for the shift, and all behaviours are replaced by WalkOverride
        // alone; the original list is kept in delta for ReturnPosition.
        lockForDestroy = true;

        updatedpos = transform.position - offset;
        // The path end is stored as the new destination, shifted like the position, so the route
        // can be rebuilt after the warp.
        destination = agent.pathEndPosition - offset;
        veloc = agent.velocity;
        tempOffset = Vector3.zero;
        agent.enabled = false;
        prevpos -= offset;
        delta = behaviourActs;
        behaviourActs = WalkOverride;
    }

    /// <summary>
    /// Moves the transform by the saved velocity on each fixed step while the agent is off, and
    /// adds the same step to tempOffset. With a velocity of (1,0,0) and a 0.02 s step, both move by
    /// 0.02 along x per tick.
    /// </summary>
    private void WalkOverride()
    {
        Vector3 dlt = veloc * Time.fixedDeltaTime;
        transform.position += dlt;
        tempOffset += dlt;
    }

    /// <summary>
    /// Restores after a shift. The work is deferred through Utils.LateStart with an argument of 20.
    /// Behaviours and the agent come back, then the agent is warped to the shifted position plus
    /// the drift. If that warp fails, it is warped to the shifted position without the drift.
    /// </summary>
    public void ReturnPosition()
    {
        if (!allowUpdateOrigin) return;

        Utils.LateStart(20, () =>
        {
            behaviourActs = delta;
            lockForDestroy = false;
            agent.enabled = true;
            Vector3 newpos = updatedpos + tempOffset;
            if (agent.Warp(newpos) == false)
            {
                agent.Warp(updatedpos);
            }
            // Only a walking NPC gets its route rebuilt. A path computed here is assigned
            // directly; otherwise SetDestination leaves Walking to retry agent.SetDestination on
            // each tick. The saved velocity is then reapplied so motion carries on.
            if (isWalking)
            {
                if (agent.CalculatePath(destination, cachedPath))
                {
                    SetCalculatedDestination(destination, cachedPath);
                }
                else {
                    SetDestination(destination);
                }
                agent.velocity = veloc;
                UpdateAnimer();
            }
        });
    }

    private void FixedUpdate()
    {
        ss = behaviourActs.GetInvocationList().Select(x => x.Method.Name).ToArray();
        // The horizontal distance to the destination is computed before the handlers run, so every
        // handler in this tick sees the same remaindistance. For example, position (3,0,4) and
        // destination (0,5,0) give (3,0,4) after y is zeroed, a distance of 5.
        var project = transform.position - destination;
        project.y = 0;
        remaindistance = project.magnitude;
        behaviourActs();
    }

    /// <summary>
    /// Expects a destination to have been set already. It adds a watcher that runs onEnd once
    /// walking stops within 1 m of the destination, and resets the give-up timer.
    /// </summary>
    private void ClubGoToPos(System.Action onEnd)
    {
        clubBeingTime = 0f;
        behaviourActs -= ClubGoToPos_act;
        behaviourActs += ClubGoToPos_act;
        goEndPos = onEnd;
    }

    /// <summary>
    /// Acts only on ticks when the agent has stopped. Each stopped tick adds time. Once that time
    /// passes 10 s, the NPC abandons the club goal and takes a random route from the last point of
    /// its path. Otherwise it finishes when it is within 1 m. For example, an NPC stuck 3 m short
    /// waits about 10 s and then leaves.
    /// </summary>
    private void ClubGoToPos_act()
    {
        if (!isWalking)
        {
            clubBeingTime += Time.fixedDeltaTime;
            if (clubBeingTime > 10f)
            {
                DoPedestrian(Sing<PedestrManager>.get.RandomPathFromPoint(locpath[locpath.Length - 1], 20f));
                clubBeingTime = 0f;
            }
            else
            if (remaindistance < 1f)
            {
                // The watcher is removed before the callback, so a callback that registers new
                // handlers or calls ClubGoToPos again is not undone.
                ClubGoToPos_end();
                goEndPos();
            }
            else
            {
            }
        }
    }

    private void ClubGoToPos_end()
    {
        behaviourActs -= ClubGoToPos_act;
    }

    /// <summary>
    /// Called repeatedly through ld.Updater. While drawMouse is set, it has the table draw the
    /// mouse at mouseBindPos, which may be null, and returns false. It returns true once drawMouse
    /// is cleared.
    /// </summary>
    private bool ClubDrawMouse()
    {
        if (!drawMouse) return true;
        tableUser.DrawMouse(mouseBindPos);
        return false;
    }

    private bool ClubDrawHeadphone()
    {
        if (!drawHeadphone) return true;
        tableUser.DrawHeadphone(headphoneBindPos);
        return false;
    }

    /// <summary>
    /// These four helpers only choose which bone the headphone or mouse is drawn at; null means it
    /// is not drawn in hand.
    /// </summary>
    private void AttachHeadphone()
    {
        headphoneBindPos = headphoneTransformHead;
    }

    private void TakeHeadphoneAtHands()
    {
        headphoneBindPos = headphoneTransformHand;
    }

    private void BindMouseToHand()
    {
        mouseBindPos = mouseBindBone;
    }

    private void UnBindMouseToHand()
    {
        mouseBindPos = null;
    }

    /// <summary>
    /// Up to four game slots for one table session, filled by GetRandomGames.
    /// </summary>
    private PlayInfo[] plyArr = new PlayInfo[4];
    /// <summary>
    /// Each tuple holds an app id, a genre index (0 to 2, indexing genreAnimName and the genre
    /// sound array) and a relative weight used by GetRandomGames.
    /// </summary>
    static public (int, int, float)[] appPlayDataArr = {
		(1100, 2, 0.4f),
		(1101, 2, 0.7f),
		(1102, 2, 0.7f),
		(1103, 2, 0.4f),
		(1104, 2, 0.4f),
		(1105, 2, 1.2f),
		(1106, 1, 0.3f),
		(1107, 1, 0.3f),
		(1108, 2, 0.5f),
		(1109, 1, 0.3f),
		(1110, 2, 0.9f),
		(1111, 2, 0.8f),
		(1112, 0, 1.5f)
	};

    /// <summary>
    /// Weighted picks without repeats. All slots are first reset to a default PlayInfo, whose
    /// appName of 0 makes it Null, so slots beyond count stay unusable. Each pick builds running
    /// totals of the remaining weights and draws a value in [0, total]. The first index whose total
    /// is at least that value wins, and it is removed. For example, weights 0.4, 0.7, 0.7 give 0.4,
    /// 1.1, 1.8, so a draw of 0.9 takes the second entry.
    /// </summary>
    private void GetRandomGames(PlayInfo[] pi, int count)
    {
        var playlist = new List<(int appname, int genre, float rate)>(appPlayDataArr);

        for (int i = 0; i < pi.Length; i++)
        {
            pi[i] = new PlayInfo();
        }
        // Clamped so that a count above the slot count cannot write past the array.
        count = Mathf.Min(count, pi.Length);
        for (int k = 0; k < count; k++)
        {
            var arr = Utils.GetCumulative(playlist.Select(x => x.rate));
            var rand = Random.Range(0f, arr.Last());
            for (int i = 0; i < arr.Length; i++)
            {
                if (rand <= arr[i])
                {
                    var elem = playlist[i];
                    pi[k] = new PlayInfo { appName = elem.appname, genre = elem.genre };
                    playlist.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// table_currentGame indexes plyArr; TablePlayer sets table_prevGame to -1 so the first game's
    /// screen and animation are set up on the first tick.
    /// </summary>
    private int table_currentGame = 0;
    private int table_prevGame = 0;

    /// <summary>
    /// Releases the PC and the table, unlocking the table items only while the table handle is
    /// still valid, and clears both draw flags so the mouse and headphone updaters stop.
    /// </summary>
    private void LeaveTable()
    {
        pcUser.Release();
        if (tableUser.valid)
        {
            tableUser.UnlockAllItems();
        }
        tableUser.Release();
        drawMouse = false;
        drawHeadphone = false;
    }

    /// <summary>
    /// eat_timer counts fixed seconds since the last bite; eat_animWaitTime is the eat or drink
    /// animation length; lockForEat is true while that animation plays; eatedProds counts items
    /// consumed; eatAct is the eating routine for the current seat.
    /// </summary>
    private float eat_timer = 0f, eat_animWaitTime = 0f;
    private bool lockForEat;
    private int eatedProds;
    private System.Action eatAct;

    private void PrepareEat()
    {
        eat_timer = 0f; lockForEat = false;
        eatAct = emptyDelegate;
    }

    /// <summary>
    /// Starts a play session. The first ambient sound comes after 40 to 69 s, since the int Range
    /// excludes its max. A visitor who bought from the vending machine (canBuy) eats the items they
    /// put on the table. Otherwise they eat free table food, up to wantedProductsCount items.
    /// </summary>
    private void TablePlayer()
    {
        table_currentGame = 0;
        table_prevGame = -1;
        playedGamesCount = 0;
        sound_time = Random.Range(40, 70);
        sound_timer = 0f;
        PrepareEat();
        if (canBuy)
            eatAct = EatNotFreeTable;
        else eatAct = EatFreeTable;
        behaviourActs -= TablePlayer_act;
        behaviourActs += TablePlayer_act;
        tableUser.StartCountMoney();
    }

    private void EndDrink()
    {
        // A one-in-six chance: Range(0, 6) yields 0 to 5.
        if (Random.Range(0, 6) == 1)
        {
            PlaySound(ClubPlayerSounds.drinkSound);
        }
    }

    /// <summary>
    /// Every 40 s it consumes the first item put on the table. It destroys the object, plays the
    /// drink or eat animation and draws the item in hand for the animation time plus 0.1 s. When
    /// eat_timer passes that time, it returns to the game animation. eat_timer is reset when eating
    /// starts, so the next bite is 40 s after the previous one began. When no items remain, it
    /// replaces itself with the no-op.
    /// </summary>
    private void EatNotFreeTable()
    {
        eat_timer += Time.fixedDeltaTime;
        if (lockForEat)
        {
            if (eat_timer > eat_animWaitTime)
            {
                animer.SetTrigger(currGenreAnim);
                lockForEat = false;
            }
        }
        else
        if (eat_timer > 40f)
        {
            if (!(tableUser.puttedItems.Count > 0))
            {
                eatAct = emptyDelegate;
                return;
            }
            lockForEat = true;
            var t = tableUser.puttedItems[0];
            tableUser.puttedItems.RemoveAt(0);
            Destroy(t.Item1.gameObject);
            if (t.Item2.foodType == Eatable.FoodType.Liquid)
            {
                eat_animWaitTime = 2.8f;
                animer.SetTrigger("drinkseat");
            }
            else
            {
                eat_animWaitTime = 2.3f;
                animer.SetTrigger("eatseat");
            }
            eatedProds++;
            eat_timer = 0f;
            UnBindMouseToHand();
            itemDrawer.StartCoroutine(DrawItem(eat_animWaitTime + 0.1f, t.Item1, itemBindTransform));
        }
    }

    /// <summary>
    /// Like EatNotFreeTable, but it stops after wantedProductsCount items and takes its food from
    /// the table's supply. The tuple's first element is the food type, and the rest are the mesh,
    /// material and local matrix that DrawItem renders. A None result only resets the timer, so it
    /// tries again 40 s later.
    /// </summary>
    private void EatFreeTable()
    {
        eat_timer += Time.fixedDeltaTime;
        if (lockForEat)
        {
            if (eat_timer > eat_animWaitTime)
            {
                animer.SetTrigger(currGenreAnim);
                lockForEat = false;
            }
        }
        else
        if (eat_timer > 40f)
        {
            if (!(eatedProds < wantedProductsCount))
            {
                eatAct = emptyDelegate;
                return;
            }
            var gt = tableUser.GetTableFood();
            var ex = gt;
            if (gt.Item1 != Eatable.FoodType.None)
            {
                lockForEat = true;
                if (ex.Item1 == Eatable.FoodType.Liquid)
                {
                    eat_animWaitTime = 2.8f;
                    animer.SetTrigger("drinkseat");
                }
                else
                {
                    eat_animWaitTime = 2.3f;
                    animer.SetTrigger("eatseat");
                }
                eatedProds++;
                UnBindMouseToHand();
                itemDrawer.StartCoroutine(DrawItem(eat_animWaitTime + 0.1f, ex.Item2, ex.Item3, ex.Item4, itemBindTransform));
            }
            eat_timer = 0f;
        }
    }

    /// <summary>
    /// Moves the transform by vec over time seconds, in per-frame pieces of vec * dt / time. The
    /// total can slightly exceed vec, because the last frame can push timer past time. It then ends
    /// the itemDrawer slot.
    /// </summary>
    IEnumerator PushingBack(float time, Transform t, Vector3 vec)
    {
        float timer = 0f;
        while(timer < time)
        {
            yield return null;
            timer += Time.deltaTime;
            t.position += vec * (Time.deltaTime / time);
        }
        itemDrawer.EndCoroutine();
    }


    private void PlaySound(AudioClip sound)
    {
        src.PlayOneShot(sound, 0.3f);
    }

    private void PlaySound(AudioClip sound, float volume)
    {
        src.PlayOneShot(sound, volume);
    }

    /// <summary>
    /// sound_time is the interval, in seconds, before the next ambient sound; sound_timer counts
    /// towards it.
    /// </summary>
    private int sound_time = 50; private float sound_timer = 0f;

    /// <summary>
    /// Vending items carried by the NPC, kept hidden; they are put on the table in
    /// ClubTablePrepareSeat or eaten one by one by EatNotFreeSitter.
    /// </summary>
    private List<Item> takedItems = new List<Item>();

    /// <summary>
    /// A shared scratch array indexed by game genre (0 to 2), refilled before each sound pick.
    /// </summary>
    static private AudioClip[] cachedArr3 = new AudioClip[3];

    /// <summary>
    /// Runs each tick of a table session. While an eating animation plays, only eatAct runs. After
    /// the last slot, it runs the leaving sequence once. Otherwise it skips unusable slots, shows
    /// the current game and adds play time. Each game needs playedHour to reach 0.95, which is 0.95
    /// × 87.5 ≈ 83 s of fixed time.
    /// </summary>
    private void TablePlayer_act()
    {
        if (lockForEat)
        {
            eatAct();
            return;
        }
        if (!(table_currentGame < plyArr.Length))
        {
            // Money earned at the table is dropped after a delay: a ray cast from 0.6 above
            // moneyPos down 2 units finds the surface, and the stack is placed 0.003 above the hit
            // with a yaw of -30 to 29 degrees. If nothing is hit, no money appears.
            int money = tableUser.earnedMoney;
            if (money > 0)
            {
                Utils.LateStart(3, () =>
                {
                    RaycastHit hit;
                    if (Physics.Raycast(tableUser.moneyPos + Vector3.up * 0.6f, Vector3.down, out hit, 2f, CachedLayers.pushCastLayer1))
                    {
                        MoneyStack.CreateMoney(hit.point + Vector3.up * 0.003f, Quaternion.Euler(0f, Random.Range(-30, 30), 0f), money);
                    }
                });
            }
            tableUser.EndCountMoney();
            // Removing the handler first makes the leaving sequence below run only once.
            TablePlayer_end();
            tableUser.PushSeat(0.3f, false);
            animer.SetTrigger("tablepush");
            // The NPC slides back by the table's push vector over the same 0.3 s as the seat push.
            itemDrawer.StartCoroutine(PushingBack(0.3f, transform, -tableUser.pushVector));

            UnBindMouseToHand();
            headphoneBindPos = null;
            Waiter(0.31f, () =>
            {
                animer.SetTrigger("standup");
                Waiter(1f, () =>
                {
                    tableUser.PushSeat(0.3f, true);
                    // PC wear is applied only if at least one game was completed.
                    if (playedGamesCount > 0) pcUser.DoJunkVirusWearTear(playedGamesCount, Random.Range(0f, 2f), Random.Range(0f, 0.07f));
                    float tableCoeff = tableUser.componentRating;
                    float virusCoeff = 1f - pcUser.virusCoeff;
                    // floorClr is the average of the floor cleanliness at arrival and now.
                    float floorClr = (this.startClearness + currentClub.floorClearness) * 0.5f;
                    float interiorRating = currentClub.interiorRating;
                    float games = (float)playedGamesCount / (float)needGamesCount;
                    bool hasHeadphone = tableUser.hasHeadphone;

                    // Sums the clamped fps (0 to 120) of the usable slots among the first
                    // needGamesCount, then divides by the number of completed games.
                    float avgfps = 0f;
                    for (int k = 0; k < needGamesCount; k++)
                        if (plyArr[k].usable) avgfps += Mathf.Clamp(plyArr[k].appData.fps, 0, 120);
                    avgfps /= playedGamesCount;
                    float fpscoeff = 0f;
                    // avgFpsRating is scanned in ascending threshold order. The first row whose
                    // threshold is at least the table's component rating gives the expected fps,
                    // and fpscoeff is the average fps over it. For example, a rating of 0.45
                    // selects (37, 0.51), so 30 fps gives 0.81. A rating above 1.1 matches no row,
                    // so fpscoeff stays 0.
                    for (int k = 0; k < avgFpsRating.Length; k++)
                    {
                        if (tableCoeff <= avgFpsRating[k].Item2)
                        {
                            fpscoeff = avgfps / avgFpsRating[k].Item1;
                            break;
                        }
                    }

                    // Values close to perfect are snapped to 1.
                    if (virusCoeff > 0.85f)
                        virusCoeff = 1f;
                    if (floorClr > 0.92f)
                        floorClr = 1f;

                    // Before bonuses the maximum is 0.8×3 + 1.6 + 1 = 5. For example, floor 1,
                    // virus 1, interior 0.5, all games played and fpscoeff 0.81 give 0.8 + 0.8 +
                    // 0.4 + 1.6 + 0.81 = 4.41. A cheap table adds 0.6, making 5.01.
                    float rating = floorClr * 0.8f + virusCoeff * 0.8f + interiorRating * 0.8f + games * 1.6f + Mathf.Clamp01(fpscoeff);
                    // The food bonus counts only free table food, meaning the visitor bought
                    // nothing and ate at least one item.
                    bool eated = !canBuy && (eatedProds > 0);
                    bool cheaperTable = tableUser.relativePrice < 0.6f;
                    if (eated)
                        rating += 0.6f;
                    if (cheaperTable)
                        rating += 0.6f;
                    List<int> reviewIs = new List<int>();
                    // Picks review word ids from fixed ranges; int Range excludes its max. A
                    // rating of 4.5 or more gives one id. Otherwise there is a one-in-three branch
                    // that adds one id for ratings below 3 or from 3 to 4, and nothing from 4 to
                    // 4.5. In the remaining case, a roll of 0 to 6 tries one specific condition.
                    // If that condition fails, or the roll is 5 or 6, several ids may be added
                    // from fps, games, floor and virus.
                    if (rating >= 4.5f)
                    {
                        reviewIs.Add(Random.Range(4043, 4054));
                    }
                    else
                    if (Random.Range(0, 3) == 1)
                    {
                        if (rating < 3f)
                        {
                            reviewIs.Add(Random.Range(4054, 4058));
                        }
                        else
                        if (rating <= 4f)
                        {
                            reviewIs.Add(Random.Range(4037, 4043));
                        }
                    }
                    else
                    {
                        int i = Random.Range(0, 7);
                        if (i == 0 & eated && rating >= 3f)
                        {
                            reviewIs.Add(Random.Range(4027, 4030));
                        }
                        else
                        if (i == 1 && floorClr <= 0.5f && rating >= 3.5f)
                        {
                            reviewIs.Add(Random.Range(4019, 4023));
                        }
                        else
                        if (i == 2 && virusCoeff <= 0.5f)
                        {
                            reviewIs.Add(Random.Range(4023, 4027));
                        }
                        else
                        if (i == 3 && interiorRating <= 0.85f)
                        {
                            reviewIs.Add(Random.Range(4030, 4034));
                        }
                        else
                        if (i == 4 & !hasHeadphone)
                        {
                            reviewIs.Add(Random.Range(4034, 4037));
                        }
                        else
                        {
                            if (fpscoeff <= 0.3f)
                            {
                                reviewIs.Add(Random.Range(4000, 4009));
                            }
                            else
                            if (fpscoeff <= 0.55f)
                            {
                                reviewIs.Add(Random.Range(4009, 4012));
                            }
                            if (games <= 0.67f && Random.Range(0, 2) == 1)
                            {
                                reviewIs.Add(Random.Range(4012, 4016));
                            }
                            if (floorClr <= 0.5f)
                            {
                                reviewIs.Add(Random.Range(4016, 4019));
                            }
                            if (virusCoeff <= 0.5f && Random.Range(0, 2) == 1)
                            {
                                reviewIs.Add(Random.Range(4058, 4060));
                            }
                        }
                    }
                    // Ensures the review always has at least one word id.
                    if (reviewIs.Count == 0)
                    {
                        reviewIs.Add(4103);
                    }
                    // Normalizes to 0..1: 4.41 becomes 0.882, and anything from 5 up becomes 1.
                    rating = Mathf.Clamp01(rating / 5f);
                    // A visitor who completed no game leaves no review.
                    if (playedGamesCount > 0)
                        currentClub.LeaveReview(
                            new MyClub.Review()
                            {
                                date = Sing<DayCycle>.get.sData,
                                rating = rating,
                                ratingCoeff = 1f,
                                senderName = Random.Range(640, 664),
                                words = reviewIs.ToArray()
                            });
                    LeaveTable();
                    DoPedestrian(Sing<PedestrManager>.get.RandomPathFromPoint(locpath[locpath.Length - 1], 20f));
                });
            });
            return;
        }
        // Skips one unusable slot per tick; a slot is unusable when it is empty, its app was not
        // found, or the app cannot be used.
        if (!plyArr[table_currentGame].usable)
        {
            table_currentGame++;
            return;
        }
        // Eating runs alongside play; it sets lockForEat when a bite starts, which pauses play at
        // the top of this method.
        eatAct();
        // The screen and animation change only when the slot index changes.
        if (table_prevGame != table_currentGame)
        {
            pcUser.SetMonitorScreen(plyArr[table_currentGame].appData.app);
            currGenreAnim = genreAnimName[plyArr[table_currentGame].genre];
            animer.SetTrigger(currGenreAnim);

            table_prevGame = table_currentGame;
        }
        sound_timer += Time.fixedDeltaTime;
        plyArr[table_currentGame].playedHour += Time.fixedDeltaTime / 87.5f;
        // After the interval, there is a 50% chance of the current genre's sound; the next
        // interval is 40 to 110 s.
        if (sound_timer > sound_time)
        {
            cachedArr3[0] = ClubPlayerSounds.browserSound;
            cachedArr3[1] = ClubPlayerSounds.dramaSound;
            cachedArr3[2] = ClubPlayerSounds.actionSound;
            if (Random.Range(0, 2) == 1)
            PlaySound(cachedArr3[plyArr[table_currentGame].genre]);
            sound_timer = 0f;
            sound_time = Random.Range(40, 111);
        }
        // A finished game counts toward playedGamesCount, adds an hour to the PC app, and moves on
        // to the next slot on the next tick.
        if (plyArr[table_currentGame].totallyPlayed)
        {
            playedGamesCount++;
            pcUser.AddHoursToGame(plyArr[table_currentGame].appData.app, 1);
            table_currentGame++;
        }
    }

    /// <summary>
    /// Rows of (expected fps, maximum table component rating), in ascending rating order; the
    /// rating code uses the first row whose rating is not below the table's.
    /// </summary>
    static private (int, float)[] avgFpsRating =
        {
            (15, 0.17f),
            (24, 0.32f),
            (37, 0.51f),
            (50, 0.7f),
            (68, 0.9f),
            (82, 1.1f)
        };

    private void TablePlayer_end()
    {
        behaviourActs -= TablePlayer_act;
    }

    /// <summary>
    /// seatLookRot is the facing before sitting; pushTriggerName is the seat-push animation for the
    /// side the NPC approached from (pushback or pushbackinv).
    /// </summary>
    private Quaternion seatLookRot;
    private string pushTriggerName;

    /// <summary>
    /// Runs each tick, turning up to 10 degrees toward seatLookRot. Once a tick no longer changes
    /// the rotation, it sets up play. It picks 1 to 4 games, since Range(1, 5) excludes 5, puts the
    /// carried food on the table and starts the mouse and headphone drawing. Then it chains: 0.14
    /// s, push the seat out, 1 s, walk to the seat at 2 units/s, pushforward, 0.33 s, push the seat
    /// in, 0.5 s, an optional 0.4 s headphone animation, and BeginTablePlay.
    /// </summary>
    private void ClubTablePrepareSeat()
    {
        Quaternion lastRot = transform.rotation;
        transform.rotation = Quaternion.RotateTowards(transform.rotation, seatLookRot, 10f);
        // Unity's Quaternion equality is approximate, so this is true once the rotation has
        // settled on the target.
        if (lastRot == transform.rotation)
        {
            needGamesCount = Random.Range(1, plyArr.Length + 1);
            GetRandomGames(plyArr, needGamesCount);
            #region мышка и все такое
            animer.SetTrigger(pushTriggerName);

            tableUser.LockAllItems();
            tableUser.PutFoodsOnTable(takedItems.ToArray());
            takedItems.Clear();

            mouseBindPos = null;
            drawMouse = true;
            ld.Updater(ClubDrawMouse);

            headphoneBindPos = null;
            drawHeadphone = true;
            if (tableUser.hasHeadphone)
            {
                ld.Updater(ClubDrawHeadphone);
            }
            #endregion
            // Removed here so that the setup above runs only once.
            behaviourActs -= ClubTablePrepareSeat;

            Waiter(0.14f, () =>
            {

                tableUser.PushSeat(0.3f, false);
                Waiter(1f, () =>
                {

                    var pair = tableUser.seatPosition;

                    GoToPosManual(pair.Item1, 2f, pair.Item2, () =>
                    {
                        animer.SetTrigger("pushforward");
                        Waiter(0.33f, () =>
                        {

                            tableUser.PushSeat(0.3f, true);
                            Waiter(0.5f, () =>
                            {
                                if (tableUser.hasHeadphone) {
                                    animer.SetTrigger("headphone");

                                    Waiter(0.4f, () =>
                                    {

                                        BeginTablePlay();
                                    });
                                }
                                else
                                {
                                    BeginTablePlay();
                                }
                            });
                        });
                    });
                });
            });
        }
    }

    /// <summary>
    /// Banishes the visitor if the table check fails. Otherwise it requests a PC with the chosen
    /// non-zero app ids, with Banish as the callback. Each slot gets the installed app with a
    /// matching name; List.Find returns a default value when none matches, which leaves that slot
    /// unusable.
    /// </summary>
    private void BeginTablePlay()
    {
        if (!tableUser.check)
        {
            Banish();
            return;
        }
        pcUser = tableUser.GetPCUser(plyArr.Where(x => x.appName > 0).Select(x => x.appName).ToArray(), Banish);
        for (int n = 0; n < plyArr.Length; n++)
        {
            if (!plyArr[n].Null)
            {
                plyArr[n].appData = pcUser.installedApps.Find(yn => yn.app.name == plyArr[n].appName);
            }
        }
        TablePlayer();
    }

    /// <summary>
    /// A single timer slot: calling Waiter while another wait is pending replaces that wait's
    /// callback.
    /// </summary>
    private float waiter_timer, waiter_needTime;
    private System.Action waiter_endAction;
    private void Waiter(float time, System.Action onEnd)
    {
        waiter_endAction = onEnd;
        waiter_needTime = time;
        waiter_timer = 0f;
        behaviourActs -= Waiter_act;
        behaviourActs += Waiter_act;
    }

    private void Waiter_act()
    {
        waiter_timer += Time.fixedDeltaTime;
        // Fires on the first tick when the accumulated fixed time exceeds the wait; the handler is
        // removed before the callback so the callback can start another Waiter.
        if (waiter_timer > waiter_needTime)
        {
            Waiter_end();
            waiter_endAction();
        }
    }

    private void Waiter_end()
    {
        behaviourActs -= Waiter_act;
    }

    /// <summary>
    /// State for GoToPosManual: the final facing, the speed in units per second, a pooled marker
    /// transform holding the target, the phase flag, and the callback.
    /// </summary>
    Quaternion manualTargetRot;
    float manualSpeed;
    DynamicTransform manualDestPos;
    bool manual_rotating = false;
    System.Action manual_endaction;

    /// <summary>
    /// The direction is flattened onto the horizontal plane, so the final rotation is yaw only.
    /// </summary>
    private void GoToPosManual(Vector3 pos, float speed, Vector3 targetVec, System.Action onGetToEndPos)
    {
        GoToPosManual(pos, speed, Quaternion.LookRotation(Vector3.ProjectOnPlane(targetVec, Vector3.up)), onGetToEndPos);
    }

    /// <summary>
    /// Moves the NPC directly, without the agent. Any previous target marker is returned to the
    /// pool first. The target is kept at the NPC's current height so the move stays level, and the
    /// NPC snaps to face the target before walking.
    /// </summary>
    private void GoToPosManual(Vector3 pos, float speed, Quaternion targetRot, System.Action onGetToEndPos)
    {
        if (manualDestPos != null)
        {
            ld.ReturnDynamicTransform(manualDestPos); manualDestPos = null;
        }
        pos.y = transform.position.y;
        manualDestPos = ld.GetDynamicTransform(pos);
        manualTargetRot = targetRot;
        manualSpeed = speed;
        animer.SetBool(walkParam, true);
        manual_rotating = false;
        manual_endaction = onGetToEndPos;
        transform.rotation = Quaternion.LookRotation(pos - transform.position);
        behaviourActs += GoToPosManual_act;
    }

    /// <summary>
    /// Two phases. First, MoveTowards steps at manualSpeed per fixed step; it lands exactly on the
    /// target, so the equality test ends this phase. Then the NPC turns 10 degrees per tick until a
    /// step turns it 1 degree or less, stops the walk animation, runs the callback, and only then
    /// removes the handler and returns the marker.
    /// </summary>
    private void GoToPosManual_act()
    {
        if (!manual_rotating)
        {
            transform.position = Vector3.MoveTowards(transform.position, manualDestPos.position, manualSpeed * Time.fixedDeltaTime);
            if (transform.position == manualDestPos.position)
            {
                manual_rotating = true;
            }
        }
        else
        {
            Quaternion lastRot = transform.rotation;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, manualTargetRot, 10f);
            if (Quaternion.Angle(transform.rotation, lastRot) <= 1f)
            {
                animer.SetBool(walkParam, false);
                manual_endaction();
                GoToPosManual_end();
            }
            else
            {

            }
        }
    }

    private void GoToPosManual_end()
    {
        behaviourActs -= GoToPosManual_act;
        if (manualDestPos != null)
        {
            ld.ReturnDynamicTransform(manualDestPos); manualDestPos = null;
        }
    }

    private Quaternion rotator_targetRot;
    private float rotator_speed;
    private System.Action rotator_endAct;

    /// <summary>
    /// Turns toward the flattened direction by up to speed degrees per tick and finishes on the
    /// first tick whose step is 1 degree or less. For example, 35 degrees at speed 10 takes steps
    /// of 10, 10, 10 and 5, then a step of 0, so it ends one tick after reaching the target.
    /// </summary>
    private void Rotator(Vector3 targetVec, System.Action onEnd, float speed = 10f)
    {
        rotator_targetRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(targetVec, Vector3.up));
        rotator_speed = speed;
        rotator_endAct = onEnd;
        behaviourActs -= Rotator_act;
        behaviourActs += Rotator_act;
    }

    private void Rotator(Quaternion targetRot, System.Action onEnd, float speed = 10f)
    {
        rotator_targetRot = targetRot;
        rotator_speed = speed;
        rotator_endAct = onEnd;
        behaviourActs -= Rotator_act;
        behaviourActs += Rotator_act;
    }

    private void Rotator_act()
    {
        Quaternion lastRot = transform.rotation;
        transform.rotation = Quaternion.RotateTowards(transform.rotation, rotator_targetRot, rotator_speed);
        if (Quaternion.Angle(transform.rotation, lastRot) <= 1f)
        {
            Rotator_end();
            rotator_endAct();
        }
    }

    private void Rotator_end()
    {
        behaviourActs -= Rotator_act;
    }

    /// <summary>
    /// vending_ptr is the wantedProducts index being tried; take_ptr is the index of the last item
    /// started, read by TakeVendingItem.
    /// </summary>
    private System.Action vending_endAct;
    private int vending_ptr, take_ptr;
    private float vending_timer = 0f, vending_waitTime = 0f;

    /// <summary>
    /// vending_timer starts above vending_waitTime and vending_ptr starts at -1, so the first tick
    /// immediately moves to index 0.
    /// </summary>
    private void VendingBuy(System.Action onEnd)
    {
        behaviourActs -= VendingBuy_act;
        behaviourActs += VendingBuy_act;
        vending_ptr = -1;
        vending_endAct = onEnd;
        vending_timer = 1.2f;
        vending_waitTime = 1f;
    }

    private SingleCoroutine itemDrawer;

    /// <summary>
    /// If the machine hands over the product at take_ptr, the item is hidden and carried, canBuy is
    /// set, and the item is drawn in hand for 1.2 s.
    /// </summary>
    private void TakeVendingItem()
    {
        bool wasTaked;
        if (machineUser.TakeItem(wantedProducts[take_ptr], out Item item, out wasTaked))
        {
            canBuy = true;
            item.gameObject.SetActive(false);
            takedItems.Add(item);
            itemDrawer.StartCoroutine(DrawItem(1.2f, item, itemBindTransform));
        }
    }

    /// <summary>
    /// Draws the mesh each frame, on layer 0, at the pivot's world matrix times the local matrix,
    /// so the item follows the hand bone without being parented; when the time is up it ends the
    /// itemDrawer slot.
    /// </summary>
    IEnumerator DrawItem(float time, Mesh msh, Material mat, Matrix4x4 locMat, Transform pivot)
    {
        float timer = 0f;

        while (timer < time)
        {
            yield return null;
            timer += Time.deltaTime;
            Matrix4x4 matrix = pivot.localToWorldMatrix;
            matrix *= locMat;
            Graphics.DrawMesh(msh, matrix, mat, 0);
        }

        itemDrawer.EndCoroutine();
    }

    /// <summary>
    /// Same as the overload above, but the mesh and first shared material come from the item, and
    /// the local matrix carries only its local scale.
    /// </summary>
    IEnumerator DrawItem(float time, Item itm, Transform pivot)
    {
        float timer = 0f;

        Mesh msh = itm.GetComponent<MeshFilter>().sharedMesh;
        Material mat = itm.GetComponent<MeshRenderer>().sharedMaterials[0];
        Matrix4x4 locMat = Matrix4x4.Scale(itm.transform.localScale);
        while (timer < time)
        {
            yield return null;
            timer += Time.deltaTime;
            Matrix4x4 matrix = pivot.localToWorldMatrix;
            matrix *= locMat;
            Graphics.DrawMesh(msh, matrix, mat, 0);
        }

        itemDrawer.EndCoroutine();
    }

    /// <summary>
    /// Waits vending_waitTime, then moves to the next product. A -1 slot, or a product the machine
    /// cannot give, is passed over; the timer is still above the wait, so the next tick moves on
    /// again. A free item takes 2 s with the takeItem animation. A paid item takes 4.5 s, and the
    /// drop sound plays after 2 s. Once every slot has been tried, the purchase ends.
    /// </summary>
    private void VendingBuy_act()
    {
        vending_timer += Time.fixedDeltaTime;
        if (vending_timer < vending_waitTime)
            return;
        vending_ptr++;
        if (!(vending_ptr < wantedProducts.Length))
        {
            VendingBuy_end();
            return;
        }
        int wanted = wantedProducts[vending_ptr];
        if (wanted == -1)
            return;
        if (machineUser.CanTakeItem(wanted, out bool free))
        {
            if (free)
            {
                if (UnityEngine.Random.Range(0, 2) == 1)
                {
                    PlaySound(ClubPlayerSounds.takeFreeSound);
                }
                animer.SetTrigger("takeItem");
                vending_waitTime = 2f;
            }
            else
            {
                Utils.WaitAct(2f, machineUser.DropSound);
                animer.SetTrigger("takeVending");
                vending_waitTime = 4.5f;
            }
            take_ptr = vending_ptr;
            vending_timer = 0f;
            return;
        }
    }

    /// <summary>
    /// The callback runs before the machine is released.
    /// </summary>
    private void VendingBuy_end()
    {
        behaviourActs -= VendingBuy_act;
        vending_endAct();
        machineUser.Release(OnDestroyMachine);
    }

    /// <summary>
    /// Up to three product ids to buy; -1 means the slot buys nothing.
    /// </summary>
    private int[] wantedProducts = new int[3];// себе возьмёт, если не -1
    private int wantedProductsCount;
    /// <summary>
    /// Adds three (-1, 0.26) "nothing" entries at the front, so each of the three picks can come up
    /// empty. Each real product's weight is scaled by the square of (default price / machine
    /// price), clamped to 0..1 and zeroed below 0.7. For example, 70/100 gives 0.49, while 70/120 ≈
    /// 0.58 gives 0, and any price at or below the default keeps the full weight. Picks are
    /// weighted and never repeat, and cnt counts the real ids picked.
    /// </summary>
    private void GetRandomProducts(int[] arr, System.Func<int, int> GetPrice, out int cnt)
    {
        cnt = 0;
        var plist = new List<(int id, float rate)>(VendingMachine.buyItemArray);
        for (int i = 0; i < 3; i++)
        {
            plist.Insert(0, (-1, 0.26f));
        }
        (int id, float rate) eq = plist[0];
        // Starts at 3 to skip the "nothing" entries, whose weight is not price-scaled.
        for (int i = 3; i < plist.Count; i++)
        {
            eq = plist[i];
            float priceCoeff = Mathf.Clamp01((float)ProductInfo.GetItemDataDefault(eq.id).price / GetPrice(eq.id));
            if (priceCoeff < 0.7f)
                priceCoeff = 0f;
            priceCoeff *= priceCoeff;
            eq.rate *= priceCoeff;
            plist[i] = eq;
        }
        for (int k = 0; k < arr.Length; k++)
        {
            var c = Utils.GetCumulative(plist.Select(x => x.rate));
            var rand = Random.Range(0f, c[c.Length - 1]);
            for (int i = 0; i < c.Length; i++)
            {
                if (rand <= c[i])
                {
                    int realid = plist[i].id;
                    if (realid != -1) cnt++;
                    arr[k] = realid;
                    plist.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A 0.02 radius sample tests whether the normal stand point lies on the NavMesh; if it does
    /// not, the inverse side is used with its own push trigger. On arrival, a failed table check
    /// releases the table and sends the NPC away; otherwise the agent is turned off and
    /// ClubTablePrepareSeat starts.
    /// </summary>
    private void BusyTable(ComputerTable.TableUser user)
    {
        tableUser = user;
        tableUser.SetRestPositions();

        NavMeshHit hit;
        var stnd = tableUser.standPosition;

        agent.enabled = true;
        if (NavMesh.SamplePosition(tableUser.standPosition.Item1, out hit, 0.02f, int.MaxValue))
        {
            pushTriggerName = "pushback";

            seatLookRot = Quaternion.LookRotation(stnd.Item2);
            SetDestination(stnd.Item1);
        }
        else
        {
            pushTriggerName = "pushbackinv";

            stnd = tableUser.standPositionInversed;
            seatLookRot = Quaternion.LookRotation(stnd.Item2);
            SetDestination(stnd.Item1);
        }
        UpdateAnimer();
        ClubGoToPos(() =>
        {
            if (!tableUser.check)
            {
                tableUser.Release();
                DoPedestrian(Sing<PedestrManager>.get.RandomPathFromPoint(locpath[locpath.Length - 1], 20f));
                return;
            }
            tableUser.SetRestPositions();
            // The agent must be off so the following manual moves can set transform.position
            // directly.
            agent.enabled = false;
            {
                behaviourActs -= ClubTablePrepareSeat;
                behaviourActs += ClubTablePrepareSeat;
            }
        });
    }

    private float sittingTimer = 0f;
    private float sitter_checkTimer = 0f;
    /// <summary>
    /// The seconds the visitor waits on a seat before giving up; BusySitWaiter recomputes it from
    /// the seat rating.
    /// </summary>
    private int maxSitWaitTime = 210;

    /// <summary>
    /// A cleanup that Banish runs once and then resets; Sitting sets it to release the table user
    /// it creates.
    /// </summary>
    private System.Action onBanish = emptyDelegate;

    /// <summary>
    /// Reading Time.deltaTime inside FixedUpdate returns the fixed step, so all three timers
    /// advance alike. While a bite animation plays, only eatAct runs.
    /// </summary>
    private void Sitting()
    {
        if (lockForEat)
        {
            eatAct();
            return;
        }
        sittingTimer += Time.deltaTime;
        sitter_checkTimer += Time.deltaTime;
        sound_timer += Time.fixedDeltaTime;

        // If the NPC is not visible to the player's camera, there is a one-in-six chance of the
        // unseen sound; otherwise the normal sitting sound plays. The next interval is 70 to 149
        // s.
        if (sound_timer > sound_time)
        {
            if (Random.Range(0, 6) == 1 && !Utils.IsVisible(transform.position, pl.cam))
            {
                PlaySound(ClubPlayerSounds.sitNoSeeSound);
            } else
            PlaySound(ClubPlayerSounds.sitSound);
            sound_timer = 0f;
            sound_time = Random.Range(70, 150);
        }
        // Once a second it asks for a free table. If one is found, the NPC stands up, waits 1 s,
        // frees the seat and heads for the table.
        if (sitter_checkTimer > 1f)
        {
            if (currentClub.HasFreeTable(out var t))
            {
                behaviourActs -= Sitting;
                animer.SetTrigger("standup");
                var usr = new ComputerTable.TableUser(t, Banish);
                onBanish = () => usr.Release();
                Waiter(1f, () =>
                {
                    sitterUser.Release();
                    animer.SetTrigger("idle");
                    BusyTable(usr);
                });
                return;
            }
            sitter_checkTimer = 0f;
        }
        // After maxSitWaitTime the NPC stands and leaves, with a one-in-three chance of a low
        // review (rating 0 to 0.2, weight 0.5). Eating continues only while still waiting.
        if (sittingTimer > maxSitWaitTime)
        {
            behaviourActs -= Sitting;
            animer.SetTrigger("standup");
            Waiter(1f, () =>
            {
                if (Random.Range(0, 3) == 1)
                {
                    MyClub.Review rev;
                    rev.rating = Random.Range(0f, 0.2f);
                    rev.words = new int[] { Utils.random(4070, 4071) };
                    rev.ratingCoeff = 0.5f;
                    rev.date = Sing<DayCycle>.get.sData;
                    rev.senderName = Random.Range(640, 664);
                    currentClub.LeaveReview(rev);
                }
                sitterUser.Release();
                DoPedestrian(Sing<PedestrManager>.get.RandomPathFromPoint(locpath[locpath.Length - 1], 20f));
            });
        }
        else
            eatAct();
    }

    private void LeaveSitter()
    {
        sitterUser.Release();
    }

    static private string[] randomSeatAnims = { "seat1", "seat2" };

    string currSitAnim;
    /// <summary>
    /// Walks to the seat, turns to face its direction, sits, and 1 s later starts a random seat
    /// animation, the carried-food eating routine and the Sitting handler. The wait is Lerp(130,
    /// 340, rating); Mathf.Lerp clamps the rating to 0..1, so 0.5 gives 235 s.
    /// </summary>
    private void BusySitWaiter(Sitter.SitterUser user)
    {
        sitterUser = user;

        var stnd = sitterUser.seatPosDir;

        agent.enabled = true;
        SetDestination(stnd.Item1);
        sittingTimer = 0f;
        sitter_checkTimer = 0f;
        ClubGoToPos(() =>
        {
            agent.enabled = false;
            Rotator(stnd.Item2, () =>
            {
                animer.SetTrigger("sitdown");
                Waiter(1f, () =>
                {
                    currSitAnim = Utils.random(randomSeatAnims);
                    animer.SetTrigger(currSitAnim);
                    PrepareEat();
                    eatAct = EatNotFreeSitter;
                    maxSitWaitTime = (int)Mathf.Lerp(130f, 340f, sitterUser.sitterRating);
                    behaviourActs -= Sitting;
                    behaviourActs += Sitting;
                    sound_time = Random.Range(30, 80); sound_timer = 0f;
                });
            });
        });
    }

    /// <summary>
    /// Like EatNotFreeTable, but it eats from the carried items and returns to the chosen seat
    /// animation after each bite.
    /// </summary>
    private void EatNotFreeSitter()
    {
        eat_timer += Time.fixedDeltaTime;
        if (lockForEat)
        {
            if (eat_timer > eat_animWaitTime)
            {
                animer.SetTrigger(currSitAnim);
                lockForEat = false;
            }
        }
        else
        if (eat_timer > 40f)
        {
            if (!(takedItems.Count > 0))
            {
                eatAct = emptyDelegate;
                return;
            }
            lockForEat = true;
            var f = takedItems[0];
            Eatable t = f.GetComponent<Eatable>();
            takedItems.RemoveAt(0);
            Destroy(t.gameObject);
            if (t.foodType == Eatable.FoodType.Liquid)
            {
                eat_animWaitTime = 2.8f;
                animer.SetTrigger("drinkseat");
            }
            else
            {
                eat_animWaitTime = 2.3f;
                animer.SetTrigger("eatseat");
            }
            eatedProds++;
            eat_timer = 0f;
            UnBindMouseToHand();
            itemDrawer.StartCoroutine(DrawItem(eat_animWaitTime + 0.1f, f, itemBindTransform));
        }
    }

    /// <summary>
    /// isWalking is true from SetDestination until Walking sees the path has ended; onDestination
    /// then receives whether the NPC stopped within 0.2 m of the destination.
    /// </summary>
    private bool isWalking = false;
    private System.Action<bool> onDestination = (a) => { };

    /// <summary>
    /// Walks to the machine, turns to it, destroys any previously carried items, picks products,
    /// waits 1 s and buys; after buying it tries for a table, then a seat, then leaves.
    /// </summary>
    private void BusyVending(VendingMachineClub.MachineUser vend)
    {
        machineUser = vend;
        var stnd = machineUser.standPosDir;

        agent.enabled = true;
        SetDestination(stnd.Item1);
        ClubGoToPos(() =>
        {

            agent.enabled = false;
            Rotator(stnd.Item2, () =>
            {
                Utils.Modify(takedItems, zx =>
                {
                    if (zx != null) Destroy(zx.gameObject);
                });
                takedItems.Clear();
                GetRandomProducts(wantedProducts, machineUser.GetPrice, out wantedProductsCount);
                Waiter(1f, () =>
                {
                    VendingBuy(() =>
                    {
                        TryToBusyTable();
                    });
                });
            }, 10f);
        });
    }

    /// <summary>
    /// Releases the machine user; for a machine it queued on, it also unsubscribes from the destroy
    /// event and leaves the queue.
    /// </summary>
    private void LeaveVendingMachine()
    {
        machineUser.Release(OnDestroyMachine);
        if (machine != null)
        {
            machine.onDestroy -= OnDestroyMachine;
            machine.LeaveOrder(OnMachineOrderUpdate);
        }
    }

    /// <summary>
    /// The destroy handler is removed before being added so it is subscribed once. A free machine
    /// is used at once. Otherwise the NPC registers in the queue and walks to its queue spot.
    /// OnMachineOrderUpdate later moves it along or starts the purchase.
    /// </summary>
    private void BusyOrderedVending(VendingMachineClub vend)
    {
        machine = vend;
        (bool succ, VendingMachineClub.MachineUser user) muser = machine.GetMachineUser();
        vend.onDestroy -= OnDestroyMachine;
        vend.onDestroy += OnDestroyMachine;
        if (muser.succ)
        {
            BusyVending(muser.user);
        }
        else
        {
            machine.RegisterOrder(OnMachineOrderUpdate, out var tpair);
            agent.enabled = true;
            SetDestination(tpair.Item1);
            ClubGoToPos(goEndPos = () =>
            {
                agent.enabled = false;
                Rotator(tpair.Item2, emptyDelegate, 10f);
            });
        }
    }

    private void OnDestroyMachine()
    {
        LeaveVendingMachine();
        DoPedestrian(Sing<PedestrManager>.get.RandomPathFromPoint(locpath[locpath.Length - 1], 20f));
    }

    private void OnMachineOrderUpdate(bool yourTurn, (Vector3 pos, Vector3 rot) posdir, VendingMachineClub.MachineUser user)
    {
        if (yourTurn)
        {
            BusyVending(user);
        }
        else
        {
            agent.enabled = true;
            SetDestination(posdir.pos);
        }
    }

    /// <summary>
    /// Tries a free table first, then a free seat, and leaves as a pedestrian if neither is
    /// available.
    /// </summary>
    private void TryToBusyTable()
    {
        animer.SetTrigger("idle");
        var tbl = currentClub.GetFreeTable(Banish);
        if (tbl.Item1)
        {
            BusyTable(tbl.Item2);
        }
        else
        {
            var waiter = currentClub.GetFreeSitter();
            if (waiter.Item1)
            {
                BusySitWaiter(waiter.Item2);
            }
            else
            {
                DoPedestrian(Sing<PedestrManager>.get.RandomPathFromPoint(locpath[locpath.Length - 1], 20f));
            }
        }
    }

    /// <summary>
    /// Runs and clears the pending cleanup, then has a 50% chance of a sound and a one-in-five
    /// chance (a roll of 3 out of 0 to 4) of a low review. It leaves through DoPedestrian, whose
    /// RegisterState call runs ClubManEnd.
    /// </summary>
    private void Banish()
    {
        onBanish(); onBanish = emptyDelegate;
        if (Random.Range(0, 2) == 1) {
            PlaySound(ClubPlayerSounds.banishSound);
        }

        if (Random.Range(0, 5) == 3)
        {
            MyClub.Review rev;
            rev.rating = Random.Range(0f, 0.2f);
            rev.ratingCoeff = 0.5f;
            rev.words = new int[] { Utils.random(4067, 4068, 4069) };
            rev.date = Sing<DayCycle>.get.sData;
            rev.senderName = Random.Range(640, 664);
            currentClub.LeaveReview(rev);
        }
        DoPedestrian(Sing<PedestrManager>.get.RandomPathFromPoint(locpath[locpath.Length - 1], 20f));
    }

    /// <summary>
    /// canBuy becomes true once an item was taken from a vending machine. It selects the table
    /// eating routine and removes the free-food bonus.
    /// </summary>
    private bool canBuy;
    private string currGenreAnim;
    private int needGamesCount;
    private int playedGamesCount;

    /// <summary>
    /// Starts the club state. It destroys any carried items, resets the eaten count and wants 1 to
    /// 3 products. A closed club sends the NPC on. Otherwise it records the floor cleanliness and
    /// creates empty seat and table handles, so ClubManEnd can release them even if unused. It then
    /// walks to the door. On arrival, if a vending machine is free, there is a two-in-three chance
    /// of using it. Otherwise the NPC looks for a table.
    /// </summary>
    private void ForRegisterClubMan(MyClub club)
    {
        Utils.Modify(takedItems, zx =>
        {
            if (zx != null) Destroy(zx.gameObject);
        });
        takedItems.Clear();
        eatedProds = 0;
        wantedProductsCount = Random.Range(1, 4);
        currentClub = club.GetClubUser(Banish);
        if (!currentClub.opened)
        {
            DoPedestrian(Sing<PedestrManager>.get.RandomPathFromPoint(locpath[locpath.Length - 1], 20f));
        }
        else
        {
            startClearness = currentClub.floorClearness;
            sitterUser = new Sitter.SitterUser();
            tableUser = new ComputerTable.TableUser();
            agent.enabled = true;
            SetDestination(currentClub.doorPosition);
            canBuy = false;
            ClubGoToPos(() =>
            {
                clubBeingTime = 0f;
                var vending = currentClub.GetFreeVendingMachine();
                if (vending.succ && !(Random.Range(0, 3) == 1)) {
                    BusyOrderedVending(vending.machine);
                }
                else {
                    TryToBusyTable();
                }
            });
        }
    }

    /// <summary>
    /// The club state's end action: it stops the manual move and the timer and releases every club
    /// resource.
    /// </summary>
    private void ClubManEnd()
    {
        GoToPosManual_end();
        Waiter_end();
        LeaveTable();
        LeaveSitter();
        LeaveVendingMachine();
        currentClub.Release();
        Utils.Modify(takedItems, zx =>
        {
            if (zx != null) Destroy(zx.gameObject);
        });
        takedItems.Clear();
    }

    /// <summary>
    /// The next point counts as reached within 0.5 horizontally. Past the last point, a club event
    /// point whose arg GameObject has a MyClub, and whose visit chance passes, switches to the club
    /// state. Otherwise path following stops, and Pedestrian loads a new route once walking ends.
    /// </summary>
    private void PathWalking()
    {
        var vdir = Utils.ProjectBy(locpath[current_point].transform.position - transform.position, new Vector3(1f, 0f, 1f));
        if (vdir.magnitude < 0.5f)
        {
            current_point++;
            if (current_point >= locpath.Length)
            {
                MyClub club = null;
                if (locpath[locpath.Length - 1].eventType == LinkedPoint.EventType.Club && (club = (locpath[locpath.Length - 1].arg as GameObject).GetComponent<MyClub>()) != null && MyClub.ClubUser.GoClubChance(club))
                {
                    RegisterState(() => ForRegisterClubMan(club), ClubManEnd);
                }
                else behaviourActs -= PathWalking;
            }
            else
            {
                SetDestination(locpath[current_point].transform.position);
                UpdateAnimer();
            }
        }
    }

    private LinkedPoint[] locpath;
    private int current_point;

    /// <summary>
    /// Replaces the route, starts at its first point and walks there.
    /// </summary>
    private void LoadPath(LinkedPoint[] path)
    {
        locpath = path;
        current_point = 0;
        behaviourActs -= PathWalking;
        behaviourActs += PathWalking;
        SetDestination(path[0].transform.position);
        UpdateAnimer();
    }

    /// <summary>
    /// dest_setted is true once the agent has accepted the destination; alreadywalked becomes true
    /// after the agent has had a path, so the walk cannot count as finished before its path exists.
    /// </summary>
    private Vector3 destination;
    private float walktime = 0f;
    private float remaindistance = 0f;
    private bool dest_setted;
    private bool alreadywalked;

    /// <summary>
    /// The destination is not given to the agent here; Walking calls agent.SetDestination on each
    /// tick until it succeeds. The stuck check is reset to the current horizontal position.
    /// </summary>
    public void SetDestination(Vector3 pos)
    {
        destination = pos;
        isWalking = true;
        dest_setted = false;
        alreadywalked = false;
        timedPos = Utils.ProjectBy(transform.position, 1f, 0f, 1f);
        posTimer = 0f;
        behaviourActs -= Walking;
        behaviourActs += Walking;
    }

    /// <summary>
    /// Uses an already computed path, so Walking skips its own SetDestination call.
    /// </summary>
    private void SetCalculatedDestination(Vector3 pos, NavMeshPath path)
    {
        destination = pos;
        agent.path = path;
        isWalking = true;
        dest_setted = true;
        alreadywalked = false;
        behaviourActs -= Walking;
        behaviourActs += Walking;
    }


    /// <summary>
    /// Goes through RegisterState, so any club state ends cleanly before walking starts.
    /// </summary>
    public void DoPedestrian(LinkedPoint[] path)
    {
        RegisterState(() => ForRegisterPedestrian(path), PedestrianEnd);
    }


    private void ForRegisterPedestrian(LinkedPoint[] path)
    {
        LoadPath(path);
        walktime = 0f;
        agent.enabled = true;
        animer.SetTrigger("idle");
        agent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        behaviourActs -= Pedestrian;
        behaviourActs += Pedestrian;
    }

    private void PedestrianEnd()
    {
        behaviourActs -= Pedestrian;
        behaviourActs -= PathWalking;
    }

    private float maxwalktime = 50f;
    /// <summary>
    /// When a route ends, it loads a random route from the route's last point, with 20 as the range
    /// argument. After 50 s of walking, the NPC is returned to the pool once it is more than 22
    /// horizontally from the camera, not visible, and not in an origin shift. Handlers are cleared
    /// first so nothing runs on the pooled object.
    /// </summary>
    private void Pedestrian()
    {
        walktime += Time.fixedDeltaTime;
        if (!isWalking)
        {
            LoadPath(Sing<PedestrManager>.get.RandomPathFromPoint(locpath[locpath.Length - 1], 20f));
        }
        else
        if (walktime > maxwalktime)
        {
            if (Utils.ProjectBy(transform.position - pl.cam.transform.position, 1f, 0f, 1f).magnitude > 22f && !Utils.IsVisible(transform.position, pl.cam) && !lockForDestroy)
            {
                behaviourActs = emptyDelegate;
                ObjectPool.Return(gameObject);
            }
            else
            {
            }
        }
    }

    /// <summary>
    /// The walk animation is on only while the agent has a path and moves faster than 0.7.
    /// </summary>
    private void UpdateAnimer()
    {
        animer.SetBool(walkParam, agent.hasPath && agent.velocity.magnitude > 0.7f);
    }

    /// <summary>
    /// timedPos and posTimer drive Walking's once-a-second stuck check.
    /// </summary>
    private Vector3 timedPos;
    private float posTimer;

    /// <summary>
    /// Indexed by game genre 0 to 2, matching the genre values in appPlayDataArr.
    /// </summary>
    static public string[] genreAnimName = { "watch2", "watch1", "playgame1" };

    /// <summary>
    /// Runs only while the agent is on the NavMesh. The walk ends when no path is pending, no path
    /// remains, and a path existed before. Every second, if the NPC has moved less than 1.5
    /// horizontally, avoidance is turned off so it can push through; otherwise high-quality
    /// avoidance is restored. Facing eases toward the horizontal step from prevpos, at 11 × 0.02 =
    /// 0.22 of the way per 0.02 s step.
    /// </summary>
    private void Walking()
    {
        if (!agent.isOnNavMesh) return;
        if (!dest_setted)
            dest_setted = agent.SetDestination(destination);
        if (!agent.pathPending && !agent.hasPath && (alreadywalked))
        {
            UpdateAnimer();
            isWalking = false;
            dest_setted = false;
            alreadywalked = false;
            behaviourActs -= Walking;
            onDestination(remaindistance < 0.2f);
        }
        else if (agent.hasPath)
        {
            posTimer += Time.fixedDeltaTime;

            if (posTimer > 1f)
            {
                Vector3 nowpos = Utils.ProjectBy(transform.position, 1f, 0f, 1f);
                if ((nowpos - timedPos).magnitude < 1.5f)
                {
                    agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
                }
                else
                if (agent.obstacleAvoidanceType != ObstacleAvoidanceType.HighQualityObstacleAvoidance)
                {
                    agent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
                }
                timedPos = nowpos;
                posTimer = 0f;
            }

            Vector3 vec = new Vector3(agent.nextPosition.x, 0f, agent.nextPosition.z) - new Vector3(prevpos.x, 0f, prevpos.z);
            prevpos = agent.nextPosition;
            UpdateAnimer();
            // Tiny steps are ignored so LookRotation never gets a near-zero vector.
            if (vec.magnitude > 0.005f)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(vec), Time.deltaTime * rotationSpeed);
            }
            alreadywalked = true;
        }
    }

    /// <summary>
    /// One game slot. A slot counts as played once playedHour reaches 0.95. It is empty when
    /// appName is 0. It has data when appData is not the default, and it is usable only when
    /// filled, found and allowed by the PC.
    /// </summary>
    private struct PlayInfo
    {
        public int appName;
        public int genre;
        public float playedHour;
        public PcClub.PCUser.PCApp appData;

        public bool totallyPlayed => playedHour >= 0.95f;
        public bool has => !appData.Equals(default(PcClub.PCUser.PCApp));
        public bool Null => appName == 0;
        public bool usable => !Null && has && appData.canUse;
    }

}
