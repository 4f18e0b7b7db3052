using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Saver = Club.Saves.Save.Saver;

namespace Club.Saves
{
    /// <summary>
    /// Starts the game scene from the save the menu handed over and writes it back. A save file is
    /// a 4-byte length, that many bytes of SaveDescriptor as UTF-8 JSON, then the game data as
    /// UTF-8 JSON to the end. Owners outside any Save object are kept by type, in scene order;
    /// each Save object is kept with its item id, code and pose, its owners in hierarchy order.
    /// </summary>
    public class SaveManager : MonoBehaviour
    {
        public class SaveDescriptor
        {
            public string date;
        }

        class Data
        {
            public Dictionary<string, List<JObject>> owners = new Dictionary<string, List<JObject>>();
            public List<ItemData> items = new List<ItemData>();
        }

        class ItemData
        {
            public ushort code;
            public int id;
            public Vector3 position;
            public Quaternion rotation;
            public List<JObject> owners;
        }

        string saveName;
        bool begun;

        public static string GetSavePath() => Directory.GetParent(Application.dataPath).FullName + "/Saves";

        public Save GetObjectByIdCode(ushort code) => code == 0 ? null : FindObjectsOfType<Save>(true).FirstOrDefault(x => x.code == code);

        static IEnumerable<IGrouping<string, Saver>> SceneOwners() => FindObjectsOfType<MonoBehaviour>(true)
            .Where(x => x is ISaveable s && s.saver != null && x.GetComponentInParent<Save>(true) == null)
            .GroupBy(x => x.GetType().FullName, x => ((ISaveable)x).saver);

        /// <summary>
        /// Owners of a Save object, inactive ones included; null where one has not woken yet.
        /// </summary>
        static Saver[] OwnersOf(Save sv) => sv.GetComponentsInChildren<ISaveable>(true)
            .Where(x => ((Component)x).GetComponentInParent<Save>(true) == sv).Select(x => x.saver).ToArray();

        /// <summary>
        /// Runs after every Awake, so each owner has its Saver. A new game raises OnNewSave; a loaded
        /// one replaces the Save objects of the scene with the saved ones, restores every owner and
        /// raises OnLoaded; both end with OnAllLoaded. Owners the save has no data for get
        /// OnNewSave. Save objects made after this start as new ones (BeginNew).
        /// </summary>
        void Start() {
            var handed = SceneData.GetTransferData<SceneSaveData>(150);
            saveName = handed.name;
            var data = handed.data == null ? null : JsonConvert.DeserializeObject<Data>(handed.data, Saver.settings);
            var owners = new List<(Saver saver, JObject data)>();
            foreach (var g in SceneOwners()) {
                List<JObject> saved = null;
                data?.owners.TryGetValue(g.Key, out saved);
                owners.AddRange(g.Select((x, i) => (x, saved?.ElementAtOrDefault(i))));
            }
            var scene = FindObjectsOfType<Save>(true);
            foreach (var sv in scene)
                sv.begun = true;
            if (data == null) {
                foreach (var sv in scene)
                    owners.AddRange(OwnersOf(sv).Where(x => x != null).Select(x => (x, (JObject)null)));
            } else {
                foreach (var sv in scene)
                    Destroy(sv.gameObject);
                var gl = Sing<GlobalLoader>.get;
                foreach (var it in data.items) {
                    var itm = gl.CreateItem(it.id);
                    if (itm == null) continue;
                    var sv = itm.GetComponent<Save>();
                    sv.code = it.code;
                    sv.begun = true;
                    itm.transform.position = it.position;
                    itm.transform.rotation = it.rotation;
                    owners.AddRange(OwnersOf(sv).Select((o, i) => (o, it.owners.ElementAtOrDefault(i))).Where(x => x.o != null));
                }
            }
            owners.ForEach(x => x.saver.Read(x.data));
            owners.ForEach(x => { if (x.data != null) x.saver.Loaded(); });
            owners.ForEach(x => x.saver.AllLoaded());
            begun = true;
        }

        /// <summary>
        /// The owners of a Save object made during play get OnNewSave and then OnAllLoaded, once.
        /// </summary>
        internal void BeginNew(Save sv) {
            if (!begun || sv.begun) return;
            sv.begun = true;
            var owners = OwnersOf(sv).Where(x => x != null).ToList();
            owners.ForEach(x => x.Read(null));
            owners.ForEach(x => x.AllLoaded());
        }

        /// <summary>
        /// Codes are given before any OnSave, so owners can store the codes of the objects they
        /// refer to.
        /// </summary>
        public void Save() {
            var objs = FindObjectsOfType<Save>(true);
            int next = objs.Aggregate(0, (m, x) => Math.Max(m, x.code));
            foreach (var x in objs)
                if (x.code == 0) x.code = (ushort)++next;

            var data = new Data();
            foreach (var g in SceneOwners())
                data.owners[g.Key] = g.Select(x => x.Write()).ToList();
            data.items = objs.Select(x => new ItemData {
                code = x.code,
                // A part fitted into another has no Item; its TechnicItem keeps the id.
                id = x.TryGetComponent(out Item item) ? item.getId : x.GetComponent<TechnicItem>().id,
                position = x.transform.position,
                rotation = x.transform.rotation,
                owners = OwnersOf(x).Select(o => o?.Write()).ToList()
            }).ToList();

            var head = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SaveDescriptor { date = DateTime.Now.ToString() }, Saver.settings));
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, Saver.settings));
            Directory.CreateDirectory(GetSavePath());
            File.WriteAllBytes(GetSavePath() + "/" + saveName + ".sav", BitConverter.GetBytes(head.Length).Concat(head).Concat(body).ToArray());
        }
    }
}
