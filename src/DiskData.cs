/*
 * Models a virtual disk whose capacity holds installed apps, junk space, a wallpaper and a virus
 * coefficient, with used space computed as the sum of app sizes plus junk, capped at capacity.
 * AddApp and AddJunk check against that figure before changing state. SaveData.GetData turns a
 * disk into plain indices: apps known to SteamShop keep its id and a steam flag, and the others
 * keep their position in OSInterface.cachedApps. UploadData looks those indices up in the same
 * tables, so the tables must keep the same order between saving and loading. RefList keeps live
 * items packed at the front of a fixed array.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Video;

public class DiskData
{
    private float maxsize;

    public float junk { get; private set; }

    public void AddJunk(float gb)
    {
        // Only the free space is added: with maxsize 100, used 90 and gb 20, junk grows by 10, and
        // once the disk is full it grows by 0.
        junk += Mathf.Min(maxsize - CalculateSize(), gb);
    }

    public void RemoveJunk(float gb)
    {
        junk -= gb;
        // Removing more than is present leaves junk at zero rather than negative.
        if (junk < 0) junk = 0;
    }

    public RefList<App> apps = new RefList<App>(20);
    public WallPaper wallpaper { get; private set; }

    public float virusCoeff = 0;

    private float CalculateSize()
    {
        float s = 0;
        for (var i = 0; i < apps.Count; i++)
        {
            s += apps.arr[i].app.size;
        }
        // The cap keeps memSize.x from exceeding memSize.y even when apps plus junk add up to more
        // than maxsize.
        return Mathf.Min(maxsize, s + junk);
    }
    public Vector2 memSize => new Vector2(CalculateSize(), maxsize);

    public void EditAppData<T>(AppWrapper app, Func<T, T> func) where T : struct, IDefaultData
    {
        // Matches by reference, and the first matching wrapper wins when the same wrapper is
        // installed twice.
        int idx = apps.FindIndex(x => x.app == app);
        if (idx == -1)
            return;
        if (apps.arr[idx].data == null) apps.arr[idx].data = new T().data;
        // Assigning through apps.arr[idx] writes into the stored struct itself, so the change
        // persists in the list.
        apps.arr[idx].data = func((T)apps.arr[idx].data);
    }

    public void SetWallpaper(WallPaper wallp)
    {
        wallpaper = wallp;
    }

    public DiskData() { }

    /// <summary>
    /// Installs four default apps from fixed cachedApps slots; each goes through AddApp, so a small
    /// maxsize can leave some of them out.
    /// </summary>
    public DiskData(float maxsize)
    {
        this.maxsize = maxsize;
        AddApp(Sing<OSInterface>.get.cachedApps[2]);
        AddApp(Sing<OSInterface>.get.cachedApps[0]);
        AddApp(Sing<OSInterface>.get.cachedApps[1]);
        AddApp(Sing<OSInterface>.get.cachedApps[6]);
        SetWallpaper(Sing<OSInterface>.get.cachedWalls[0]); // Wallpaper
    }

    public bool DeleteApp(AppWrapper app)
    {
        return apps.RemoveBy(x => x.app == app);
    }

    public bool AddApp(AppWrapper app)
    {
        var tSize = CalculateSize();
        // Apps are refused when they would overflow the space or when all array slots are taken,
        // because RefList.Add does no bounds check of its own.
        if (tSize + app.size > maxsize) return false;
        if (apps.Count >= apps.arr.Length) return false;

        var appa = new App() { app = app };
        apps.Add(appa);
        return true;
    }

    public struct SaveData
    {
        /// <summary>
        /// Stores an app as a table index plus a flag saying whether that index refers to the
        /// SteamShop table or to cachedApps.
        /// </summary>
        public struct App
        {
            public int appWrpId;
            public object data;
            public bool steam;
        }

        public float virusCoeff;
        public float junk;
        public App[] apps;
        public float maxSize;
        public int wallId;

        public static SaveData GetData(DiskData disk)
        {
            var os = Sing<OSInterface>.get;
            var steam = Sing<SteamShop>.get;

            SaveData saveData = new SaveData();

            // With no apps installed, saveData.apps stays null, and UploadData checks for that
            // case.
            if (disk.apps.Count > 0)
            {
                saveData.apps = disk.apps.arr.Take(disk.apps.Count).Select
                    (x =>
                    {
                        App a = new App();
                        a.steam = false;
                        a.data = x.data;
                        var st = steam.GetSteamWrapper(x.app);
                        if (st != null)
                        {
                            a.steam = true;
                            a.appWrpId = st.id;
                        }
                        else
                        {
                            a.appWrpId = Utils.IndexOf(os.cachedApps, y => y == x.app);
                        }
                        return a;
                    }).ToArray();
            }
            saveData.junk = disk.junk;
            saveData.virusCoeff = disk.virusCoeff;
            saveData.maxSize = disk.maxsize;
            saveData.wallId = Utils.IndexOf(os.cachedWalls, y => y == disk.wallpaper);

            return saveData;
        }


        public DiskData UploadData()
        {
            // The parameterless constructor installs no default apps, while the field initializer
            // still gives a 20-slot list.
            var disk = new DiskData();

            var os = Sing<OSInterface>.get;
            var steam = Sing<SteamShop>.get;

            disk.maxsize = maxSize;
            if (apps != null)
            {
                // Apps are added with disk.apps.Add directly, so AddApp's size and slot checks are
                // skipped when loading.
                Utils.Modify(apps, x =>
                {
                    if (x.steam)
                    {
                        disk.apps.Add(new DiskData.App() { app = steam.cachedSteamApps[x.appWrpId].appwrp, data = x.data });
                    }
                    else
                    {
                        disk.apps.Add(new DiskData.App() { app = os.cachedApps[x.appWrpId], data = x.data });
                    }
                });
            }
            disk.SetWallpaper(os.cachedWalls[wallId]);
            // Junk is restored as saved, without AddJunk's clamp to free space.
            disk.junk = junk;
            disk.virusCoeff = virusCoeff;

            return disk;
        }
    }

    [Serializable]
    public class WallPaper
    {
        public Sprite image;
    }

    [Serializable]
    public class AppWrapper
    {
        public ComputerWindow window;
        public float size;
        public Sprite sprite;
        public int name;
        public AppSpecifications specifications;
        public int price;
        public VideoClip[] videoclip = new VideoClip[1] { null};
        public bool native = false;
    }

    [Serializable]
    public struct AppSpecifications
    {
        public float gpCf;
        public float cpCf;
        public int ramGb;
    }

    /// <summary>
    /// Pairs an installed wrapper with its per-app data object, which stays null until EditAppData
    /// first sets it.
    /// </summary>
    public struct App
    {
        public AppWrapper app;
        public object data;
    }
}

/// <summary>
/// Fixed-capacity list that never grows; only the first count slots of arr are live.
/// </summary>
public class RefList<T>
{
    public T[] arr;
    /// <summary>
    /// Marked so that JSON serialization keeps the private count together with arr.
    /// </summary>
    [JsonProperty]
    private int count;

    public RefList() { }

    public RefList(int capacity)
    {
        arr = new T[capacity];
        count = 0;
    }
    public int Count => count;

    public T[] ToArray()
    {
        var newArr = new T[count];
        Array.Copy(arr, 0, newArr, 0, count);
        return newArr;
    }

    public void Add(T obj)
    {
        // Throws IndexOutOfRangeException once count reaches arr.Length.
        arr[count] = obj;
        count++;
    }

    public void Clear()
    {
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = default;
        }
        count = 0;
    }

    public bool Contains(T obj)
    {
        int a = 0;
        // Scans inward from both ends; l is count/2 rounded up. For count 5, l is 3, and the pairs
        // checked are (0,4), (1,3) and then 2 alone, because b equals 2, which is below l.
        int l = Count / 2 + Count % 2;
        int b = 0;
        while (a < l)
        {
            if (arr[a].Equals(obj)) return true;
            b = Count - 1 - a;
            if (b >= l)
            {
                if (arr[b].Equals(obj)) return true;
            }
            a++;
        }
        return false;
    }

    public int FindIndex(Predicate<T> func)
    {
        for (int i = 0; i < count; i++)
        {
            if (func(arr[i])) return i;
        }
        return -1;
    }

    public int FindIndex(T obj)
    {
        for (int i = 0; i < count; i++)
        {
            if (arr[i].Equals(obj)) return i;
        }
        return -1;
    }

    public bool RemoveAt(int index)
    {
        if (index < 0 || index >= count) return false;

        // Shifts later items one slot left to keep the live items contiguous, then clears the
        // freed last slot.
        for (int i = index; i < count - 1; i++)
        {
            arr[i] = arr[i + 1];
        }
        count--;
        arr[count] = default;

        return true;
    }

    /// <summary>
    /// Removes only the first element that Equals obj.
    /// </summary>
    public bool Remove(T obj)
    {
        int index = FindIndex(obj);
        if (index == -1) return false;

        for (int i = index; i < count - 1; i++)
        {
            arr[i] = arr[i + 1];
        }
        count--;
        arr[count] = default;

        return true;
    }

    /// <summary>
    /// Removes only the first element the predicate accepts, in the same way that RemoveAt shifts
    /// and clears.
    /// </summary>
    public bool RemoveBy(Predicate<T> func)
    {
        int index = FindIndex(func);
        if (index == -1) return false;

        for (int i = index; i < count - 1; i++)
        {
            arr[i] = arr[i + 1];
        }
        count--;
        arr[count] = default;

        return true;
    }
}
