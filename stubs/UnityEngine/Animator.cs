// Stand-in for UnityEngine.Animator (Unity engine): holds the parameters and the state played on each layer; no clips run.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float stateLength;
        internal float time;

        public int shortNameHash { get { return hash; } }
        public int fullPathHash { get { return hash; } }
        public int nameHash { get { return hash; } }
        public float length { get { return stateLength; } }
        public float normalizedTime { get { return stateLength > 0f ? time / stateLength : 0f; } }
        public float speed { get { return 1f; } }
        public bool loop { get { return false; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == hash; }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        private Dictionary<int, object> values = new Dictionary<int, object>();
        private List<AnimatorControllerParameter> declared = new List<AnimatorControllerParameter>();
        private Dictionary<int, AnimatorStateInfo> current = new Dictionary<int, AnimatorStateInfo>();
        private Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        internal override Object MemberwiseCloneObject()
        {
            var copy = (Animator)base.MemberwiseCloneObject();
            copy.values = new Dictionary<int, object>(values);
            copy.declared = new List<AnimatorControllerParameter>(declared);
            copy.current = new Dictionary<int, AnimatorStateInfo>(current);
            copy.layerWeights = new Dictionary<int, float>(layerWeights);
            return copy;
        }

        public float speed = 1f;
        public bool applyRootMotion;
        public RuntimeAnimatorController runtimeAnimatorController;

        /// <summary>The controller's layers: the base layer unless a host declares more.</summary>
        public int layerCount { get; set; } = 1;

        /// <summary>The controller's parameters, as declared by the host (AddParameter).</summary>
        public AnimatorControllerParameter[] parameters { get { return declared.ToArray(); } }

        public int parameterCount { get { return declared.Count; } }

        /// <summary>Declares a parameter, as the controller asset would.</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            if (declared.All(p => p.name != name)) declared.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        // Unity hashes state and parameter names with CRC-32; the same text gives the same number.
        public static int StringToHash(string name)
        {
            if (name == null) return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        private T Get<T>(int id, T fallback) { object v; return values.TryGetValue(id, out v) && v is T t ? t : fallback; }

        /// <summary>
        /// Any name or id is stored here, declared or not, and the getters read it back; Unity
        /// warns when the controller lacks the parameter and keeps no value for it.
        /// </summary>
        public void SetFloat(string name, float value) { values[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { values[id] = value; }
        public float GetFloat(string name) { return Get(StringToHash(name), 0f); }
        public float GetFloat(int id) { return Get(id, 0f); }
        public void SetInteger(string name, int value) { values[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { values[id] = value; }
        public int GetInteger(string name) { return Get(StringToHash(name), 0); }
        public int GetInteger(int id) { return Get(id, 0); }
        public void SetBool(string name, bool value) { values[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { values[id] = value; }
        public bool GetBool(string name) { return Get(StringToHash(name), false); }
        public bool GetBool(int id) { return Get(id, false); }
        /// <summary>
        /// A trigger stays true here until ResetTrigger or Rebind; in Unity, a transition that
        /// fires on a trigger also clears it.
        /// </summary>
        public void SetTrigger(string name) { values[StringToHash(name)] = true; }
        public void SetTrigger(int id) { values[id] = true; }
        public void ResetTrigger(string name) { values[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { values[id] = false; }

        public void Play(string stateName) { Play(StringToHash(stateName), 0, 0f); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, 0, 0f); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            // normalizedTime is ignored here: the state starts with time and length 0, so its
            // normalizedTime reads 0. Unity starts the state at the given point, and in Unity a
            // layer of -1 does not mean the base layer.
            current[layer] = new AnimatorStateInfo { hash = stateNameHash };
        }

        /// <summary>
        /// transitionDuration is ignored here: the state switches at once, with no blend as in
        /// Unity.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer) { Play(stateNameHash, layer); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) { Play(stateNameHash, layer, normalizedTime); }

        /// <summary>A state is known once it has been played on that layer.</summary>
        public bool HasState(int layerIndex, int stateID)
        {
            AnimatorStateInfo info;
            return current.TryGetValue(layerIndex, out info) && info.hash == stateID;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info;
            return current.TryGetValue(layerIndex, out info) ? info : new AnimatorStateInfo();
        }

        public float GetLayerWeight(int layerIndex) { float w; return layerWeights.TryGetValue(layerIndex, out w) ? w : (layerIndex == 0 ? 1f : 0f); }
        public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }

        public void Rebind() { values.Clear(); current.Clear(); }
        /// <summary>
        /// No time passes here: states, triggers and normalizedTime stay as they are, while Unity
        /// advances the controller by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }
}
