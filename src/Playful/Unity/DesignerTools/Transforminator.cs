/*
 * Moves and rotates the attached object by blending any number of timed instructions, each with a
 * trapezoid velocity profile: ramp up, hold, ramp down. IssueInstruction turns an instruction into
 * an ActiveInstruction with a peak velocity and phase times, and posts a Start event to registered
 * listeners. Each Update, ManagedFixedUpdate advances every active instruction, sums their current
 * velocities into one linear and one angular velocity, posts Update and Stopped events, and
 * removes finished entries. It then applies the summed velocities through the Rigidbody or the
 * local transform, depending on the movement type. After motion stops, a short fix-up window
 * nudges the object toward the accumulated target pose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine.Utility;
using UnityEngine;

namespace Playful.Unity.DesignerTools
{
    /// <summary>
    /// Instructions run in parallel and their velocities add, so two Move instructions active at
    /// once move the object along the sum of both paths.
    /// </summary>
    public class Transforminator : MonoBehaviour
    {
        /// <summary>
        /// NormalPhysics drives Rigidbody velocities in world space; the other two modes write the
        /// local transform directly.
        /// </summary>
        public enum MovementType { NormalPhysics, KinematicPhyics, NonPhysics }

        [SerializeField]
        private MovementType _movementType;
        [SerializeField]
        private Vector3 _centerOfMass = Vector3.zero;

        private bool _fixedUpdateRegistered;

        /// <summary>
        /// Accumulated end pose of all active Move and Rotate instructions, used only by the fix-up
        /// step once velocity drops to zero; the rotation is stored as Euler degrees.
        /// </summary>
        private Vector3 _currentTargetPosition;
        private Vector3 _currentTargetRotation;

        /// <summary>
        /// Listener lists keyed by event type; RegisterForEvents adds a listener to a given type's
        /// list only once.
        /// </summary>
        private Dictionary<TransforminatorInstructionEvent.EventType, List<TransforminatorEventListener>> _eventListeners = new Dictionary<TransforminatorInstructionEvent.EventType, List<TransforminatorEventListener>>();

        /// <summary>
        /// Summed per-tick velocities, rebuilt from zero on every ManagedFixedUpdate call.
        /// </summary>
        private Vector3 _currentVelocity = Vector3.zero;
        private Vector3 _currentAngularVelocity = Vector3.zero;

        private Rigidbody _rigidbody;
        /// <summary>
        /// Seconds of fix-up left after motion stops, reset to 0.5 on every tick that has non-zero
        /// velocity.
        /// </summary>
        private float _positionFixupTimer;
        private float _rotationFixupTimer;

        private readonly List<ActiveInstruction> _activeInstructions = new List<ActiveInstruction>();
        private int _nextInstructionId = 0;

        /// <summary>
        /// Captured in Awake and restored by a Reset instruction.
        /// </summary>
        private Vector3 _initialLocalPosition;
        private Quaternion _initialLocalRotation;

        /// <summary>
        /// Runtime state of one issued instruction; the phase times here decide the velocity that
        /// TickActiveInstruction produces on each tick.
        /// </summary>
        [Serializable]
        public class ActiveInstruction
        {
            public TransforminatorInstruction.InstructionType InstructionType;
            /// <summary>
            /// Negative means the instruction runs until StopInstruction is called; otherwise the
            /// instruction is removed once ActiveTime reaches this value.
            /// </summary>
            public float TotalTime;
            /// <summary>
            /// Length of the constant-velocity plateau between the acceleration and deceleration
            /// ramps.
            /// </summary>
            public float TimeAtFullVelocity;
            public float AccelerationTime;
            public float DecelerationTime;
            /// <summary>
            /// Seconds elapsed since the instruction was issued; StopInstruction can also move it
            /// forward.
            /// </summary>
            public float ActiveTime;
            public Vector3 CurrentDesiredVelocity;
            public Vector3 Distance = Vector3.zero;
            public Vector3 TargetVelocity;
            public int InstructionId;
            public Action<int> InstructionCompleteCb;
            public TransforminatorInstruction OriginalInstruction;
            public override string ToString()
            {
                return $"{InstructionType}<{OriginalInstruction.Name} [{InstructionId}]>({ActiveTime:0.0}s/{TotalTime:0.0}s,Dist:{Distance},Vel:{CurrentDesiredVelocity}/{TargetVelocity},AccTime:{AccelerationTime}s)";
            }
        }

        /// <summary>
        /// One event object is re-initialised for every post, so a listener that keeps the
        /// reference will see its contents overwritten by the next event.
        /// </summary>
        private TransforminatorInstructionEvent _cachedEvent = new TransforminatorInstructionEvent();

        /// <summary>
        /// True for both Rigidbody-related modes.
        /// </summary>
        private bool RequiresCenterOfMass()
        {
            return _movementType != MovementType.NonPhysics;
        }

        /// <summary>
        /// Uses GUILayout, so it has to be called from an OnGUI pass.
        /// </summary>
        public void OnDebugGUI()
        {
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label($"Current Velocity: {_currentVelocity}");
            GUILayout.Label($"Current Angular Velocity: {_currentAngularVelocity}");
            GUILayout.EndVertical();
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label($"Active Instructions");
            for(int i = 0; i < _activeInstructions.Count; i++)
            {
                GUILayout.Label(_activeInstructions[i].ToString());
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Caches the Rigidbody and applies the serialized center of mass. The Rigidbody is only
        /// dereferenced in NormalPhysics paths, so the other modes can run without one.
        /// </summary>
        protected void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
            if (_rigidbody != null)
            {
                _rigidbody.centerOfMass = _centerOfMass;
            }

            _initialLocalPosition = transform.localPosition;
            _initialLocalRotation = transform.localRotation;
        }

        /// <summary>
        /// Completion callbacks fire for every pending instruction before the list is cleared, so
        /// owners that track ids can release them.
        /// </summary>
        private void OnDisable()
        {
            for(int i = 0; i < _activeInstructions.Count; i++)
            {
                if (_activeInstructions[i].InstructionCompleteCb != null)
                {
                    _activeInstructions[i].InstructionCompleteCb(_activeInstructions[i].InstructionId);
                }
            }
            _activeInstructions.Clear();
        }

        public void RegisterForEvents(TransforminatorEventListener listener, params TransforminatorInstructionEvent.EventType[] eventTypes)
        {
            for(int i = 0; i < eventTypes.Length; i++)
            {
                List<TransforminatorEventListener> listeners;
                if (!_eventListeners.TryGetValue(eventTypes[i], out listeners))
                {
                    listeners = new List<TransforminatorEventListener>();
                    _eventListeners.Add(eventTypes[i], listeners);
                }

                if (!listeners.Contains(listener))
                {
                    listeners.Add(listener);
                }
            }
        }

        public void UnregisterForEvents(TransforminatorEventListener listener, params TransforminatorInstructionEvent.EventType[] eventTypes)
        {
            for (int i = 0; i < eventTypes.Length; i++)
            {
                List<TransforminatorEventListener> listeners;
                if (_eventListeners.TryGetValue(eventTypes[i], out listeners))
                {
                    listeners.Remove(listener);
                }
            }
        }

        /// <summary>
        /// Does nothing when no listener ever registered for this event type.
        /// </summary>
        private void PostEvent(TransforminatorInstructionEvent.EventType type, ActiveInstruction activeInstruction)
        {
            List<TransforminatorEventListener> listeners;
            if (_eventListeners.TryGetValue(type, out listeners))
            {
                // Progress is the elapsed fraction of TotalTime; it is 0 for open-ended
                // instructions, whose TotalTime is negative.
                _cachedEvent.Init(activeInstruction.OriginalInstruction, 
                    type,
                    activeInstruction.TotalTime > 0f ? activeInstruction.ActiveTime / activeInstruction.TotalTime : 0f,
                    activeInstruction.InstructionId);

                for (int i = 0; i < listeners.Count; i++)
                {
                    listeners[i].OnInstructionEvent(_cachedEvent);
                }
            }
        }

        /// <summary>
        /// Returns the new instruction id, or -1 for Reset. Example with Time 1 and distance 8: the
        /// plateau lasts 0.6s and each ramp 0.2s, so the peak velocity is 8 / (0.6 + 0.2) = 10, and
        /// the covered area is 10·0.6 + 2·(½·10·0.2) = 8.
        /// </summary>
        public int IssueInstruction(TransforminatorInstruction newInstruction, Action<int> instructionCompleteCb = null)
        {
            // Reset fires every completion callback, snaps back to the initial local pose and
            // posts no event.
            if (newInstruction.Type == TransforminatorInstruction.InstructionType.Reset)
            {
                for(int i = 0; i < _activeInstructions.Count; i++)
                {
                    if (_activeInstructions[i].InstructionCompleteCb != null)
                    {
                        _activeInstructions[i].InstructionCompleteCb(_activeInstructions[i].InstructionId);
                    }
                }
                _activeInstructions.Clear();

                transform.localPosition = _initialLocalPosition;
                transform.localRotation = _initialLocalRotation;
                return -1;
            }

            // The plateau gets 60% of the time; 178 gives each of the two ramps 20%. The ramps
            // together count as one ramp-length at full speed, hence the divisor totalTime +
            // accelAndDecelTime.
            float totalTime = newInstruction.Time * 0.6f;
            Vector3 distance = newInstruction.Distance;
            Transform destinationTransform = newInstruction.DestinationTransform;

            float desiredTotalTime = newInstruction.Time;
            Vector3 targetVelocity = Vector3.zero;
            float accelAndDecelTime = newInstruction.Time * 0.2f;
            switch (newInstruction.Type)
            {
                case TransforminatorInstruction.InstructionType.Move:
                    {
                        Vector3 initialPosition = Vector3.zero;
                        // NormalPhysics measures in world space through the Rigidbody; the other
                        // modes measure in parent-local space.
                        switch (_movementType)
                        {
                            case MovementType.NormalPhysics:
                                initialPosition = _rigidbody.position;
                                break;
                            case MovementType.KinematicPhyics:
                            case MovementType.NonPhysics:
                                initialPosition = transform.localPosition; break;
                        }
                        // With a destination, only the axes in TargetMask are replaced by the
                        // offset to that destination; unmasked axes keep the instruction's own
                        // Distance values.
                        if (destinationTransform != null)
                        {
                            Vector3 convertedPointInParentSpace = destinationTransform.position;
                            switch(_movementType)
                            {
                                case MovementType.NormalPhysics:
                                    break;
                                case MovementType.KinematicPhyics:
                                case MovementType.NonPhysics:
                                    // Converts the world destination into the parent's space so it
                                    // matches localPosition; with no parent, local and world space
                                    // are the same.
                                    convertedPointInParentSpace = transform.parent != null ? transform.parent.InverseTransformPoint(convertedPointInParentSpace) : convertedPointInParentSpace;
                                    break;
                            }
                            if ((newInstruction.TargetMask & TransforminatorInstruction.Axis.X) != 0)
                            {
                                distance.x = convertedPointInParentSpace.x - initialPosition.x;
                            }
                            if ((newInstruction.TargetMask & TransforminatorInstruction.Axis.Y) != 0)
                            {
                                distance.y = convertedPointInParentSpace.y - initialPosition.y;
                            }
                            if ((newInstruction.TargetMask & TransforminatorInstruction.Axis.Z) != 0)
                            {
                                distance.z = convertedPointInParentSpace.z - initialPosition.z;
                            }
                        }

                        // Time of zero or less makes the whole distance one fixedDeltaTime step at
                        // full speed with no ramps; because TotalTime is then zero, the
                        // instruction is removed on its first tick.
                        if (newInstruction.Time > 0f)
                        {
                            targetVelocity = distance / (totalTime + accelAndDecelTime);
                        }
                        else
                        {
                            targetVelocity = distance / Time.fixedDeltaTime;
                            totalTime = Time.fixedDeltaTime;
                            accelAndDecelTime = 0f;
                        }

                        // When a Move is already running, this distance is stacked onto the
                        // existing target rather than measured from the current position, which is
                        // still moving.
                        if (_activeInstructions.Find(i => i.InstructionType == TransforminatorInstruction.InstructionType.Move) != null)
                        {
                            _currentTargetPosition += distance;
                        }
                        else
                        {
                            _currentTargetPosition = initialPosition + distance;
                        }
                        break;
                    }

                case TransforminatorInstruction.InstructionType.Rotate:
                    {
                        Vector3 initialRotation = Vector3.zero;
                        switch (_movementType)
                        {
                            case MovementType.NormalPhysics:
                                // Rotation offsets are plain Euler-degree differences per axis.
                                initialRotation = _rigidbody.rotation.eulerAngles;
                                break;
                            case MovementType.KinematicPhyics:
                                initialRotation = transform.localRotation.eulerAngles;
                                break;
                            case MovementType.NonPhysics:
                                initialRotation = transform.localEulerAngles;
                                break; 
                        }

                        if (destinationTransform != null)
                        {
                            // In the local modes, the world destination rotation is taken into
                            // parent space by removing the parent's rotation.
                            Vector3 destinationLocalEuler = destinationTransform.rotation.eulerAngles;
                            switch (_movementType)
                            {
                                case MovementType.NormalPhysics:
                                    break;
                                case MovementType.KinematicPhyics:
                                    if (transform.parent != null)
                                    {
                                        Transform parent = transform.parent;
                                        destinationLocalEuler = (Quaternion.Inverse(parent.transform.rotation) * Quaternion.Euler(destinationLocalEuler)).eulerAngles;
                                    }
                                    break;
                                case MovementType.NonPhysics:
                                    if (transform.parent != null)
                                    {
                                        Transform parent = transform.parent;
                                        destinationLocalEuler = (Quaternion.Inverse(parent.transform.rotation) * Quaternion.Euler(destinationLocalEuler)).eulerAngles;
                                    }
                                    break;
                            }
                            if ((newInstruction.TargetMask & TransforminatorInstruction.Axis.X) != 0)
                            {
                                distance.x = destinationLocalEuler.x - initialRotation.x;
                            }
                            if ((newInstruction.TargetMask & TransforminatorInstruction.Axis.Y) != 0)
                            {
                                distance.y = destinationLocalEuler.y - initialRotation.y;
                            }
                            if ((newInstruction.TargetMask & TransforminatorInstruction.Axis.Z) != 0)
                            {
                                distance.z = destinationLocalEuler.z - initialRotation.z;
                                // Only Z is wrapped into [-180, 180] so it turns the short way;
                                // for example 350 − 10 = 340 becomes −20.
                                while (distance.z > 180f)
                                {
                                    distance.z -= 360f;
                                }
                                while (distance.z < -180f)
                                {
                                    distance.z += 360f;
                                }
                            }
                        }

                        if (newInstruction.Time > 0f)
                        {
                            targetVelocity = distance / (totalTime + accelAndDecelTime);
                        }
                        else
                        {
                            targetVelocity = distance / Time.fixedDeltaTime;
                            totalTime = Time.fixedDeltaTime;
                            accelAndDecelTime = 0f;
                        }

                        // Rigidbody angular velocity is in radians per second, while the local
                        // modes feed degrees into Quaternion.Euler.
                        if (_movementType == MovementType.NormalPhysics)
                        {
                            targetVelocity *= Mathf.Deg2Rad;
                        }

                        // Same stacking rule as Move, applied to the Euler target.
                        if (_activeInstructions.Find(i => i.InstructionType == TransforminatorInstruction.InstructionType.Rotate) != null)
                        {
                            _currentTargetRotation += distance;
                        }
                        else
                        {
                            _currentTargetRotation = initialRotation + distance;
                        }
                        break;
                    }

                case TransforminatorInstruction.InstructionType.Velocity:
                case TransforminatorInstruction.InstructionType.AngularVelocity:
                    {
                        // For velocity-type instructions, Distance is read as the velocity itself
                        // and no displacement target is recorded.
                        targetVelocity = newInstruction.Distance;
                        distance = Vector3.zero;
                        // Time of zero or less means open-ended: TotalTime −1 keeps the
                        // instruction at full velocity until StopInstruction, with ramps of at
                        // least 0.2s.
                        if (newInstruction.Time <= 0f)
                        {
                            accelAndDecelTime = Mathf.Max(0.2f, newInstruction.VelocityAccelerationTime);
                            totalTime = -1f;
                            desiredTotalTime = -1f;
                        }
                        else
                        {
                            accelAndDecelTime = 0.2f * newInstruction.Time;
                        }
                        break;
                    }
            }

            // Acceleration and deceleration start out equal; StopInstruction can later override
            // the deceleration length.
            _activeInstructions.Add(new ActiveInstruction()
            {
                InstructionType = newInstruction.Type,
                TotalTime = desiredTotalTime,
                Distance = distance,
                TimeAtFullVelocity = totalTime,
                TargetVelocity = targetVelocity,
                AccelerationTime = accelAndDecelTime,
                DecelerationTime = accelAndDecelTime,
                InstructionId = _nextInstructionId,
                InstructionCompleteCb = instructionCompleteCb,
                OriginalInstruction = newInstruction
            });

            // The Start event is posted after the entry is added, so a listener reacting to it
            // already sees the instruction as active.
            PostEvent(TransforminatorInstructionEvent.EventType.Start, _activeInstructions[_activeInstructions.Count - 1]);

            // Ids grow from zero and are never reused.
            return _nextInstructionId++;
        }

        /// <summary>
        /// Forces the deceleration phase on the next tick: ActiveTime jumps ahead by the
        /// deceleration time, the plateau is cut so it ends there, and TotalTime becomes that point
        /// plus the deceleration. A negative overrideStopTime keeps the stored deceleration.
        /// Example: ActiveTime 3, acceleration 0.2, override 0.5 gives ActiveTime 3.5, plateau 3.3
        /// and TotalTime 4. Unknown ids are ignored.
        /// </summary>
        public void StopInstruction(int id, float overrideStopTime)
        {
            for(int i = 0; i < _activeInstructions.Count; i++)
            {
                if (_activeInstructions[i].InstructionId == id)
                {
                    _activeInstructions[i].DecelerationTime = overrideStopTime >= 0f ? overrideStopTime : _activeInstructions[i].DecelerationTime;
                    _activeInstructions[i].ActiveTime += _activeInstructions[i].DecelerationTime;
                    _activeInstructions[i].TimeAtFullVelocity = _activeInstructions[i].ActiveTime - _activeInstructions[i].AccelerationTime;
                    _activeInstructions[i].TotalTime = _activeInstructions[i].ActiveTime + _activeInstructions[i].DecelerationTime;
                    break;
                }
            }
        }

        /// <summary>
        /// The instructions are advanced from Update once per rendered frame.
        /// </summary>
        private void Update()
        {
            ManagedFixedUpdate(Time.deltaTime);
        }

        /// <summary>
        /// The loop runs backwards so that RemoveAt does not skip the entry after a removed one.
        /// </summary>
        public void ManagedFixedUpdate(float deltaTime)
        {
            _currentVelocity = Vector3.zero;
            _currentAngularVelocity = Vector3.zero;

            // Update Active Instructions
            for (int i = _activeInstructions.Count-1; i >= 0; i--)
            {
                TickActiveInstruction(_activeInstructions[i], Time.deltaTime);
                PostEvent(TransforminatorInstructionEvent.EventType.Update, _activeInstructions[i]);
                switch (_activeInstructions[i].InstructionType)
                {
                    case TransforminatorInstruction.InstructionType.Move: _currentVelocity += _activeInstructions[i].CurrentDesiredVelocity; break;
                    case TransforminatorInstruction.InstructionType.Rotate: _currentAngularVelocity += _activeInstructions[i].CurrentDesiredVelocity; break;
                    case TransforminatorInstruction.InstructionType.Velocity:
                        _currentVelocity += _activeInstructions[i].CurrentDesiredVelocity;
                        // While a velocity instruction runs, the target keeps following the
                        // current position, so the fix-up step does not pull the object back once
                        // it stops.
                        _currentTargetPosition = _movementType == MovementType.NormalPhysics ? transform.position : transform.localPosition;
                        break;
                    case TransforminatorInstruction.InstructionType.AngularVelocity:
                        _currentAngularVelocity += _activeInstructions[i].CurrentDesiredVelocity;
                        _currentTargetRotation = transform.eulerAngles;
                        break;
                }

                // Open-ended instructions, with negative TotalTime, are never removed here;
                // removal needs StopInstruction first. Stopped is posted before the callback
                // fires.
                if (_activeInstructions[i].TotalTime >= 0 && _activeInstructions[i].ActiveTime >= _activeInstructions[i].TotalTime)
                {
                    PostEvent(TransforminatorInstructionEvent.EventType.Stopped, _activeInstructions[i]);
                    if (_activeInstructions[i].InstructionCompleteCb != null)
                    {
                        _activeInstructions[i].InstructionCompleteCb(_activeInstructions[i].InstructionId);
                    }
                    _activeInstructions.RemoveAt(i);
                }
            }

            // Update Transform
            switch (_movementType)
            {
                case MovementType.NormalPhysics:
                    ApplyNormalPhysicsMovement(deltaTime); break;
                case MovementType.KinematicPhyics:
                    ApplyKinematicPhysicsMovement(deltaTime); break;
                case MovementType.NonPhysics:
                    ApplyNonPhysicsMovement(deltaTime); break;
            }
        }

        /// <summary>
        /// Velocities are applied while non-zero. For 0.5s afterwards, velocity is zeroed and the
        /// pose is stepped toward the target.
        /// </summary>
        private void ApplyNormalPhysicsMovement(float deltaTime)
        {
            if (_currentVelocity.sqrMagnitude > 0)
            {
                _rigidbody.velocity = _currentVelocity;
                _positionFixupTimer = 0.5f;
            }
            else if (_positionFixupTimer > 0f)
            {
                _positionFixupTimer -= deltaTime;
                _rigidbody.velocity = Vector3.zero;
                // MoveTowards is capped at deltaTime per call, so the fix-up closes about 1 unit
                // per second, at most about 0.5 units in total.
                _rigidbody.MovePosition(Vector3.MoveTowards(_rigidbody.position, _currentTargetPosition, deltaTime));
            }

            if (_currentAngularVelocity.sqrMagnitude > 0)
            {
                _rigidbody.angularVelocity = _currentAngularVelocity;
                _rotationFixupTimer = 0.5f;
            }
            else if (_rotationFixupTimer > 0f)
            {
                _rotationFixupTimer -= deltaTime;
                _rigidbody.angularVelocity = Vector3.zero;
                // RotateTowards is capped at deltaTime degrees per call, so the fix-up corrects
                // about 1 degree per second.
                _rigidbody.MoveRotation(Quaternion.RotateTowards(_rigidbody.rotation, Quaternion.Euler(_currentTargetRotation), deltaTime));
            }
        }

        /// <summary>
        /// Same sequence as the physics mode, but in local transform space.
        /// </summary>
        private void ApplyKinematicPhysicsMovement(float deltaTime)
        {
            if (_currentVelocity.sqrMagnitude > 0)
            {
                transform.localPosition += _currentVelocity * deltaTime;
                _positionFixupTimer = 0.5f;
            }
            else if (_positionFixupTimer > 0f)
            {
                _positionFixupTimer -= deltaTime;
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, _currentTargetPosition, deltaTime);
            }

            if (_currentAngularVelocity.sqrMagnitude > 0)
            {
                Quaternion rotatedComponents = transform.localRotation * Quaternion.Euler(_currentAngularVelocity * deltaTime);
                // Normalizing keeps the quaternion unit length as small per-frame rotations are
                // multiplied in.
                transform.localRotation = rotatedComponents.Normalized();
                _rotationFixupTimer = 0.5f;
            }
            else if (_rotationFixupTimer > 0f)
            {
                _rotationFixupTimer -= deltaTime;
                Quaternion targetRotation = Quaternion.RotateTowards(transform.localRotation, Quaternion.Euler(_currentTargetRotation), deltaTime);
                transform.localRotation = targetRotation.Normalized();
            }
        }

        private void ApplyNonPhysicsMovement(float deltaTime)
        {
            if (_currentVelocity.sqrMagnitude > 0)
            {
                transform.localPosition += _currentVelocity * deltaTime;
                _positionFixupTimer = 0.5f;
            }
            else if (_positionFixupTimer > 0f)
            {
                _positionFixupTimer -= deltaTime;
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, _currentTargetPosition, deltaTime);
            }

            if (_currentAngularVelocity.sqrMagnitude > 0)
            {
                // Right-multiplying applies the angular step about the object's own local axes.
                transform.localRotation = transform.localRotation * Quaternion.Euler(_currentAngularVelocity * deltaTime);
                _rotationFixupTimer = 0.5f;
            }
            else if (_rotationFixupTimer > 0f)
            {
                _rotationFixupTimer -= deltaTime;
                transform.localRotation = Quaternion.RotateTowards(transform.localRotation, Quaternion.Euler(_currentTargetRotation), deltaTime);
            }
        }

        /// <summary>
        /// Produces the velocity for the current phase: a linear ramp up, then the plateau
        /// (open-ended instructions stay here), then a linear ramp down. Lerp clamps its factor, so
        /// after the ramp ends the velocity stays at zero.
        /// </summary>
        private void TickActiveInstruction(ActiveInstruction instruction, float dt)
        {
            instruction.ActiveTime += dt;
            if (instruction.ActiveTime <= instruction.AccelerationTime)
            {
                instruction.CurrentDesiredVelocity = Vector3.Lerp(Vector3.zero, instruction.TargetVelocity, instruction.ActiveTime / instruction.AccelerationTime);
            }
            else if (instruction.TotalTime < 0f || instruction.ActiveTime <= instruction.TimeAtFullVelocity + instruction.AccelerationTime)
            {
                instruction.CurrentDesiredVelocity = instruction.TargetVelocity;
            }
            else
            {
                // Using at least dt avoids dividing by a zero deceleration time; the decelerating
                // velocity then drops to zero within one step.
                float timeForDecel = Mathf.Max(instruction.DecelerationTime, dt);
                instruction.CurrentDesiredVelocity = Vector3.Lerp(instruction.TargetVelocity, Vector3.zero, (instruction.ActiveTime - instruction.TimeAtFullVelocity - instruction.AccelerationTime) / timeForDecel);
            }
        }

        /// <summary>
        /// Draws the serialized center of mass in world space while the object is selected.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.TransformPoint(_centerOfMass), 0.1f);
        }
    }
}
