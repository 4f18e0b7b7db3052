/*
 * A club computer that sits on a ComputerTable and exposes its PCBlock. When the PC switches on or
 * off, it tells every IPCTracker item on the same table. It also raises an internal change signal
 * when it is taken, run state changes or its parts change. A customer session is a PCUser, which
 * snapshots the apps on the PC's drives and borrows a Steam account. The PCUser subscribes its
 * invalidation callback to that change signal, so any change to the PC notifies running sessions.
 * Release unsubscribes the callback and returns the account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PcClub : ComputerItem
{
    public interface IPCTracker
    {
        void PCRunned(bool state);
    }

    /// <summary>
    /// Collects PCUser invalidation callbacks. Fired on take, on every run change and on every
    /// parts change.
    /// </summary>
    Action onChanged = StreetWalker.emptyDelegate;
    protected override void OnTake()
    {
        base.OnTake();
        onChanged();
    }
    public PCBlock block { get; private set; }
    public bool runned { 
        get { return block.runned; } 
        set { block.Run(value); } 
    }

    protected override void OnStart()
    {
        base.OnStart();
        block = GetComponent<PCBlock>();
        block.onRun += (x) =>
        {
            // Trackers are looked up at each run change, so they are only reached while the PC is
            // attached to a table.
            if (mytable == null) return;
            var users = mytable.GetItems<IPCTracker>();
            users.Modify(y => y.PCRunned(x));
        };
        block.onRun += (x) => 
        {
            onChanged();
        };
        block.onPartsChanged += () => 
        {
            onChanged();
        };
    }

    public struct PCUser
    {
        PcClub pcClub;
        PCBlock pc;
        public bool valid { get; private set; }

        DiskData[] diskData;
        public List<PCApp> installedApps;

        public struct PCApp
        {
            public int fps;
            public DiskData.AppWrapper app;
            public bool canUse;
            public bool hasFreeze;
        }

        SteamShop.SteamAccount givenAccount;

        System.Action invalid;
        public PCUser(PcClub pcClub, int[] needAppsNameIds, System.Action onInvalid)
        {
            valid = true;
            invalid = onInvalid;
            this.pcClub = pcClub;
            this.pc = pcClub.block;
            // Union merges HDD and SSD disks into one array and drops repeated entries.
            diskData = pc.hdds.Select(x => x.diskDat).Union(pc.ssds.Select(x => x.diskDat)).ToArray();
            // Only the first Count entries of each disk's app array are read. Distinct merges an
            // app installed on several disks into one entry.
            var collectApps = diskData.SelectMany(x => x.apps.arr.Take(x.apps.Count).Select(y => y.app)).Distinct().ToArray();

            var stm = Sing<SteamShop>.get;

            {
                installedApps = new List<PCApp>();
                // An account is borrowed even when no app needs it. It is null when every account
                // is lent out, which makes multiplayer apps unusable through CanUseApp.
                givenAccount = MyClub.AddSteamUser(needAppsNameIds);
                for (int i = 0; i < collectApps.Length; i++)
                {
                    PCApp app = new PCApp();
                    app.canUse = true;
                    app.app = collectApps[i];
                    var ff = pc.compPower.CalculateFps(collectApps[i].specifications);
                    app.fps = ff.fps;
                    // Apps with no Steam wrapper stay usable. hasFreeze is set when the computed
                    // freeze time exceeds 0.1.
                    app.hasFreeze = ff.freezeTime > 0.1f;
                    var wrp = stm.GetSteamWrapper(collectApps[i]);
                    if (wrp != null) app.canUse = MyClub.CanUseApp(wrp, givenAccount);
                    installedApps.Add(app);
                }

            }

            // Release removes this subscription and returns the borrowed account, so every session
            // must be released.
            pcClub.onChanged += invalid;
        }

        public void SetMonitorScreen(DiskData.AppWrapper app)
        {
            pcClub.mytable.monitor.StartScreenPlay(
                Utils.random(app.videoclip)
            );
        }


        public void EndSession()
        {
            pcClub.mytable.monitor.StaticScreen();
        }


        public void AddHoursToGame(DiskData.AppWrapper app, int hours)
        {
            if (givenAccount == null) return;
            var stm = Sing<SteamShop>.get;
            // Matches by app name through the Steam wrapper; an app the account does not own gets
            // no hours.
            int ind = givenAccount.buyedApps.FindIndex(x => stm.GetWrapper(x.appid).appwrp.name == app.name);
            if (ind != -1)
            {
                givenAccount.buyedApps.arr[ind].hours += hours;
            }
        }

        public void DoJunkVirusWearTear(int hours, float gb, float virusCoeff)
        {
            var dsk = Utils.random(diskData);
            dsk.AddJunk(gb);
            var av = Sing<Antivirus>.get;

            // avind stays 0 when no active license matches, giving the full virus gain. A match at
            // index 1 halves the gain, and index 2 cancels it. For example, with the index-1
            // license, 0.4 adds 0.2, and the total is clamped at 1.
            int avind = 0;
            for(int i = 0; i < Antivirus.licenses.Length; i++)
            {
                if (av.currentLic.active && av.currentLic.name == Antivirus.licenses[i].name)
                {
                    avind = i;
                    break;
                }
            }

            dsk.virusCoeff += virusCoeff * (new float[] { 1f, 0.5f, 0f })[avind];
            if (dsk.virusCoeff > 1f) dsk.virusCoeff = 1f;
            pc.MakeOldTick(hours);
        }

        public float virusCoeff
        {
            get
            {
                // The worst disk decides; disks at 0.1 and 0.7 report 0.7.
                return diskData.Max(x => x.virusCoeff);
            }
        }

        public void Release()
        {
            // Repeat calls on the same copy do nothing. Ending returns the table's monitor to its
            // static screen.
            if (!valid) return;
            pcClub.onChanged -= invalid;
            valid = false;
            EndSession();
            if (givenAccount != null) MyClub.RemoveSteamUser(givenAccount);

        }

    }
}
