/*
 * A window with three pages (drives, devices and preferences), each chosen by a tab label.
 * Initialize wires each tab to reset every tab's colour, grey out the clicked tab, hide all pages
 * and run that tab's loader; OnOpen clicks the first tab. Initialize also builds a collapsible
 * device list with one row per hardware category. Expanding a row lists the parts read by
 * reflection from the current PCBlock, and the rows below it shift down, or back up when it
 * collapses. The drives page shows each disk with a usage bar and free space, and the preferences
 * page picks a wallpaper through the PhotoViewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DesktopApp : WindowData
{
    public Transform lbPivot;
    public GameObject[] pages;
    public GameObject deviceLabel;
    public Sprite[] deviceImages;
    label[] lbs;
    Action[] deviceLabelClose;

    public Sprite osedDisk;    
    public Sprite defDisk;
    public GameObject drivePref;
    public Transform drivePivot;

    public PhotoViewer phview;
    
    public UnityEngine.UI.Image previewImage;
    public override void Initialize()
    {
        base.Initialize();
        lbs = lbPivot.GetComponentsInChildren<label>();
        // Tab i runs loaddefaults[i], so the label order under lbPivot must match drives, devices,
        // preferences.
        var loaddefaults = new Action[] { LoadDrivesPage, LoadDevicesPage, LoadPreferencesPage };
        pages[0].transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(156);
        Utils.Modify(lbs, (label x, int ind) => 
        {
            x.OnClick.AddListener(() =>
            {
                Utils.Modify(lbs, (label y) =>
                {
                    y.ChangeMainColor(Color.white);
                    y.highlight = true;
                    y.hlited = false;
                });
                x.ChangeMainColor(new Color(0.8f, 0.8f, 0.8f));
                x.highlight = false;
                x.hlited = false;
                Utils.Modify(pages, (GameObject z) => { if (z.activeSelf) z.SetActive(false); });
                loaddefaults[ind]();
            });
        });

        var os = Sing<OSInterface>.get;

        (int, Action, GameObject, System.Reflection.PropertyInfo[], bool, Action<Vector3>)[] devices = new (int, Action, GameObject, System.Reflection.PropertyInfo[], bool, Action<Vector3>)[]
        {
            (186, null, null, new[]{typeof(PCBlock).GetProperty("motherBoard")}, false, null),
            (166, null, null, new[]{typeof(PCBlock).GetProperty("cpu")}, false, null),
            (167, null, null, new[]{typeof(PCBlock).GetProperty("gpu")}, false, null),
            (168, null, null, new[]{ typeof(PCBlock).GetProperty("hdds"), typeof(PCBlock).GetProperty("ssds")}, false, null),
            (169, null, null, new[]{ typeof(PCBlock).GetProperty("rams")}, false, null),
            (185, null, null, new[]{ typeof(PCBlock).GetProperty("frCooler"), typeof(PCBlock).GetProperty("cpCooler")}, false, null),
        };
            
        // Each device tuple holds the sentence id for the title, the collapse action, the row
        // object, the PCBlock properties to list, the expanded flag and a shifter that moves the
        // row by an offset.
        deviceLabelClose = new Action[devices.Length];
        // pcy is the vertical spacing between category rows, and cyOffset is the spacing between
        // listed parts.
        int pcy = 18;
        int cyOffset = 14; 

        for (int i = 0; i < devices.Length; i ++)
        {
            // Copied so that each closure captures its own index rather than the shared loop
            // variable.
            int index = i;
            var subDevice = Instantiate(deviceLabel, deviceLabel.transform.parent);
            devices[index].Item3 = subDevice;
            subDevice.SetActive(true);
            // Example: the fourth category (index 3) sits 3 * 18 = 54 units below the template
            // row.
            subDevice.transform.localPosition += new Vector3(0, index * -pcy, 0);
            subDevice.transform.GetChild(1).GetComponent<Image>().sprite = deviceImages[index];
            subDevice.GetComponent<Text>().text = Language.ReadSentence(devices[index].Item1);
            var arrow = subDevice.transform.GetChild(0).GetChild(0);
            devices[index].Item2 = () =>
            {
                arrow.localEulerAngles = new Vector3(0,0,0);
                // Children 0 to 3 belong to the row template, so only children from index 4 on are
                // part rows added by an expand.
                for (int j = 4; j < subDevice.transform.childCount; j ++)
                {
                    Destroy(subDevice.transform.GetChild(j).gameObject);
                }
                devices[index].Item5 = false;
                // Unity defers Destroy to the end of the frame, so childCount still includes the
                // rows just destroyed, and along is the number of rows removed.
                int along = subDevice.transform.childCount - 4;
                for (int j = index + 1; j < devices.Length; j ++)
                {
                    // Rows below move back up by what the expand moved them down: 7 units if any
                    // part was shown, plus cyOffset per part. For example, 3 parts gives 7 + 42 =
                    // 49.
                    devices[j].Item6(new Vector3(0, 7 * Mathf.Clamp(along, 0, 1) + cyOffset * along, 0));
                }
            };
            deviceLabelClose[index] = devices[index].Item2;
            devices[index].Item6 = (x) =>
            {
                subDevice.transform.localPosition += x;
            };
        }

        for (int j = 0; j < devices.Length; j ++)
        {
            int index = j;
            // Child 3 is the hidden template that is cloned once per listed part.
            var subItem = devices[index].Item3.transform.GetChild(3).gameObject;
            var arrow = devices[index].Item3.transform.GetChild(0).GetChild(0);
            devices[index].Item3.transform.GetChild(0).GetComponent<label>().OnClick.AddListener(() =>
            {
                // Clicking a category that is already expanded collapses it instead.
                if (devices[index].Item5)
                {
                    devices[index].Item2();
                    return;
                }

                int along = 0;
                devices[index].Item5 = true;
                arrow.transform.localEulerAngles = new Vector3(0,0,-90);
                // With no current PC the row is marked expanded and its arrow turns, but nothing
                // is listed and no rows move.
                if (os.currentPc == null) return;
                for (int ik = 0; ik < devices[index].Item4.Length; ik++)
                {
                    var val = devices[index].Item4[ik].GetValue(os.currentPc);
                    if (val == null) continue;
                    // Each clone sits cyOffset lower than the one before it; along counts the
                    // parts for the shift that follows.
                    void InstVal(IbaySold x)
                    {
                        var item = Instantiate(subItem, subItem.transform.parent);
                        item.gameObject.SetActive(true);
                        item.transform.localPosition += new Vector3(0, along * -cyOffset, 0);
                        item.GetComponent<Image>().sprite = deviceImages[index];
                        item.transform.GetChild(0).GetComponent<Text>().text = x.GetName();
                        along ++;
                    }
                    // A property value may be a sequence of IbaySold items or a single one; any
                    // other value adds nothing.
                    switch(val)
                    {
                        case IEnumerable<IbaySold> i:
                            foreach(var x in i)
                                InstVal(x);
                            break;
                        case IbaySold s:
                            InstVal(s);
                            break;
                    }
                }
                // Rows below move down to make room, and the extra 7 units apply only when at
                // least one part was listed.
                for (int j = index + 1; j < devices.Length; j ++)
                {
                    devices[j].Item6(-new Vector3(0, 7 * Mathf.Clamp(along, 0, 1) + along * cyOffset, 0));
                }
            });
        }
    }

    void LoadDrivesPage()
    {
        pages[0].SetActive(true);

        var os = Sing<OSInterface>.get; 

        var drives = os.disks;

        // Drive rows from an earlier visit are destroyed before the list is rebuilt.
        Utils.Edit(drivePivot, (x, y) => Destroy(x.gameObject));
        GameObject[] insts = new GameObject[drives.Length];
        // Disk i gets the letter cNames[i], so the first disk is C:.
        string cNames = "CDEF";
        for (int i = 0; i < drives.Length; i ++)
        {
            int index = i;
            var item = Instantiate(drivePref, drivePivot);
            insts[index] = item;
            item.SetActive(true);
            item.GetComponent<Image>().sprite = defDisk;
            item.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(160) + " (" + cNames[index] +":)";
            var progress = item.transform.GetChild(1).GetChild(0).GetComponent<Image>();
            // memSize.x is the used space and memSize.y the total. For example, 85 of 100 gives
            // 0.85, which is above 0.8, so the bar turns red.
            float delta = Mathf.Clamp01(drives[index].memSize.x / drives[index].memSize.y);
            progress.fillAmount = delta;
            if (delta > 0.8f)
                progress.color = new Color(0.9f, 0.0f, 0.0f, 1.0f);
            else
                progress.color = new Color(0.2f, 0.8f, 0.9f);
            item.transform.GetChild(2).GetComponent<Text>().text = 
            Language.ReadSentence(161) + " " + 
            Math.Round((drives[index].memSize.y - drives[index].memSize.x), 1) + " " + 
            Language.ReadSentence(163) + " " + 
            Language.ReadSentence(162) + " " + 
            Math.Round(drives[index].memSize.y, 1) + " " +
              Language.ReadSentence(163);
        }
        // The first disk is treated as the system disk and gets the OS icon and its own label.
        insts[0].GetComponent<Image>().sprite = osedDisk;
        insts[0].transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(159) + " (C:)";
    }

    void LoadDevicesPage()
    {
        pages[1].SetActive(true);
        // Running every close action folds all categories whenever this page is opened.
        Utils.Modify(deviceLabelClose, (x) => x());
    }

    void LoadPreferencesPage()
    {
        pages[2].SetActive(true);

        var os = Sing<OSInterface>.get;

        // Index of the current wallpaper in the cached list, used to preselect it in the viewer.
        int cachedInd = Utils.IndexOf(os.cachedWalls, x => x == os.disks[0].wallpaper);
        
        previewImage.sprite = os.disks[0].wallpaper.image;

        // Selecting applies the wallpaper and plays a sound, while highlighting only previews it.
        phview.OnSelect = (int x) =>
        {
            os.SetWallpaper(os.cachedWalls[x]);
            previewImage.sprite = os.disks[0].wallpaper.image;
            os.PlaySound(PhoneSounds.Increment);   
        };

        phview.OnHighlight = (int x) => previewImage.sprite = os.cachedWalls[x].image;

        phview.LoadImages(os.cachedWalls.Select(x => x.image).ToArray());
        phview.Select(cachedInd);
    }

    public override void OnOpen()
    {
        base.OnOpen();
        // Invoking the first tab's click shows the drives page each time the window opens.
        lbs[0].OnClick.Invoke();
    }

    public override void OnClose()
    {
        base.OnClose();
    }
}
