/*
 * Deactivates a game object when the main camera is farther away than its range and reactivates it
 * when the camera comes back, fading its renderers through MaterialFadeUtility. At Start, static
 * objects are handed to GlobalLod and receive a cell. Objects flagged dynamic, or carrying
 * NPCElement or Carryable, instead go into a static list, are checked every LongRangeCheckStep
 * DelayedWork steps, and are also checked once after the first frame ends. SetActive and
 * FadeToActive run one fade at a time. OnEnable and OnDisable watch for other code toggling the
 * object and, if it keeps fighting this component, hand the object to GlobalLod.
 */
using Playful.SuperLucky.Utilities;
using Playful.Unity.Debug;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DisableOutsideOfLongRange : MonoBehaviour
{
    public enum Importance
    {
        Default,
        Low,
        High
    }

    /// <summary>
    /// These are squared distances of 60 and 120 units. Start uses the first for Default importance
    /// and the second for both Low and High.
    /// </summary>
    public const float   DefaultLongRangeSquared = 60 * 60;
    public const float   ImportantLongRangeSquared = 120 * 120;
    public const int     LongRangeCheckStep = 30;
    /// <summary>
    /// Only dynamic instances are listed here, and OnDestroy removes them.
    /// </summary>
    private static      List<DisableOutsideOfLongRange> _dynamicDisablers = new List<DisableOutsideOfLongRange>();
    private static Camera _main;
    [HideInInspector]
    public float       Range = 90;
    private float      _range = DefaultLongRangeSquared;
    /// <summary>
    /// Starts at int.MinValue so the previous-frame test in OnEnable cannot match before the first
    /// enable.
    /// </summary>
    private int _lastEnableFrame = int.MinValue;
    [SerializeField, Tooltip("Whether this thing moves outside of its initial area.")]
    private bool _isDynamic;

    [SerializeField, Tooltip("How far away relative to the default that this thing should be enabled.")]
    private Importance _importance;

    private List<Renderer> _renderersToFade = new List<Renderer>();
    private bool _disabled;
    private bool _underExternalControl;
    private Coroutine _transitionToActiveCoroutine;
    private Coroutine _transitionToInactiveCoroutine;
    /// <summary>
    /// True from Start until Initialize runs. It is never cleared on the GlobalLod path, so polling
    /// checks return early there.
    /// </summary>
    private  bool _waitForInitialCheck;
    /// <summary>
    /// Set only when GlobalLod took the object, and while it is set LongRangeCheck refuses to run.
    /// </summary>
    private GlobalLod.Cell _assignedCell;

    /// <summary>
    /// Called after the camera jumps, so dynamic objects pop in or out instantly instead of fading.
    /// Destroyed entries are skipped.
    /// </summary>
    public static void NotifyCameraWarp()
    {
        for (int iDisabler = 0; iDisabler < _dynamicDisablers.Count; iDisabler ++)
        {
            DisableOutsideOfLongRange disabler = _dynamicDisablers[iDisabler];
            if(disabler == null)
            {
                continue;
            }
            disabler.LongRangeCheck(true);
        }
    }
    public void Configure(bool isDynamic, Importance importance)
    {
        _isDynamic = isDynamic;
        _importance = importance;
    }
    /// <summary>
    /// The setter writes _disabled before deactivating, so OnDisable, triggered by that
    /// deactivation, sees the flag already set and does not treat it as outside control.
    /// </summary>
    public bool Disabled
    {
        get { return _disabled; }
        set
        {
            _disabled = value;
            if (gameObject.activeSelf == _disabled)
            {
                gameObject.SetActive(!_disabled);
            }
        }
    } //Disabled

    /// <summary>
    /// Enabling restarts only the systems set to play on awake, while disabling stops every child
    /// system.
    /// </summary>
    void EnableParticleSystems(bool enable)
    {
        ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (var currParticle in particleSystems)
        {
            if (enable)
            {
                if (currParticle.main.playOnAwake)
                {
                    currParticle.Play();
                }
            }
            else
            {
                currParticle.Stop();
            }
        }
    }

    private void LongRangeCheckDelayedWork()
    {
        LongRangeCheck(false);
    }

    /// <summary>
    /// A request in the same direction as a running fade is ignored, and a fade in the opposite
    /// direction is cancelled first. In both cases the object is made active so its renderers are
    /// on while they fade; deactivation happens only at the end of the fade-out.
    /// </summary>
    public void SetActive(bool beActive, bool instant)
    {
        if (beActive)
        {
            if (_transitionToActiveCoroutine != null)
            {
                return;
            }
            if (_transitionToInactiveCoroutine != null)
            {
                StaticCoroutine.Cancel(_transitionToInactiveCoroutine);
                _transitionToInactiveCoroutine = null;
            }
            _transitionToActiveCoroutine = StaticCoroutine.Do(FadeToActive(beActive, instant));
        }
        else
        {
            if (_transitionToInactiveCoroutine != null)
            {
                return;
            }
            if (_transitionToActiveCoroutine != null)
            {
                StaticCoroutine.Cancel(_transitionToActiveCoroutine);
                _transitionToActiveCoroutine = null;
            }
            _transitionToInactiveCoroutine = StaticCoroutine.Do(FadeToActive(beActive, instant));
        }
        Disabled = false; // Just to be sure.
    }
    private IEnumerator FadeToActive(bool beActive, bool instant)
    {
        // Waits a frame first, so SetActive has stored this routine's handle before the routine clears it.
        yield return null;
        // Particles stay stopped during either fade and are restarted only after a fade in.
        EnableParticleSystems(false);
        if (beActive)
        {
            yield return MaterialFadeUtility.ReleaseFadeOut(MaterialInstanceController.FadeType.WholeObject,
                                                            this,
                                                            _renderersToFade,
                                                            instant);
            EnableParticleSystems(true);
        }
        else
        {
            yield return MaterialFadeUtility.RequestFadeOut(MaterialInstanceController.FadeType.WholeObject,
                                                            this,
                                                            _renderersToFade,
                                                            0f,
                                                            instant);
            // The object is deactivated only once the fade-out has finished.
            Disabled = true;
        }
        // Clears both handles, so a new transition in either direction can start afterwards.
        _transitionToActiveCoroutine = _transitionToInactiveCoroutine = null;
    }

    /// <summary>
    /// instantPopInOut is passed through to the fade. It is true for the first check and after
    /// camera warps.
    /// </summary>
    private void LongRangeCheck(bool instantPopInOut)
    {
        if (_waitForInitialCheck || !enabled)
        {
            return;
        }

        if (_assignedCell != null)
        {
            Debug.LogErrorFormat("TRYING TO DELAYED CHECK {0} WHEN WE HAVE AN ASSIGNED CELL.", name);
            return;
        }
        
        if (_main == null)
        {
            _main = Camera.main;
        }
        if (_main != null)
        {
            float distanceSquared = (_main.transform.position - transform.position).sqrMagnitude;

            if (!gameObject.activeSelf)
            {
                // Example with Default importance: a camera 70 units away gives 4900 > 3600, so an
                // active object fades out; at 50 units (2500) an inactive one fades back in.
                if (_transitionToActiveCoroutine == null &&
                    (distanceSquared <= _range))
                {
                    SetActive(true, instantPopInOut);
                }
            }
            else if (gameObject.activeSelf &&
                     (distanceSquared > _range))
            {
                // A far check never interrupts a fade-in that is already in progress.
                if (_transitionToActiveCoroutine == null)
                {
                    SetActive(false, instantPopInOut);
                }
            }
        }
    } //LongRangeCheck

    private bool WorkValidator()
    {
        return this != null;
    }

    /// <summary>
    /// _disabled is false here only when something other than the Disabled setter deactivated the
    /// object, and that is recorded as outside control.
    /// </summary>
    void OnDisable()
    {
        if (!_disabled)
        {
            _disabled = true;

            _underExternalControl = true;
        }
    }

    /// <summary>
    /// Maps importance to the depth argument passed to GlobalLod: Low 0, Default 1, High 2.
    /// </summary>
    private int GetDepthFromEnd()
    {
        switch (_importance)
        {
            case Importance.Low:
                return 0;
            case Importance.Default:
                return 1;
            case Importance.High:
                return 2;
            default:
                return 1;
        }
    }
    
    void OnEnable()
    {
        if(_underExternalControl)
        {
            _underExternalControl = false;
        }

        // Being enabled while disabled on two consecutive frames means the object keeps being
        // reactivated. This component then destroys itself and, unless the object is dynamic,
        // passes its renderers to GlobalLod.
        if(_disabled &&
           _lastEnableFrame == Time.frameCount - 1)
        {
            DebugPlayful.LogErrorFormat("DisableOutsideOfLongRange::OnEnable: Something is fighting us ({0})! Registering to lod system.", name);
            _underExternalControl = true;
            Destroy(this);

            if(_isDynamic)
            {
                DebugPlayful.LogErrorFormat("DisableOutsideOfLongRange::OnEnable: {0} can't recover/register to lod: _isDynamic is true!", name);
            }
            else if(GlobalLod.Instance != null)
            {
                GlobalLod.Instance.AddRenderers(gameObject, GetDepthFromEnd());
            }
            return;
        }

        // An object re-enabled while its GlobalLod cell is inactive is switched back off.
        if (_disabled && _assignedCell != null && !_assignedCell.IsActive)
        {
            gameObject.SetActive(false);
        }
        
        _lastEnableFrame = Time.frameCount;
    }
    void Start()
    {
        // Renderers are collected, including those on inactive children, unless the parent has a
        // HiddenObject. Only renderers enabled at Start take part in fades.
        if (transform.parent == null || transform.parent.GetComponent<HiddenObject>() == null)
        {
            GetComponentsInChildren(true, _renderersToFade);
            _renderersToFade.RemoveAll(x => !x.enabled);
        }

        _range = _importance == Importance.Default ? DefaultLongRangeSquared : ImportantLongRangeSquared;
        _waitForInitialCheck = true;


        if(!_isDynamic)
        {
            if (GetComponent<NPCElement>() != null ||
                GetComponent<Playful.SuperLucky.Gameplay.Interactables.Carryable>() != null)
            {
                _isDynamic = true;
            }
        }
        // GlobalLod is used only for static objects, and only when it exists and is enabled.
        // Otherwise the object polls its own distance.
        if (!_isDynamic &&
            GlobalLod.Instance != null &&
            GlobalLod.Instance.enabled)
        {
            _assignedCell = GlobalLod.Instance.AddSmallObject(gameObject, GetDepthFromEnd());
        }
        else
        {
            _dynamicDisablers.Add(this);
            DelayedWork.AddRepeated(new DelayedWorkAction(this, LongRangeCheckDelayedWork, WorkValidator), LongRangeCheckStep);
            StaticCoroutine.Do(Initialize());
        }
    } //Start

    private IEnumerator Initialize()
    {
        // The first check waits for the end of the first frame and is instant, so the object
        // starts in the right state without a fade.
        yield return new WaitForEndOfFrame();
        _waitForInitialCheck = false;
        LongRangeCheck(true);
    }

    /// <summary>
    /// Removes this instance from the static list and cancels any fade still in progress.
    /// </summary>
    void OnDestroy()
    {
        _dynamicDisablers.Remove(this);
        if (_transitionToActiveCoroutine != null)
        {
            StaticCoroutine.Cancel(_transitionToActiveCoroutine); 
            _transitionToActiveCoroutine = null;
        }
        if (_transitionToInactiveCoroutine != null)
        {
            StaticCoroutine.Cancel(_transitionToInactiveCoroutine);
            _transitionToInactiveCoroutine = null;
        }
    }

}
