/*
 * Runs the in-game clock and scene lighting. FixedUpdate advances the saved time counter in
 * 0.2-unit steps, starts a new day when it passes dayDuration and tells registered IDay
 * subscribers the day number. Below 1050 the directional light turns from 0 to 180 degrees; above
 * it the moonlight takes over while the rotation goes on to 360. Ambient intensity, fog and
 * reflections follow ambientCurve, and DayNightChange fires once per switch of half. Time and Data
 * turn the counters into clock and calendar strings; only time and day are serialized.
 */
using Club.Saves;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Newtonsoft.Json.JsonObject(MemberSerialization.OptIn)]
public class DayCycle : MonoBehaviour,ISaveable
{

    #region Data

    public Club.Saves.Save.Saver saver => m_saver;
    private Club.Saves.Save.Saver m_saver;

    public int GetDay() { return day; }

    /// <summary>
    /// Example: relativeTime 500/2100 ≈ 0.238 plus offset 0.25 gives t ≈ 0.488, 11.71 hours, so
    /// hour 11, minute 42, "11:42"; relativeTime 0 reads "06:00".
    /// </summary>
    public struct Time
    {
        public int hour;
        public int minute;

        public readonly string sTime;

        public Time(float relativetime)
        {
            float t = (relativetime + offset) % 1;
            hour = Mathf.FloorToInt(t * 24);
            minute = (int)((t * 24 - hour) * 60);
            // Integer division and remainder give two digits each for hour and minute.
            sTime = "" + hour / 10 + hour % 10 + ":" + minute / 10 + minute % 10;
        }
    }

    public struct Data
    {
        public int day;
        public int month;
        public int year;

        public readonly string sData;

        public Data(int day)
        {
            // Calendar with 30-day months and 360-day years, counted from a fixed base. For
            // example, day 0 gives absDay 727687, which is day 8, month 2, year 2022.
            int absDay = day + 727687;
            this.day = absDay % 30 + 1;
            month = (absDay / 30) % 12 + 1;
            year = absDay / 360 + 1;
            sData = this.day / 10 + "" + this.day % 10 + "." + month / 10 + month % 10 + "." + year;
        }
    }

    public Data sData
    {
        get
        {
            return new Data(day);
        }
    }

    public Time sTime
    {
        get
        {
            return new Time(relativeTime);
        }
    }
    #endregion
    public Light dirlight;
    public Light moonlight;
    public Transform moon;
    private Player pl;

    /// <summary>
    /// Fraction of the day elapsed, from 0 to about 1.
    /// </summary>
    public float relativeTime { get => time / dayDuration; }

    public void RegisterSelf(IDay reg)
    {
        // Removing first keeps a subscriber listed once; registering again moves it to the end.
        subs.Remove(reg);
        subs.Add(reg);
    }

    public void UnRegisterSelf(IDay reg)
    {
        subs.Remove(reg);
    }

    /// <summary>
    /// True once time exceeds 1260 (1050 × 1.2), which is relativeTime 0.6, shown as 20:24.
    /// </summary>
    public bool isNight { get { return time / 1050.0f > 1 + 0.2f; } }

    public const float dayDuration = 2100;
    /// <summary>
    /// Equals dayDuration / 24, the units of time per game hour.
    /// </summary>
    public const float hourToReal = 87.5f;
    public const float dayambient = 1;
    public const float nightambient = 0.3f;
    public AnimationCurve ambientCurve;

    [JsonProperty]
    private float time = 500;
    [JsonProperty]
    private int day;

    public Color fogday;
    public Color fognight;

    public const float update_time = 0.2f;

    public event Action<bool> DayNightChange = (a) => { };

    private float updatetimer = 0;

    /// <summary>
    /// 1600 lies in the night half, with progress about 1.52.
    /// </summary>
    public void SetNight() => time = 1600;

    List<IDay> subs = new List<IDay>();

    private void Awake()
    {
        pl = Sing<Player>.get;
        m_saver = new Club.Saves.Save.Saver(this);
    }

    public const float offset = 0.25f;

    private void UpdateDay()
    {
        subs.Modify(x =>
        {
            if (x != null)
                x.DayUpdate(day);
        });
    }
    /// <summary>
    /// 0 at start, so the first update always fires DayNightChange; 1 marks the day half, 2 the
    /// night half.
    /// </summary>
    int dnstate = 0;

    private void FixedUpdate()
    {
        // time gains 0.2 for each 0.2 s of fixed time, so a full day lasts about 2100 s.
        updatetimer += UnityEngine.Time.fixedDeltaTime;

        if (updatetimer < update_time)
            return;

        updatetimer = 0;
        time += update_time;

        if (time > dayDuration)
        {
            // Overshoot past dayDuration is dropped, and day is incremented before subscribers are
            // told.
            time = 0;
            day++;
            UpdateDay();
        }

        float progress = time / 1050.0f;
        float delta = 0.6f;
        if (progress < 1)
        {

            if (dnstate != 1)
            {
                DayNightChange.Invoke(true);
                dnstate = 1;
            }

            if (!dirlight.enabled || moonlight.enabled)
            {
                dirlight.enabled = true;
                moonlight.enabled = false;
            }


            float rel = ambientCurve.Evaluate(progress);
            // delta 0.6 starts these blends 60% of the way to day values when the curve is 0; Lerp
            // clamps, so they reach day values once rel hits 0.4.
            RenderSettings.ambientIntensity = Mathf.Lerp(nightambient, dayambient, rel + delta);
            RenderSettings.fogColor = Color.Lerp(fognight, fogday, rel + delta);
            RenderSettings.reflectionIntensity = Mathf.Lerp(0.4f, 1, rel + delta);
            dirlight.intensity = Mathf.Lerp(0, 2, rel);
            dirlight.transform.eulerAngles = Vector3.Lerp(new Vector3(), new Vector3(180, 0, 0), progress);
        }
        else if (progress >= 1)
        {
            if( dnstate != 2)
            {
                DayNightChange.Invoke(false);
                dnstate = 2;
            }

            if (dirlight.enabled || !moonlight.enabled)
            {
                dirlight.enabled = false;
                moonlight.enabled = true;
            }




            float rel = ambientCurve.Evaluate(progress - 1);
            // The night half starts from the same 0.6 blend and moves toward night values as the
            // curve rises.
            RenderSettings.ambientIntensity = Mathf.Lerp(Mathf.Lerp(nightambient, dayambient, delta), nightambient, rel);
            RenderSettings.fogColor = Color.Lerp(Color.Lerp(fognight, fogday, delta), fognight, rel);
            RenderSettings.reflectionIntensity = Mathf.Lerp(Mathf.Lerp(0.4f, 1, delta), 0.4f, rel);
            dirlight.transform.eulerAngles = Vector3.Lerp(new Vector3(180, 0, 0), new Vector3(360, 0, 0), progress - 1);
        }

        // Both globals come from the directional light's rotation in opposite directions, so the
        // moon direction always opposes the sun.
        Shader.SetGlobalVector("_drlight", (dirlight.transform.rotation * -Vector3.forward).normalized);
        Shader.SetGlobalVector("_moonlight", (dirlight.transform.rotation * Vector3.forward).normalized);
    }

    private void LateUpdate()
    {
        moon.rotation = dirlight.transform.rotation;
        // The moon sits 1000 units from the camera along the light's forward axis, then is tilted
        // -90 degrees about its local X.
        moon.position = pl.cam.transform.position + moon.forward * 1000;
        moon.Rotate(new Vector3(-90, 0, 0), Space.Self);

    }
}
