// Stand-in for UnityEngine's Animator and AnimationClip (Unity is not on this machine): an animator
// holds the parameters it is given; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        internal readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        // FNV-1a of the name: the same name always gives the same id.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        // A trigger stays set until a state machine would consume it; there is none here.
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => parameters[id] = value;
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;

        // Puts the animator back to its initial state, parameters included.
        public void Rebind() => parameters.Clear();
    }

    public class AnimationClip : Object
    {
        [field: SerializeField] public float length { get; set; }

        // The clip's curves are art that is not here, so sampling moves nothing.
        public void SampleAnimation(GameObject go, float time) { }
    }
}
