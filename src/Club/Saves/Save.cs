using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Club.Saves
{
    /// <summary>
    /// Marks an object that is saved as a whole and can be found again by its code after a load.
    /// SaveManager gives a code to each one without one when it saves.
    /// </summary>
    public class Save : MonoBehaviour
    {
        /// <summary>
        /// 0 means none yet. Not serialized, so a copy of the object does not share the code.
        /// </summary>
        [NonSerialized] public ushort code;

        /// <summary>
        /// Set once SaveManager has given its owners their start, from the save or as new.
        /// </summary>
        [NonSerialized] internal bool begun;

        /// <summary>
        /// An object made during play, and not restored from the save, starts as a new one.
        /// </summary>
        void Start() => Sing<SaveManager>.get?.BeginNew(this);

        /// <summary>
        /// The saved part of one owner: its JsonProperty members, with events around saving and
        /// loading them.
        /// </summary>
        public class Saver
        {
            public static JsonSerializerSettings settings = new JsonSerializerSettings {
                // Values held as object or a base type come back as what they were.
                TypeNameHandling = TypeNameHandling.Auto,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ContractResolver = new EngineStructs()
            };

            readonly ISaveable owner;

            public event Action OnSave = () => { };
            public event Action OnLoaded = () => { };
            public event Action OnNewSave = () => { };
            public event Action OnAllLoaded = () => { };

            public Saver(ISaveable owner) {
                this.owner = owner;
            }

            internal JObject Write() {
                OnSave();
                return JObject.FromObject(owner, JsonSerializer.Create(settings));
            }

            /// <summary>
            /// Without data this is a new game for the owner.
            /// </summary>
            internal void Read(JObject data) {
                if (data == null) OnNewSave();
                else JsonSerializer.Create(settings).Populate(data.CreateReader(), owner);
            }

            internal void Loaded() => OnLoaded();
            internal void AllLoaded() => OnAllLoaded();

            /// <summary>
            /// Engine structs are written as their public fields only; their computed properties
            /// (normalized, magnitude...) would loop or repeat the data.
            /// </summary>
            class EngineStructs : DefaultContractResolver
            {
                protected override List<MemberInfo> GetSerializableMembers(Type type) {
                    var fields = type.IsValueType && type.Namespace == "UnityEngine" ? type.GetFields(BindingFlags.Public | BindingFlags.Instance) : new FieldInfo[0];
                    return fields.Length > 0 ? fields.ToList<MemberInfo>() : base.GetSerializableMembers(type);
                }
            }
        }
    }
}
