/*
 * Runs the main menu scene. Start builds six menu buttons from a prefab, finds the five pages
 * under the monitor canvas by child name, and wires their buttons, the Escape handlers and the
 * language dropdown. A page button calls MoveCam, which glides the camera to the monitor and
 * slides menuRoot 300 units left, then shows that one page after DisableAll; back buttons and
 * Escape run the reverse move through BackCam. Save files are read once into the saves list, which
 * the create page checks for duplicate names and the load page lists. Starting or loading a game
 * stores a SceneSaveData under transfer key 150 and switches scene, with progress shown by the
 * persistent Loader.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Club;
using System.IO;
using Club.Saves;
using System.Text;
using System.Linq;
using Newtonsoft.Json;

public class MenuManager : MonoBehaviour, GameSettings.ISettingsChanged
{
    /// <summary>
    /// One save file found on disk: fileName is the file name up to its first dot, date comes from
    /// the file's JSON header, and dataOffset is the stream position right after that header, where
    /// the scene data begins.
    /// </summary>
    private struct Save
    {
        public string fullNamePath;
        public string fileName;
        public Texture2D tex;
        public string date;
        public long dataOffset;
    }
    /// <summary>
    /// Template for the menu buttons; Start clones it six times into its own parent and activates
    /// each clone, so the template itself can stay inactive.
    /// </summary>
    [SerializeField] private GameObject buttonPref;
    [SerializeField] private AudioClip clickSound;
    [SerializeField] private AudioClip menuClick, menuBack;
    [SerializeField] private AudioClip menuMusic;
    /// <summary>
    /// Pulsed by FixedUpdate between scale 1 and 1.1.
    /// </summary>
    [SerializeField] private RectTransform floatingImage;
    /// <summary>
    /// Parent of all five pages; it is shown while the camera moves to the monitor and hidden as
    /// soon as BackCam starts.
    /// </summary>
    [SerializeField] private GameObject monitorCanvas;
    /// <summary>
    /// curve drives camera position and rotation; menuCurve drives menuRoot through LerpUnclamped,
    /// so its values may go outside 0..1 and overshoot.
    /// </summary>
    [SerializeField] private AnimationCurve curve, menuCurve;
    [SerializeField] private RectTransform menuRoot;
    /// <summary>
    /// Row template for the load page; rebuilding the rows keeps only child 0 of its parent, so the
    /// template must be that first child.
    /// </summary>
    [SerializeField] private GameObject loadPref;
    private InputField nameField;
    private Dropdown languageField;
    private Toggle training;
    [SerializeField] private Camera cam;
    /// <summary>
    /// Camera pose captured in Start, the target of every BackCam; endpos and endrot (Euler angles)
    /// are the pose at the monitor.
    /// </summary>
    private Vector3 stpos;
    private Quaternion strot;
    [SerializeField] private Vector3 endpos;
    [SerializeField] Vector3 endrot;

    private GameObject loadGame;
    private GameObject creators;
    private GameObject createGame;
    private GameObject language;
    private GameObject settings;
    private GameObject[] allPages;
    private GameSettings gameSett;
    /// <summary>
    /// The end position lies 300 units left of the start, set in Start.
    /// </summary>
    private Vector3 menuRootStPos, menuRootEndPos;
    private List<Dropdown.OptionData> options;
    /// <summary>
    /// Static, so it outlives this scene; it is marked DontDestroyOnLoad so AsyncLoad keeps running
    /// after the menu is unloaded.
    /// </summary>
    private static Loader loader;

    private AudioSource musicSource;
    private AudioSource source;

    /// <summary>
    /// Seconds a full camera move takes from one end to the other.
    /// </summary>
    private float time = 0.6f;

    void Awake() {

    }

    void MenuClickSound() {
        source.PlayOneShot(menuClick, 0.4f);
    }


    /// <summary>
    /// Refills the options list in place; after Start this is the same list the dropdown holds.
    /// Each entry reads sentence 3000 plus the enum's integer value. The caption is then set from
    /// the entry at the current index, which must lie within the enum's count.
    /// </summary>
    void UpdateLanguages() {
        options.Clear();
        Array enumValues = Enum.GetValues(typeof(LanguageType));
        for (int i = 0; i < enumValues.Length; i++) {
            options.Add(new Dropdown.OptionData(Language.ReadSentence(3000 + (int)enumValues.GetValue(i), true)));
        }
        languageField.captionText.text = options[languageField.value].text;
    }

    /// <summary>
    /// With loadScreen, the scene loads asynchronously and AsyncLoad runs on the static loader;
    /// this needs Start to have set loader first. Without it, the scene loads synchronously with no
    /// progress display.
    /// </summary>
    public static void LoadGameScene(bool loadScreen, string name) {
        if (loadScreen) {
            var asyncLoad = SceneManager.LoadSceneAsync(name);
            loader.StartCoroutine(AsyncLoad(asyncLoad, loader));
        }
        else
            SceneManager.LoadScene(name);
    }

    /// <summary>
    /// Exact, case-sensitive match on fileName. It returns false when the save folder was missing
    /// and saves is null.
    /// </summary>
    private bool SaveExist(string name) {
        if (saves == null)
            return false;
        return saves.FindIndex(x => name == x.fileName) != - 1;
    }

    void Start() { // Initialization
        // Only the first visit to the menu creates the loader; later visits reuse the static one.
        if (loader == null) {
            loader = Sing<Loader>.get;
            DontDestroyOnLoad(loader);
        }

        CursorData.ForcedOn();

        monitorCanvas.SetActive(true);
        Utils.LateStart(3, this, () => monitorCanvas.SetActive(false));

        // A single snapshot: deleting a row updates it, but files written later are not seen until
        // the scene restarts.
        saves = GetSaves();

        menuRootStPos = menuRoot.transform.localPosition;
        menuRootEndPos = menuRoot.transform.localPosition - new Vector3(300, 0, 0);

        settings = monitorCanvas.transform.Find("settings").gameObject;
        loadGame = monitorCanvas.transform.Find("loadGame").gameObject;
        creators = monitorCanvas.transform.Find("creators").gameObject;
        createGame = monitorCanvas.transform.Find("createGame").gameObject;
        language = monitorCanvas.transform.Find("language").gameObject;

        allPages = new GameObject[] {
            createGame,
            loadGame,
            settings,
            creators,
            language,
        };

#region New found

        // The true argument includes inactive children, since the settings page may not be active
        // yet.
        gameSett = settings.GetComponentInChildren<GameSettings>(true);
        gameSett.Initialize();



        stpos = cam.transform.position;
        strot = cam.transform.rotation;

        // Every camera move goes through this one SingleCoroutine; CameraMoving calls EndCoroutine
        // on it when it finishes.
        camMoving = new SingleCoroutine(this);




        // One source fades the music and the other plays one-shot UI sounds, so music volume
        // changes leave clicks alone.
        musicSource = gameObject.AddComponent<AudioSource>();
        source = gameObject.AddComponent<AudioSource>();
        // Six buttons in this order: create, load, settings, creators, language, quit, matching
        // the listeners added further down.
        label[] mn = new label[6];

        for (int i = 0; i < mn.Length; i++) {
            var obj = Instantiate(buttonPref, buttonPref.transform.parent);
            // Each clone gets text key 2000 plus its index and sits 68 units below the previous
            // one; index 3, for example, is 204 units below the template.
            obj.transform.GetChild(0).gameObject.AddComponent<LoadText>().text = (2000 + i).ToString();
            obj.SetActive(true);
            obj.transform.localPosition -= new Vector3(0f, 68, 0f) * i;

            mn[i] = obj.GetComponent<label>();
            // Hover plays clickSound at volume 0.5; a click plays menuClick at 0.4.
            mn[i].enter.AddListener(() => { 
                source.PlayOneShot(clickSound, 0.5f); 
            });
            mn[i].OnClick.AddListener(() => {
                MenuClickSound();
            });
        }
        
        
        nameField = createGame.transform.Find("nameField").GetComponent<InputField>();

        {
            NotifibleText notifTx = new NotifibleText(createGame.transform.Find("background").GetChild(0).gameObject.GetComponent<Text>(), this);
            notifTx.SetMainText(Language.ReadSentence(8823, true));
            createGame.transform.Find("create").GetComponent<label>().OnClick.AddListener(() => {
                // Names shorter than 2 characters, empty included, are replaced by the
                // placeholder, and nothing is created.
                if (nameField.text == string.Empty || nameField.text.Length < 2) {
                    nameField.text = "Name me";
                    return;
                }
                // A name already used by a save shows a notice for 1 second and stops, so an
                // existing save is not reused.
                if (SaveExist(nameField.text)) {
                    notifTx.AddNotify(Language.ReadSentence(7201, true), 1f, false);
                    return;
                }
                SceneSaveData data = new SceneSaveData();
                data.name = nameField.text;
                // A new game carries only its name; a loaded game also carries data, and both use
                // key 150.
                SceneData.SetTransferData(150, data);
                if (training.isOn)
                    LoadGameScene(
                        true,
                        "EducationScene"
                    );
                else
                    LoadGameScene(
                        true,
                        "SampleScene"
                    );
            });
        }



        createGame.transform.Find("back").GetComponent<label>().OnClick.AddListener(() => BackCam());
        loadGame.transform.Find("back").GetComponent<label>().OnClick.AddListener(() => BackCam());
        creators.transform.Find("back").GetComponent<label>().OnClick.AddListener(() => BackCam());
        language.transform.Find("back").GetComponent<label>().OnClick.AddListener(() => BackCam());
        settings.transform.Find("back").GetComponent<label>().OnClick.AddListener(() => BackCam());


        // Looked up after the create listener is added; this works because the listener reads
        // training only on click.
        training = createGame.transform.Find("training").GetComponent<Toggle>();


        languageField = language.transform.Find("language").GetComponent<Dropdown>();
        options = new List<Dropdown.OptionData>();
        UpdateLanguages();
        // Assigned after the first fill, so later UpdateLanguages calls edit this same list.
        languageField.options = options;
        
        // The index is cast straight to LanguageType, which assumes the enum values run 0, 1, 2
        // and so on in option order.
        languageField.onValueChanged.AddListener((x) => {
            Language.SetLanguage((LanguageType)x);
            UpdateLanguages();
        });




        // One handler per page, each returning unless its page is active. DisableAll leaves at
        // most one page active, so Escape triggers at most one BackCam.
        onEscape += () => {
            if (!language.activeInHierarchy)
                return;
            BackCam();
        };
        onEscape += () => {
            if (!createGame.activeInHierarchy)
                return;
            BackCam();
        };
        onEscape += () => {
            if (!creators.activeInHierarchy)
                return;
            BackCam();
        };
        onEscape += () => {
            if (!loadGame.activeInHierarchy)
                return;
            BackCam();
        };
        onEscape += () => {
            if (!settings.activeInHierarchy)
                return;
            BackCam();
        };
        




        mn[0].OnClick.AddListener(() => {
            MoveCam();
            LoadCreategamePage();
        });
        mn[1].OnClick.AddListener(() => {
            MoveCam();
            LoadGameloadPage();
        });
        mn[2].OnClick.AddListener(() => {
            MoveCam();
            LoadSettingsPage();
        });
        mn[3].OnClick.AddListener(() => {
            MoveCam();
            LoadCreatorsPage();
        });
        mn[4].OnClick.AddListener(() => {
            MoveCam();
            LoadLanguagePage();
        });

        // Quit needs no camera move.
        mn[5].OnClick.AddListener(() => {
            Application.Quit();
        });

#endregion



        StartCoroutine(musicPlay());
    }

    void DisableAll() {
        Utils.Modify(allPages, x => x.SetActive(false));
    }

    void LoadLanguagePage() {
        DisableAll();
        language.SetActive(true);
        // Sets the current language without firing onValueChanged, so opening the page does not
        // reset the language.
        languageField.SetValueWithoutNotify(Controls.lang.tint());
    }

    void LoadCreategamePage() {
        DisableAll();
        createGame.SetActive(true);
        // The create page is reset on every visit: placeholder name, training on.
        nameField.text = "Name me";
        training.SetIsOnWithoutNotify(true);
    }

    /// <summary>
    /// Copies load progress into the fill bar each frame until the load is done, then keeps the
    /// header for 1 real-time second, which timeScale does not affect.
    /// </summary>
    static IEnumerator AsyncLoad(AsyncOperation op, Loader ld) {
        ld.loadingHeader.SetActive(true);
        while (!op.isDone) {
            ld.loadProgress.fillAmount = op.progress;
            yield return null;
        }
        yield return new WaitForSecondsRealtime(1);

        ld.loadingHeader.SetActive(false);
    }

    void LoadSettingsPage() {
        DisableAll();
        settings.SetActive(true);
        gameSett.UpdateValues();
    }

    List<Save> saves;
    /// <summary>
    /// Each file starts with a 4-byte length, read with BitConverter in machine byte order, then
    /// that many bytes of UTF-8 JSON descriptor; the rest is scene data. With a length of 120, for
    /// example, dataOffset is 124. Files that throw while being read are skipped. Returns null when
    /// the folder is missing, otherwise the saves newest first.
    /// </summary>
    List<Save> GetSaves() {
        string path = SaveManager.GetSavePath();
        if (!Directory.Exists(path)) return null;

        List<Save> ret = new List<Save>();
        foreach (var x in Directory.EnumerateFiles(path)) {
            DirectoryInfo info = new DirectoryInfo(x);
            Save sv = new Save();
            
            FileStream fs = new FileStream(x, FileMode.Open);
            try {
                fs.Position = 0;

                var buff = new byte[4];
                fs.Read(buff, 0, 4);
                var sz = BitConverter.ToInt32(buff, 0);

                var data = new byte[sz];
                fs.Read(data, 0, data.Length);

                var des = JsonConvert.DeserializeObject<SaveManager.SaveDescriptor>(Encoding.UTF8.GetString(data), Club.Saves.Save.Saver.settings);

                // The file name is cut at its first dot: "my.save.dat" gives "my".
                sv.fileName = info.Name.Split('.')[0];
                sv.fullNamePath = x;
                sv.tex = null;
                sv.date = des.date;
                sv.dataOffset = fs.Position;
                ret.Add(sv);
            } catch (Exception) {
                // Files that cannot be read as a save are not listed.
            } finally {
                fs.Close();
                fs.Dispose();
            }
        }
        return ret.OrderByDescending(x => DateTime.Parse(x.date).ToFileTime()).ToList();
    }

    void LoadGameloadPage() {
        DisableAll();
        loadGame.SetActive(true);
        var lp = loadPref.transform.parent;
        // Starts at 1 to keep the template at child 0.
        for (int i = 1; i < lp.childCount; i++) {
            Destroy(lp.GetChild(i).gameObject);
        }

        if (saves == null)
            return;

        for (int i = 0; i < saves.Count; i++) {
            // A local copy per iteration, so each row's listeners use their own save.
            var sv = saves[i];
            GameObject obj = Instantiate(loadPref.gameObject, lp);
            obj.SetActive(true);
            obj.transform.Find("date").GetComponent<Text>().text = Language.ReadSentence(7200, true) + "\n" + sv.date;
            obj.transform.Find("name").GetComponent<Text>().text = sv.fileName;
            obj.transform.GetChild(0).GetComponent<Rawlabel>().OnClick.AddListener(() => {
                
                SceneSaveData data = new SceneSaveData();
                data.name = sv.fileName;
          
                // Reads from dataOffset to the end of the file: a 1000-byte file with offset 124
                // yields 876 bytes of scene text.
                FileStream fs = new FileStream(sv.fullNamePath, FileMode.Open);
                fs.Position = sv.dataOffset;
                var arr = new byte[fs.Length - sv.dataOffset];
                fs.Read(arr, 0, arr.Length);
                data.data = Encoding.UTF8.GetString(arr);
                fs.Close();
                fs.Dispose();


                SceneData.SetTransferData(150, data);
                LoadGameScene(
                    true,
                    "SampleScene"
                );
            });
            // Deletes the file, removes the entry from saves by struct value equality, and removes
            // the row.
            obj.transform.Find("delete").GetComponent<label>().OnClick.AddListener(() => {
                File.Delete(sv.fullNamePath);
                saves.Remove(sv);
                Destroy(obj);
            });
        }
    }

    void LoadCreatorsPage() {
        DisableAll();
        creators.SetActive(true);
    }

    private SingleCoroutine camMoving;
    void MoveCam() {
        camMoving.StartCoroutine(CameraMoving(stpos, strot, endpos, Quaternion.Euler(endrot), menuRootStPos, menuRootEndPos));
        monitorCanvas.gameObject.SetActive(true);
    }

    void BackCam() {
        source.PlayOneShot(menuBack, 0.6f);
        // Reverse of MoveCam; the monitor canvas is hidden at once rather than at the end of the
        // move.
        camMoving.StartCoroutine(CameraMoving(endpos, Quaternion.Euler(endrot), stpos, strot, menuRootEndPos, menuRootStPos));
        monitorCanvas.SetActive(false);
    }

    private Action onEscape;
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Start adds five handlers, so onEscape is set before Update first runs.
            onEscape();
        }
    }

    void OnApplicationQuit()
    {
        GameSettings.SaveSettings();
    }

    [SerializeField]
    private GameObject initialized;
    void FixedUpdate() {
        // Scale is 1 + (sin(3t) + 1) / 2 × 0.1, which swings between 1 and 1.1, with 1.05 when sin
        // is 0.
        floatingImage.localScale = Vector3.one * (1f + (Mathf.Sin(Time.time * 3f) + 1f) / 2f * 0.1f);
        // Shown while SteamManager.Initialized is false.
        initialized.SetActive(!SteamManager.Initialized); 
    }
    

    IEnumerator CameraMoving(Vector3 stpos, Quaternion strot, Vector3 endpos, Quaternion endrot, Vector3 menuSt, Vector3 menuEnd) {
        // Starts the timer from the camera's current progress along the path, so a move that
        // reverses midway resumes instead of jumping. With the camera halfway and time at 0.6, the
        // timer starts at 0.3 and the move takes 0.3 seconds more.
        float timer = Vector3.Project(cam.transform.position - stpos, (endpos - stpos).normalized).magnitude / (endpos - stpos).magnitude * time;
        while (timer < time) {
            yield return null;
            timer += Time.deltaTime;
            float delta = curve.Evaluate(timer / time);
            cam.transform.position = Vector3.Lerp(stpos, endpos, delta);
            cam.transform.rotation = Quaternion.Lerp(strot, endrot, delta);
            menuRoot.transform.localPosition = Vector3.LerpUnclamped(menuSt, menuEnd, menuCurve.Evaluate(timer / time));
        }

        // Snaps to the exact end, since the last frame's timer can pass time.
        menuRoot.transform.localPosition = menuEnd;
        cam.transform.position = endpos;
        cam.transform.rotation = endrot;
        camMoving.EndCoroutine();
    }

    /// <summary>
    /// Waits 5 seconds, then fades in linearly from 0 to Controls.music over 7 seconds; at 3.5
    /// seconds the volume is half. Each frame reads Controls.music again, so a settings change
    /// during the fade is picked up.
    /// </summary>
    IEnumerator musicPlay() {

        yield return new WaitForSeconds(5);
        
        musicSource.clip = menuMusic;
        musicSource.volume = 0f;
        musicSource.time = 0f;
        musicSource.Play();
        float time = 7f;
        float timer = 0f;
        while (timer < time) {
            yield return null;
            timer += Time.deltaTime;
            musicSource.volume = timer / time * Controls.music;
        }
        musicSource.volume = Controls.music;
    }

    /// <summary>
    /// Only a playing source is updated; before the music starts, musicPlay applies the value
    /// itself.
    /// </summary>
    public void OnSettingsChanged() {
        if (musicSource.isPlaying)
            musicSource.volume = Controls.music;
    }
    
}
