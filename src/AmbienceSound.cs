/*
 * Chooses the ambience to play from the registered AmbienceVolume boxes that contain the player,
 * checking ten boxes per physics step. When a full sweep picks a different object than the one
 * playing, it starts a fade. Two looping sources are used: second holds the base loop, and first
 * carries either an overlap layer or the outgoing loop during a crossfade. Fades are delegates
 * added to proceed and run once per fixed step. processgo blocks new transitions until the running
 * fade removes itself. The same loop also plays random one-shot clips near the player and cycles
 * gameMusic tracks with fade-ins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AmbienceSound : MonoBehaviour, GameSettings.ISettingsChanged
{
    public List<AmbienceVolume> volumes = new List<AmbienceVolume>();
    /// <summary>
    /// Start index of the next slice of volumes to check.
    /// </summary>
    private int current = 0;
    AudioSource first;
    AudioSource second;
    AudioSource gameSound;
    public AudioSource randomPlayer;
    Player pl;
    const int iterations = 10;
    /// <summary>
    /// currentVolume collects the winner of the sweep in progress and is reset to defobj after each
    /// decision. prevVolume is the object actually playing.
    /// </summary>
    AmbienceObject currentVolume;
    AmbienceObject prevVolume;
    AmbienceObject defobj;

    [SerializeField]
    AmbienceObject dayobj;
    [SerializeField]
    AmbienceObject nightobj;

    GlobalLoader loader;
    float randomTimer;

    private void PlayRandomSound(AudioClip clip)
    {
        if (clip.clip == null) return;
        Vector3 pos = new Vector3();
        pos.y = pl.transform.position.y;
        // Random.Range with int arguments excludes the upper bound, so each offset is 2, 3, 4 or 5
        // units, always toward positive x and z.
        pos.x = pl.transform.position.x + UnityEngine.Random.Range(2, 6);
        pos.z = pl.transform.position.z + UnityEngine.Random.Range(2, 6);
        randomPlayer.transform.position = pos;
        randomPlayer.PlayOneShot(clip.clip, clip.volume);
    }


    AudioClip targetRandomSound;

    private void Awake()
    {
        loader = Sing<GlobalLoader>.get;
        Sing<DayCycle>.get.DayNightChange += (x) =>
        {
            // If an overlap layer was playing, the old base object stands in as the playing
            // object. The next sweep then compares against that old base and changes to the new
            // one with a normal crossfade.
            if (prevVolume.overlap) prevVolume = defobj;
            defobj = x ? dayobj : nightobj;
        };

        defobj = dayobj;
        currentVolume = defobj;
        prevVolume = defobj;
        targetRandomSound = Utils.random(defobj.randomClips);

        pl = Sing<Player>.get;
        randomPlayer = transform.GetChild(0).GetComponent<AudioSource>();
        randomPlayer.clip = null;
        first = gameObject.AddComponent<AudioSource>();
        second = gameObject.AddComponent<AudioSource>();
        gameSound = gameObject.AddComponent<AudioSource>();
        
        second.volume = defobj.clip.volume;
        second.clip = defobj.clip.clip;
        second.loop = true;
        first.loop = true;
        second.Play();

        // Game music first starts after 100 seconds of fixed time.
        soundDelay = 100;
    }

    void OverlapFadeIn()
    {
        if (fadetimer>fadetime)
        {
            first.volume = prevVolume.clip.volume;
            proceed -= OverlapFadeIn;
            processgo = false;
            return;
        }
        float progress = (fadetimer / fadetime);
        // prevVolume already holds the incoming object here, because FixedUpdate assigns it right
        // after starting the fade. With fadetime 2, after 1 second first is at half that object's
        // volume.
        first.volume = prevVolume.clip.volume * progress;
        fadetimer += Time.fixedDeltaTime;
    }

    void OverlapFadeOut()
    {
        if (fadetimer>fadetime)
        {
            first.volume = 0;
            proceed -= OverlapFadeOut;
            processgo = false;
            return;
        }
        float progress = (fadetimer / fadetime);
        // Fades out from the volume first had when the fade began (stvolume) to silence.
        first.volume = (stvolume) * (1 - progress);
        fadetimer += Time.fixedDeltaTime;
    }

    void Fade()
    {
        if (fadetimer > fadetime)
        {
            second.volume = prevVolume.clip.volume;
            first.volume = 0;
            proceed -= Fade;
            processgo = false;
            return;
        }
        float progress = (fadetimer / fadetime);
        // Crossfade: first carries the outgoing loop down from stvolume while second brings the
        // incoming loop (now prevVolume) up to its own volume.
        first.volume = (stvolume) * (1 - progress);
        second.volume = prevVolume.clip.volume * progress;
        fadetimer += Time.fixedDeltaTime;
    }


    float stvolume = 0;

    float fadetimer = 0;
    float fadetime = 1;

    Action proceed = () => { };
    bool processgo = false;

    [Serializable]
    public class AmbienceObject
    {
        public AudioClip[] randomClips;
        public AudioClip clip;
        public bool overlap;
        public bool highPriority = false;
    }

    [Serializable]
    public struct AudioClip : ISerializationCallbackReceiver
    {
        public UnityEngine.AudioClip clip;
        public float volume;
        public float randomTime;
        public float fadeTime;

        public void OnAfterDeserialize()
        {
            // A fade time of 0.01 or less becomes 1 second, so an unset value never gives a
            // near-zero fade length.
            if (fadeTime <= 0.01f) fadeTime = 1;
        }

        public void OnBeforeSerialize()
        {
        }
    }

    private void FixedUpdate()
    {
        int last = Mathf.Min(current + iterations, volumes.Count);
        Vector3 pos = pl.transform.position;
        for (int i = current; i < last; i++)
        {
            OrientedBound bnds = volumes[i].bounds;
            // The point is moved to the box's center height, so only horizontal position decides
            // containment. Later boxes in the sweep override earlier ones, but nothing replaces a
            // highPriority winner.
            pos.y = bnds.center.y;
            if (bnds.Contains(pos) && volumes[i].useCondition() && !currentVolume.highPriority)
            {
                currentVolume = volumes[i].obj;
            }
        }
        // With 25 volumes, the slices are 0-9, 10-19 and 20-24. After the third slice, current
        // wraps to 0 and the decision below runs. With no volumes, the decision runs every step.
        if (volumes.Count>0)current = last % volumes.Count;

        if (last >= volumes.Count && !processgo)
        {
            if (!(currentVolume == prevVolume))
            {
                UpdateTargetRandomSound(currentVolume);

                processgo = true;
                fadetimer = 0;
                fadetime = 1;
                // Leaving an overlap, or entering an overlap from something other than the base,
                // goes back to the base object. That fade uses the candidate's fadeTime. So the
                // candidate is never reached directly from a non-base object and has to be picked
                // again by a later sweep.
                if (prevVolume.overlap || (currentVolume.overlap && (prevVolume != defobj)))
                {
                    fadetime = currentVolume.clip.fadeTime;
                    currentVolume = defobj;
                }
                if (prevVolume.overlap)
                {
                    proceed -= OverlapFadeOut;
                    proceed += OverlapFadeOut;
                    stvolume = first.volume;
                }
                else if (currentVolume.overlap)
                {
                    proceed -= OverlapFadeIn;
                    proceed += OverlapFadeIn;
                    first.volume = 0;
                    first.clip = currentVolume.clip.clip;
                    first.Play();
                }
                else
                {
                    fadetime = currentVolume.clip.fadeTime;
                    // A highPriority outgoing object sets the fade length. A change between the
                    // day and night bases always takes 10 seconds.
                    if (prevVolume.highPriority) fadetime = prevVolume.clip.fadeTime;
                    else
                    if ((prevVolume==nightobj || prevVolume == dayobj) && (currentVolume == nightobj || currentVolume == dayobj)) fadetime = 10;

                    proceed -= Fade;
                    proceed += Fade;
                    stvolume = prevVolume.clip.volume;
                    first.volume = prevVolume.clip.volume;
                    first.clip = prevVolume.clip.clip;
                    first.time = 0;
                    first.Play();
                    // The outgoing clip restarts on first at second's playhead when the clip
                    // extends more than 0.02 seconds beyond it. Otherwise it starts from 0. second
                    // then switches to the new clip at volume 0.
                    if (first.clip.length - second.time > 0.02f)
                        first.time = second.time;
                    second.volume = 0;
                    second.clip = currentVolume.clip.clip;
                    second.Play();
                }
            }
            prevVolume = currentVolume;
            currentVolume = defobj;
        }
        proceed();

        randomTimer += Time.fixedDeltaTime;
        // The wait is compared against the randomTime of the clip chosen last time. A new clip is
        // then chosen from the playing object and played at once. An empty randomClips gives a
        // null clip, which PlayRandomSound skips, with a 10-second wait.
        if (randomTimer > targetRandomSound.randomTime)
        {
            UpdateTargetRandomSound(prevVolume);
            PlayRandomSound(targetRandomSound);
            randomTimer = 0;
        }


        soundTimer += Time.fixedDeltaTime;
        if (soundTimer > soundDelay  )
        {
            UnityEngine.AudioClip clip = gameMusic[currMus];
            proceed -= FadeGameMusic;
            proceed += FadeGameMusic;

            gameSound.clip = clip;
            gameSound.volume = 0;

            gameSound.Play();
            
            gameFadeTimer = 0;
            soundTimer = 0;
            // The next track is due after this track's length plus 100 to 200 seconds. currMus
            // advances and wraps around gameMusic.
            soundDelay = clip.length + UnityEngine.Random.Range(100f, 200);
            currMus = (currMus + 1) % gameMusic.Length;
        }
    }
    
    private int currMus = 0;

    /// <summary>
    /// Fades the current game music out over gameFadeTime and postpones the next track until time +
    /// 10 seconds from now.
    /// </summary>
    public void InterruptGameSound(float time)
    {
        soundDelay = time+10;
        soundTimer = 0;
        proceed -= DisableGameMusic;
        proceed += DisableGameMusic;
        gameFadeTimer = 0;
    }

    public UnityEngine.AudioClip[] gameMusic;
    float soundTimer;
    float soundDelay;

    float gameFadeTime = 3;
    float gameFadeTimer;

    void FadeGameMusic()
    {
        if (gameFadeTimer > gameFadeTime)
        {
            gameSound.volume = 1 * Controls.music;
            proceed -= FadeGameMusic;
            return;
        }

        float progress = (gameFadeTimer / gameFadeTime);
        // A linear 3-second ramp up to the music setting. Controls.music is read on every step, so
        // a settings change during the fade is used at once.
        gameSound.volume = progress * Controls.music;
        gameFadeTimer += Time.fixedDeltaTime;
    }
    void DisableGameMusic()
    {
        if (gameFadeTimer > gameFadeTime)
        {
            gameSound.volume = 0;
            proceed -= DisableGameMusic;
            return;
        }

        float progress = (gameFadeTimer / gameFadeTime);
        gameSound.volume = (1 - progress) * Controls.music;
        gameFadeTimer += Time.fixedDeltaTime;
    }

    void UpdateTargetRandomSound(AmbienceObject obj)
    {
        if (obj.randomClips.Length == 0) targetRandomSound = new AudioClip() { clip = null, randomTime = 10};
        else targetRandomSound = Utils.random(obj.randomClips);
    }

    public void OnSettingsChanged()
    {
        gameSound.volume = Controls.music;
    }
}

public struct OrientedBound
{
    public Vector3 center;
    public Vector3 size;
    public Vector3 extents { get => size * 0.5f; }
    public Quaternion rotation { get; private set; }
    public Vector3 up { get; private set; }
    public Vector3 forward { get; private set; }
    public Vector3 right { get; private set; }

    public OrientedBound(Vector3 center, Vector3 size, Quaternion rotation)
    {
        this.center = center;
        this.size = size;
        this.rotation = rotation;
        up = (rotation * Vector3.up).normalized;
        forward = (rotation * Vector3.forward).normalized;
        right = (rotation * Vector3.right).normalized;
    }

    public void UpdateRotation(Quaternion rotation)
    {
        this.rotation = rotation;
        up = (rotation * Vector3.up).normalized;
        forward = (rotation * Vector3.forward).normalized;
        right = (rotation * Vector3.right).normalized;
    }



    /// <summary>
    /// Moves the point into the box's local frame. Per axis, max(-e, v) equals min(v, e) only when
    /// v lies within [-e, e]. For extents (1,1,1) and local point (0.5,2,0), Max gives (0.5,2,0)
    /// and Min gives (0.5,1,0), so the point is outside.
    /// </summary>
    public bool Contains(Vector3 point)
    {
        Vector3 LocalVector = point - center;

        LocalVector = Quaternion.Inverse(rotation) * LocalVector;


        return Vector3.Max(-extents, LocalVector) == Vector3.Min(LocalVector, extents);
    }
}
