/*
 * Drives per-frame tweens. Each static factory builds a TweenInstance and adds it to the
 * GenericTween ticker that EnsureComponent returns for the required object, and that ticker's
 * Update advances every instance it tracks. Each frame, progress grows by the frame delta (scaled
 * or system time) times 1/duration and is clamped to 1. It is then optionally remapped by
 * ProgressConverter and passed to the callback. An instance finishes when it is canceled, when its
 * progress reaches 1, or when its required object is destroyed, and the ticker drops it at the
 * start of the next Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GenericTween : MonoBehaviour {
    #region Internal classes
    /// <summary>
    /// Holds one tween's state. Progress is the raw 0..1 value that the ticker accumulates, while
    /// the callback receives the converted value.
    /// </summary>
    public class TweenInstance {
        public TweenInstance(TweenCallback callback, Component requiredObject,
                             float duration, bool useSystemTime) {
            Callback = callback;
            RequiredObject = requiredObject;
            // Stored as a rate so each tick only multiplies the delta. Duration 2 gives 0.5, so at
            // 60 frames per second progress rises about 0.0083 per frame and reaches 1 after about
            // 120 frames. Duration 0 gives an infinite rate, so the first tick with a positive
            // delta clamps progress straight to 1.
            TimeScale = 1.0f / duration;
            UseSystemTime = useSystemTime;
        }
        public TweenCallback Callback { get; protected set; }
        public TweenProgressConverterCallback ProgressConverter {
            get; set;
        }
        public float Progress = 0.0f;
        public Component RequiredObject { get; private set; }
        public float TimeScale { get; private set; }
        public Action OnComplete = null;
        public bool IsCanceled { get; set; }
        /// <summary>
        /// Comparing a Component to null uses Unity's overloaded equality, so a destroyed required
        /// object also ends the tween.
        /// </summary>
        public bool IsComplete {
            get {
                return (IsCanceled || Progress >= 1.0f ||
                        RequiredObject == null);
            }
        }
        public bool UseSystemTime { get; private set; }
    }

    public class TweenBoolInstance : TweenInstance {
        // Tween calls will end when the TweenBoolCallback returns false.
        // This removes the need to track a different object solely for
        // its existence.
        // This should only be used when the callback returns bool.
        public TweenBoolInstance(TweenBoolCallback callback,
                                 Component requiredObject, float duration,
                                 bool useSystemTime)
            : base(null, requiredObject, duration, useSystemTime) {
            this._boolCallback = callback;
            // The wrapper stands in as the base Callback. A false return sets IsCanceled, so the
            // ticker sees IsComplete right after the call and fires OnComplete in that same frame.
            Callback = DoCallback;
        }

        void DoCallback(float progress) {
            if (_boolCallback(progress) == false) {
                IsCanceled = true;
            }
        }
        private TweenBoolCallback _boolCallback;
    }
    #endregion

    #region Public enumerations and delegates
    // This callback will be called repeatedly (once per frame update)
    // with progress values from 0.0 to 1.0.  With a duration of 1.0
    // seconds, progress goes from 0.0 to 1.0 over 1.0 seconds.
    // With a duration of 4.0, over 4.0 seconds.
    public delegate void TweenCallback(float ratio);
    
    // This executes identically to the TweenCallback delegate,
    // except you may return 'false' to cancel the Tween invocations.
    public delegate bool TweenBoolCallback(float ratio);
                                       
    // By default, progress from 0.0 to 1.0 represents the life of the tween.
    // This callback allows for that to be converted into a custom mapping.
    // See TweenInstance.ProgressConverter and HelperFunctions.CalculateSineLerpProgress.
    public delegate float TweenProgressConverterCallback(float ratio);
    #endregion

    void Update() {
        for (int i = 0; i < _tweens.Count; ) {
            TweenInstance instance = _tweens[i];
            // Finished instances are removed before they tick. i stays the same after RemoveAt
            // because the next item shifts into slot i.
            if (instance.IsComplete) {
                _tweens.RemoveAt(i);
                continue;
            } else {
                // The index moves on before the callback runs, so an exception below still lets
                // the loop reach the next tween.
                i += 1;
            }
            try {
                float dt = instance.UseSystemTime ?
                           Game.SystemDeltaTime : Time.deltaTime;
                // Clamped at 1 so the last callback gets exactly the end value even when the frame
                // delta overshoots.
                instance.Progress = Mathf.Min(
                    1.0f, instance.Progress + (dt * instance.TimeScale));
                float progress = (instance.ProgressConverter != null) ?
                    instance.ProgressConverter(instance.Progress) :
                    instance.Progress;
                instance.Callback(progress);
                // Checked after the callback, so OnComplete runs once, in the finishing frame. An
                // instance canceled from outside is removed on the next frame without OnComplete.
                if (instance.IsComplete && instance.OnComplete != null) {
                    instance.OnComplete();
                }
            } catch (Exception e) {
                // An exception from one tween is logged, and the remaining tweens still tick this
                // frame.
                Playful.Unity.Debug.DebugPlayful.LogException(e);
            }
        }
    }

    public static TweenInstance Create(Component requiredObject,
                                       TweenCallback callback,
                                       float duration,
                                       bool useSystemTime = false) {
        TweenInstance instance = new TweenInstance(callback, requiredObject,
                                                   duration, useSystemTime);
        // The list lives on the ticker for requiredObject's GameObject, so the tween advances only
        // while Unity updates that component.
        GenericTween ticker = requiredObject.EnsureComponent<GenericTween>();
        ticker._tweens.Add(instance);
        return instance;
    }

    public static TweenInstance CreateWithBool(
        Component requiredObject, TweenBoolCallback callback,
        float duration, bool useSystemTime = false) {
        TweenBoolInstance instance = new TweenBoolInstance(callback, requiredObject,
                                                           duration, useSystemTime);
        GenericTween ticker = requiredObject.EnsureComponent<GenericTween>();
        ticker._tweens.Add(instance);
        return instance;
    }

    public static TweenInstance MoveTo(Transform target, Vector3 position,
                                       float duration, bool sineLerp = false,
                                       bool useSystemTime = false) {
        // The start position is read when MoveTo is called, not on the first tick, so any move
        // made in between is overwritten by the lerp.
        var initialPosition = target.position;
        var instance = Create(target, (float ratio) => {
            target.position = Vector3.Lerp(initialPosition, position, ratio);
        }, duration, useSystemTime);
        if (sineLerp) {
            instance.ProgressConverter = HelperFunctions.CalculateSineLerpProgress;
        }
        return instance;
    }

    public static TweenInstance RotateTo(Transform target,
                                         Quaternion rotation,
                                         float duration,
                                         bool sineLerp = false,
                                         bool useSystemTime = false) {
        // As with MoveTo, the start rotation is captured at call time. Quaternion.Lerp clamps the
        // ratio to 0..1.
        var initialRotation = target.rotation;
        var instance = Create(target, (float ratio) => {
            target.rotation = Quaternion.Lerp(initialRotation, rotation, ratio);
        }, duration, useSystemTime);
        if (sineLerp) {
            instance.ProgressConverter = HelperFunctions.CalculateSineLerpProgress;
        }
        return instance;
    }

    // If scaleReceiver is null, the target.localScale will be directly adjusted
    // Otherwise, this target's scale object will be passed into scaleReceiver each frame
    public static TweenInstance ScaleTo(Transform target,
                                        Vector3 initialScale,
                                        Vector3 targetScale,
                                        Action<Vector3> scaleReceiver,
                                        float duration,
                                        bool sineLerp = false,
                                        bool useSystemTime = false) {
        // When a scaleReceiver is given, the computed scale is only passed to it, and
        // target.localScale is left untouched.
        TweenInstance instance = Create(target, (float ratio) => {
            Vector3 scale = Vector3.Lerp(initialScale, targetScale, ratio);
            if (scaleReceiver != null) {
                scaleReceiver(scale);
            } else {
                target.localScale = scale;
            }
        }, duration, useSystemTime);
        instance.ProgressConverter = HelperFunctions.CalculateSineLerpProgress;
        return instance;
    }

    // This is just a convenience method.
    public static TweenInstance ScaleTo(Transform target,
                                        Vector3 scale,
                                        float duration,
                                        bool sineLerp = false,
                                        bool useSystemTime = false) {
        // Starts from the current localScale and writes localScale directly, because the receiver
        // is null.
        return ScaleTo(target, target.localScale, scale,
                       null, duration, sineLerp, useSystemTime);
    }

    // Internal memory
    private List<TweenInstance> _tweens = new List<TweenInstance>();
}
