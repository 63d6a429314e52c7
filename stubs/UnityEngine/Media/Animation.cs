// Stand-in for Unity's animation (Animator, its state info, controllers, state machine behaviours), written for this project: it keeps its state and draws/plays/simulates nothing.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }

    public class Avatar : Object { }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    /// <summary>An animator controller asset; its states and clips are not rebuilt.</summary>
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    /// <summary>The state an Animator is in: its hashes and how far it has played.</summary>
    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }
    }

    /// <summary>
    /// Keeps the parameters (by hash; names are hashed) and the current state set by Play/CrossFade,
    /// whose normalized time runs on Time (one second per loop, as no clips are known).
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        readonly HashSet<int> _knownStates = new HashSet<int>();
        int _stateHash, _fullPathHash;
        float _stateStart, _stateOffset, _manualTime;

        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        public bool applyRootMotion;
        public AnimatorCullingMode cullingMode;
        public bool fireEvents = true;
        public bool logWarnings = true;

        /// <summary>Ready when enabled on an active object.</summary>
        public bool isInitialized { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

        /// <summary>Unity's name hash (CRC-32 of the UTF-8 name).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }
        public void SetFloat(int id, float value) { _floats[id] = value; }
        public float GetFloat(int id) { float v; return _floats.TryGetValue(id, out v) ? v : 0f; }
        public void SetInteger(int id, int value) { _ints[id] = value; }

        public void SetBool(string name, bool value) { _bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { _bools[id] = value; }

        /// <summary>A trigger is a bool that stays set until reset.</summary>
        public void SetTrigger(string name) { _bools[StringToHash(name)] = true; }
        public void SetTrigger(int id) { _bools[id] = true; }
        public void ResetTrigger(string name) { _bools[StringToHash(name)] = false; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime, stateName); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateNameHash, layer, normalizedTime, null); }

        void Play(int hash, int layer, float normalizedTime, string name)
        {
            bool same = hash == _stateHash;
            _stateHash = hash;
            _fullPathHash = name != null ? StringToHash("Base Layer." + name) : hash;
            _knownStates.Add(hash);
            if (!float.IsNegativeInfinity(normalizedTime)) Restart(normalizedTime);
            else if (!same) Restart(0f);
        }

        void Restart(float normalizedTime)
        {
            _stateStart = Time.time;
            _manualTime = 0f;
            _stateOffset = normalizedTime;
        }

        /// <summary>True for a state this animator has been told to play (the controller's states are not known).</summary>
        public bool HasState(int layerIndex, int stateID) { return _knownStates.Contains(stateID); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo
            {
                shortNameHash = _stateHash,
                fullPathHash = _fullPathHash,
                normalizedTime = _stateOffset + ((Time.time - _stateStart) + _manualTime) * speed,
                length = 1f,
                speed = speed,
                loop = true
            };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }

        /// <summary>Steps the animator by hand: the state's time moves on by deltaTime.</summary>
        public void Update(float deltaTime) { _manualTime += deltaTime; }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { }
    }

    /// <summary>Script on an animator state; the callbacks are there to override.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
