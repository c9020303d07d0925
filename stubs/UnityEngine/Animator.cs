// Stand-in for UnityEngine.Animator: keeps the parameters that are set and the state that is played; it runs no clips.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, AnimatorControllerParameter> _parameters = new Dictionary<int, AnimatorControllerParameter>();
        readonly Dictionary<int, AnimatorStateInfo> _states = new Dictionary<int, AnimatorStateInfo>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1f;

        public bool applyRootMotion { get; set; }

        public AnimatorControllerParameter[] parameters { get { return new List<AnimatorControllerParameter>(_parameters.Values).ToArray(); } }

        public int parameterCount { get { return _parameters.Count; } }

        public static int StringToHash(string name)
        {
            // CRC-32 of the name, as a stable hash of the parameter or state name.
            uint crc = 0xFFFFFFFF;
            foreach (char ch in name)
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        AnimatorControllerParameter Param(int id, string name, AnimatorControllerParameterType type)
        {
            if (!_parameters.TryGetValue(id, out var p))
            {
                p = new AnimatorControllerParameter { name = name ?? id.ToString(), nameHash = id, type = type };
                _parameters[id] = p;
            }
            return p;
        }

        AnimatorControllerParameter Find(int id) { _parameters.TryGetValue(id, out var p); return p; }

        public void SetTrigger(string name) { Param(StringToHash(name), name, AnimatorControllerParameterType.Trigger).defaultBool = true; }
        public void SetTrigger(int id) { Param(id, null, AnimatorControllerParameterType.Trigger).defaultBool = true; }
        public void ResetTrigger(string name) { Param(StringToHash(name), name, AnimatorControllerParameterType.Trigger).defaultBool = false; }
        public void ResetTrigger(int id) { Param(id, null, AnimatorControllerParameterType.Trigger).defaultBool = false; }
        public void SetBool(string name, bool value) { Param(StringToHash(name), name, AnimatorControllerParameterType.Bool).defaultBool = value; }
        public void SetBool(int id, bool value) { Param(id, null, AnimatorControllerParameterType.Bool).defaultBool = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { var p = Find(id); return p != null && p.defaultBool; }
        public void SetFloat(string name, float value) { Param(StringToHash(name), name, AnimatorControllerParameterType.Float).defaultFloat = value; }
        public void SetFloat(int id, float value) { Param(id, null, AnimatorControllerParameterType.Float).defaultFloat = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { var p = Find(id); return p != null ? p.defaultFloat : 0f; }
        public void SetInteger(string name, int value) { Param(StringToHash(name), name, AnimatorControllerParameterType.Int).defaultInt = value; }
        public void SetInteger(int id, int value) { Param(id, null, AnimatorControllerParameterType.Int).defaultInt = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { var p = Find(id); return p != null ? p.defaultInt : 0; }

        public void Play(string stateName) { Play(StringToHash(stateName), 0, 0f); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, 0, 0f); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            _states[layer < 0 ? 0 : layer] = new AnimatorStateInfo(stateNameHash, normalizedTime < 0f || float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            _states.TryGetValue(layerIndex, out var info);
            return info;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }

        public T GetBehaviour<T>() where T : StateMachineBehaviour { return null; }

        public void Update(float deltaTime) { }
    }
}
