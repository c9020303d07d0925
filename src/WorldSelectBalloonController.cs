/*
 * Drives a balloon that carries the player over a world-select map and loads the chosen world's
 * hub. Start waits for the player controller, parents the player to the balloon and locks the
 * player's own movement. LateUpdate then sets up a fixed camera zone once, keeps the camera scaled
 * and reads the left stick. In LerpMove mode a stick push flies the balloon to the best-matching
 * neighbour of the current diorama, and Action1 enters that world once any flight has ended. In
 * FreeMove mode the stick moves the balloon directly, trigger volumes pick the current diorama and
 * Action1 enters it. OnDestroy restores the camera scale and VR settings.
 */
using System.Collections;
using Playful.SuperLucky;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using Playful.Unity.Extensions;

public class WorldSelectBalloonController : MonoBehaviour
{
    [SerializeField]
    BalloonMoveType _moveType;

    public enum BalloonMoveType
    {
        LerpMove = 0,
        FreeMove,
    }

    [SerializeField]
    private SelectableDiorama _currentWorld;

    /// <summary>
    /// Flight speed in LerpMove; half of it is also the squared arrival distance that FlyToWorld
    /// uses.
    /// </summary>
    private float _balloonSpeedLerp = 20f;
    private float _balloonSpeedFree = 10f;

    /// <summary>
    /// Minimum dot product between the stick and a neighbour's screen direction for that neighbour
    /// to qualify; 0.4 allows directions within about 66 degrees.
    /// </summary>
    private float _inputTargetDotThreshold = 0.4f;

    /// <summary>
    /// Applied as the VR IPD scale while this controller is active; OnDestroy resets it to 1.
    /// </summary>
    [SerializeField] private float _ipdScale = 36f;

    private bool _inTransit;
    private Vector2 _rawInput;

    private bool _hasSelectedWorld;
    private SelectableDiorama _selectedWorld;
    private bool _enteringWorld;

    /// <summary>
    /// Height captured in Start; FreeMove bobbing is added to it.
    /// </summary>
    private float _baseY;

    private Vector3 _targetCameraScale;
    private bool _cameraInitialized;

    public Transform FixedCameraLocation;

    /// <summary>
    /// Polls each frame until the player controller exists, then parents the player so it moves
    /// with the balloon.
    /// </summary>
    IEnumerator Start()
    {
        Game.EnsureSetup();

        _baseY = transform.position.y;

        while (PlayerController.Instance == null)
        {
            yield return null;
        }

        PlayerController.Instance.transform.parent = transform;
        PlayerController.Instance.AddControlOverride(this);
        PlayerController.Instance.AddPositionLock(this);

        PlayerController.Instance.MovementEnabled = false;
    }

    /// <summary>
    /// Called from the first LateUpdate rather than from Start, it replaces every camera zone with
    /// the one on FixedCameraLocation. The VR settings are changed only in VR camera mode.
    /// </summary>
    private void InitializeCamera()
    {
        CameraMotor.RemoveAllZones();
        CameraMotor.AddZone(FixedCameraLocation.GetComponent<CameraZone>());

        _targetCameraScale = new Vector3(36f, 36f, 36f);
        _cameraInitialized = true;

        if (!GameConfiguration.InVrCameraMode()) return;

        // no z gain since there's no camera motion
        CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.ZGainEnabled = false;
        CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.IPDScale = _ipdScale;
    }

    private void LateUpdate()
    {
        if (!_cameraInitialized) InitializeCamera();

        // Reapplied every frame.
        CameraMotor.Instance.transform.localScale = _targetCameraScale;

        if (_moveType == BalloonMoveType.FreeMove)
        {
            // Y comes from the base height plus the bobbing component's offset, while x and z keep
            // the free-move position.
            transform.position = new Vector3(transform.position.x,
                _baseY + GetComponent<PlatformSineBobbing>().GetYOffset().y, transform.position.z);
        }

        EvaluateInput();
    }

    private void EvaluateInput()
    {
        // Normalized so any stick tilt has unit length and SelectNeighbor's dot product is a
        // cosine; a zero stick stays zero.
        _rawInput = GlobalInputManager.LeftStick.Value.normalized;

        if (_moveType == BalloonMoveType.FreeMove)
        {
            EvaluateFreeMove();
        }

        if (_moveType == BalloonMoveType.LerpMove)
        {
            EvaluateLerpMove();
        }
    }

    private void EvaluateFreeMove()
    {
        // Moves on the XZ plane, with stick y driving world z.
        Vector3 velocity = new Vector3(_rawInput.x * _balloonSpeedFree, 0, _rawInput.y * _balloonSpeedFree);
        transform.position += velocity * Time.deltaTime;

        if (GlobalInputManager.Action1.IsPressed && _currentWorld != null)
        {
            EnterWorld();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_moveType == BalloonMoveType.FreeMove)
        {
            // Overwritten with whatever collider entered, so a collider without a
            // SelectableDiorama clears the current world.
            _currentWorld = other.GetComponent<SelectableDiorama>();
            if (_currentWorld != null)
            {
                _currentWorld.Halo.SetActive(true);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (_moveType == BalloonMoveType.FreeMove)
        {
            if (_currentWorld != null) _currentWorld.Halo.SetActive(false);
            _currentWorld = null;
        }
    }

    /// <summary>
    /// Once Action1 is pressed, the selection is latched and stick input is ignored. Before that, a
    /// flight starts only when none is running and the stick exceeds a nominal magnitude.
    /// </summary>
    private void EvaluateLerpMove()
    {
        if (!_hasSelectedWorld)
        {
            if (GlobalInputManager.Action1.IsPressed)
            {
                _hasSelectedWorld = true;
            }
        }

        if (!_hasSelectedWorld)
        {
            Vector3 input = new Vector3(_rawInput.x, _rawInput.y, 0f);
            if (!_inTransit && input.ExceedsNominalMagnitude())
            {
                SelectNeighbor();
            }
        }
        else
        {
           // Runs each frame after selection, but the waiting coroutine is started only once.
           if (!_enteringWorld)
           {
               _enteringWorld = true;
               StartCoroutine(EnterWorldOnArrival());
           }
        }
    }

    /// <summary>
    /// Waits for any flight in progress, so the world entered is the one the balloon has reached.
    /// </summary>
    IEnumerator EnterWorldOnArrival()
    {
        while (_inTransit)
        {
            yield return null;
        }
        EnterWorld();
    }

    /// <summary>
    /// Undoes the zone list, camera scale and VR settings applied by InitializeCamera.
    /// </summary>
    private void OnDestroy()
    {
        CameraMotor.Instance.ClearZoneList();
        CameraMotor.Instance.transform.localScale = Vector3.one;

        if (!GameConfiguration.InVrCameraMode()) return;

        CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.IPDScale = 1f;
        CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.ZGainEnabled = true;
    }

    /// <summary>
    /// Loads whichever diorama is current, which in LerpMove mode is the last neighbour selected.
    /// </summary>
    private void EnterWorld()
    {
        GameHook.Instance.LoadScene(_currentWorld.SceneNameToLoad, GameHook.LoadType.HubTransition);
    }

    /// <summary>
    /// Scores each neighbour of the current diorama by the dot product of the stick with that
    /// neighbour's screen direction from the current one. Example: with the stick pushed right (1,
    /// 0), a neighbour at screen direction (0.8, 0.6) scores 0.8 and qualifies, while one straight
    /// up scores 0 and is skipped. The halo moves and the current world changes before the flight
    /// starts.
    /// </summary>
    private void SelectNeighbor()
    {
        SelectableDiorama neighbor = null;
        float bestScore = 0;

        // neighbor computation based on position in current camera perspective
        for (int i = 0; i < _currentWorld.Neighbors.Count; i++)
        {
            SelectableDiorama candidate = _currentWorld.Neighbors[i];

            Vector2 screenSpaceCandidateDir = (Camera.main.WorldToScreenPoint(candidate.transform.position)
                                              - Camera.main.WorldToScreenPoint(_currentWorld.transform.position)).normalized;

            float newScore = Vector2.Dot(screenSpaceCandidateDir, _rawInput);

            if (newScore > bestScore && newScore > _inputTargetDotThreshold)
            {
                neighbor = candidate;
                bestScore = newScore;
            }
        }

        if (neighbor != null)
        {
            _currentWorld.Halo.SetActive(false);
            neighbor.Halo.SetActive(true);
            _currentWorld = neighbor;

            StartCoroutine(FlyToWorld());
        }
    }

    /// <summary>
    /// Moves at constant speed along the direction fixed at the start until the squared distance to
    /// the waypoint is at most 10 (20 × 0.5), which is about 3.16 units.
    /// </summary>
    public IEnumerator FlyToWorld()
    {
        _inTransit = true;
        Vector3 direction = (_currentWorld.BalloonWaypoint.position - transform.position);
        Vector2 actualDist =
            new Vector2(transform.position.x, transform.position.z) -
            new Vector2(_currentWorld.BalloonWaypoint.position.x, _currentWorld.BalloonWaypoint.position.z);

        direction = direction.normalized;

        while ((transform.position - _currentWorld.BalloonWaypoint.position).sqrMagnitude > _balloonSpeedLerp * 0.5f)
        {
            transform.position += direction * _balloonSpeedLerp * Time.deltaTime;
            yield return null;
        }

        _inTransit = false;
    }
}
