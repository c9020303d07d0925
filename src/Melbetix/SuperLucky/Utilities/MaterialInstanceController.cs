/*
 * Gives one renderer per-instance copies of its materials and drives shader fades on those copies,
 * falling back to the shared materials when nothing needs the copies. Callers hold locks keyed by
 * a source object: while any instance lock is held, the renderer shows the copies, and while any
 * fade lock is held, the copies also get the fade keyword. Whole-object fades aim for the lowest
 * opacity any source requested, and camera-clip fades go to zero while any source holds them. One
 * coroutine per fade type, run through StaticCoroutine, moves the shader values toward the current
 * target each frame and clears its handle when done.
 */
using System.Collections;
using Playful.Unity.Utility;
using UnityEngine;


namespace Playful.SuperLucky.Utilities {


[AddComponentMenu("")]
public class MaterialInstanceController : MonoBehaviour
{


	#region Types and Consts

	public enum FadeType
	{
		CameraClip,  // Shader-based fade via the cull material's mesh distance from camera
		WholeObject  // Shader-based fade that takes in a _FadeInverseMultiplier shader variable
	}

	private const string FadeKeyword = @"USE_CAMERA_FADE";
	private const float WholeObjectFadeDuration = 0.5f;  // per second!
	private const string WholeObjectFadeProperty = @"_FadeInverseMultiplier";
	private const string DrawBehindColorProperty = @"_Color";

	private const float CameraFadeDuration = 0.25f;  // per second!
	private const string CameraFadeProperty = @"_Fade";
	private const string CameraCullProperty = @"_Cull";
	private const string CameraDistFadeMultiplierProperty = @"_DistFromCameraFadeMinMaxAndMultiplier";
	
	private static readonly int WholeObjectFadePropertyId   = Shader.PropertyToID(WholeObjectFadeProperty);
	private static readonly int DrawBehindColorPropertyId   = Shader.PropertyToID(DrawBehindColorProperty);
	private static readonly int CameraFadePropertyId        = Shader.PropertyToID(CameraFadeProperty);
	private static readonly int CameraCullPropertyId        = Shader.PropertyToID(CameraCullProperty);
	private static readonly int CameraDistFadeMultiplierPropertyId = Shader.PropertyToID(CameraDistFadeMultiplierProperty);

	private const float CullNothing = 0f;
	private const float CullBackFaces = 2f;

	#endregion  // Types and Consts


	#region Settings

	/// <summary>
	/// Written into every fadeable copy on each frame of a camera-clip fade, so edits take effect
	/// mid-fade.
	/// </summary>
	public Vector3 DistFromCameraFadeMinMaxAndMultiplier = new Vector3(0f, 1f, 1f);  // vec3 minDist, maxDist, multiplier
	/// <summary>
	/// When above zero, FadeRoutine uses this directly as the opacity change per second instead of
	/// one over the duration; for example, 1 gives a full fade in one second.
	/// </summary>
	public float FadeSpeedOverride = -1;

	#endregion  // Settings


	#region Instance Vars

	// Materials
	//
	private Material[] _originalMaterials;
	/// <summary>
	/// Copies parallel to _originalMaterials, one per slot; a slot stays null where the original
	/// was null. Empty for text mesh targets, and null when the renderer had no material.
	/// </summary>
	private Material[] _instancedMaterials;
	/// <summary>
	/// Materials registered from outside, destroyed along with this controller.
	/// </summary>
	private System.Collections.Generic.List<Material> _otherInstancedMaterials;

	// Helpers
	//
	private Renderer _renderer;
	private bool _initialized = false;
	/// <summary>
	/// Opacity each whole-object source asked for; the active target is the lowest of these, or 1
	/// once none remain.
	/// </summary>
	private readonly System.Collections.Generic.Dictionary<Object, float> _wholeFadeOutsRequested = new System.Collections.Generic.Dictionary<Object, float>();
	/// <summary>
	/// FadeRoutine reads this every frame, so changing it retargets a running fade without
	/// restarting it.
	/// </summary>
	private float _wholeTargetOpacityActive = 1f;
	private float _cameraTargetOpacityActive = 1f;

	// Locks
	//
	private readonly ExistenceLock _instanceLock;
	private readonly ExistenceLock _fadeLock;
	private readonly ExistenceLock _cameraFadeLock;
	private readonly ExistenceLock _cameraClippingFadeLock;
	
	// State
	//
	private Coroutine _wholeFadeRoutineActive;
	private Coroutine _cameraFadeRoutineActive;
	private Material _drawBehindMaterial;
	private Color _drawBehindOriginalColor;
	private bool _targetIsTextMeshComp;

	#endregion  // Instance Vars


	#region Constructor

	// Constructor
	//
	public MaterialInstanceController()
	{
		// The instance lock is set to refuse duplicate sources and the fade lock to allow them.
		// The camera-clip lock has no callback, so callers only query it.
		_instanceLock        = new ExistenceLock( OnLockChanged ) { AllowDuplicates = false };
		_fadeLock            = new ExistenceLock( OnFadeStateChanged ) { AllowDuplicates = true };
		_cameraFadeLock      = new ExistenceLock( OnCameraFadeChanged );
		_cameraClippingFadeLock = new ExistenceLock( null );
	}

	#endregion  // Constructor


	#region Unity Methods

	void Awake()
	{
		// Initialize repeats this check, so the flag is set before materials are built even if
		// Awake has not run yet.
		_targetIsTextMeshComp = GetComponent<TMPro.TMP_Text>() != null;
	}

	#endregion  // Unity Methods


	#region Public Methods

	// Aggregator function that does a get-component call, create and initialize (if doesn't exist) and request
	// a lock on the instanced materials
	//
	public static Material[] RequestInstancedMaterials( Object source, Component target )
	{
		if ( source == null || target == null )
		{
			return null;
		}

		// Adds and initializes a controller when the target lacks one, so the first request on a
		// renderer builds the copies.
		var instance = EnsureController( target );
		return instance.RequestInstancedMaterials( source );
	}

	public static Material RequestFirstInstancedMaterial( Object source, Component target )
	{
		var mats = RequestInstancedMaterials( source, target );
		if ( mats == null || mats.Length == 0 )
		{
			return null;
		}
		return mats[0];
	}

	// Aggregator function that does a get-component call and release the lock on the instanced materials
	//
	public static void ReleaseInstancedMaterials( Object source, Component target )
	{
		if ( source == null || target == null )
		{
			return;
		}

		// Uses GetComponent rather than EnsureController, so a release never creates a controller.
		var instance = target.GetComponent<MaterialInstanceController>();
		if ( instance == null )
		{
			return;
		}

		instance.ReleaseInstancedMaterials( source );
	}

	public static MaterialInstanceController EnsureController( Component target, Material overrideMaterial = null )
	{
		var instance = target.GetComponent<MaterialInstanceController>();
		if ( instance == null )
		{
			instance = target.gameObject.AddComponent<MaterialInstanceController>();
			// An override material replaces every slot's source material, but only on this first
			// initialization; an already initialized controller ignores it.
			instance.Initialize( overrideMaterial );
		}
		else if ( !instance._initialized )
		{
			instance.Initialize( overrideMaterial );
		}
		return instance;
	}

	public Material[] RequestInstancedMaterials( Object source )
	{
		if ( source == null )
		{
			return null;
		}

		// Taking the lock swaps the renderer to the copies through OnLockChanged. The returned
		// array is the controller's own field, so edits to its materials show on the renderer.
		_instanceLock.AddLock( source );
		return _instancedMaterials;
	}

	public void ReleaseInstancedMaterials( Object source )
	{
		_instanceLock.RemoveLock( source );
	}

	public void TrackExtraMaterial( Material mat )
	{
		if ( _otherInstancedMaterials == null )
		{
			// Tracked materials are destroyed in OnDestroy; adding the same one twice lists it
			// twice.
			_otherInstancedMaterials = new System.Collections.Generic.List<Material>();
		}
		_otherInstancedMaterials.Add( mat );
	}

	public void AddCameraClipLock( Object source )
	{
		_cameraClippingFadeLock.AddLock( source );
	}

	public void RemoveCameraClipLock( Object source )
	{
		_cameraClippingFadeLock.RemoveLock( source );
	}

	public bool IsCameraClipLocked()
	{
		return _cameraClippingFadeLock.IsLocked;
	}

	public void DebugMe()
	{
		UnityEngine.Debug.LogFormat( "Logging locks on MaterialReplacementTracker {0}", name );
		_instanceLock.DebugLocks();
	}

	public bool HasActiveFadeOutRoutine( FadeType type )
	{
		if ( type == FadeType.WholeObject )
		{
			// Counts as a fade-out only while the routine runs toward a target below 1; with a
			// target of 1, the same routine counts as a fade-in instead.
			return _wholeFadeRoutineActive != null && !MathUtility.Approximately( _wholeTargetOpacityActive, 1f, 1e-07f );
		}
		return _cameraFadeRoutineActive != null && !MathUtility.Approximately( _cameraTargetOpacityActive, 1f, 1e-07f );
	}

	public bool HasActiveFadeInRoutine( FadeType type )
	{
		if ( type == FadeType.WholeObject )
		{
			return _wholeFadeRoutineActive != null && MathUtility.Approximately( _wholeTargetOpacityActive, 1f, 1e-07f );
		}
		return _cameraFadeRoutineActive != null && MathUtility.Approximately( _cameraTargetOpacityActive, 1f, 1e-07f );
	}

	public bool IsCameraClipFaded
	{
		get
		{
			// Unlike the checks above, this is true for any running camera routine, including a
			// fade back in, and also whenever the target is below 1 after the routine has ended.
			return _cameraFadeRoutineActive != null || !MathUtility.Approximately( _cameraTargetOpacityActive, 1f, 1e-07f );
		}
	}

	public void RequestFadeOutAndForget( FadeType type, Object source, float targetOpacity = 0, bool instant = false )
	{
		// StaticCoroutine runs the request, so the caller does not wait for the fade.
		StaticCoroutine.Do( RequestFadeOut( type, source, targetOpacity, instant ) );
	}

	public void ReleaseFadeOutAndForget( FadeType type, Object source, bool instant = false )
	{
		StaticCoroutine.Do( ReleaseFadeOut( type, source, instant ) );
	}

	public IEnumerator RequestFadeOut( FadeType type, Object source, float targetOpacity = 0, bool instant = false )
	{
		// The fade lock is taken first for both types, which puts the copies on the renderer and
		// enables the fade keyword before any value changes.
		_fadeLock.AddLock( source );

		if ( type == FadeType.WholeObject )
		{
			// A repeat request from a source already recorded keeps that source's first target.
			// Example: A asks for 0.5 (first entry, target 0.5), then B asks for 0.2 (lower,
			// target 0.2), then C asks for 0.8 (not lower, target stays 0.2).
			if ( !_wholeFadeOutsRequested.ContainsKey( source ) )
			{
				_wholeFadeOutsRequested.Add( source, targetOpacity );
				if ( _wholeFadeOutsRequested.Count == 1 || targetOpacity < _wholeTargetOpacityActive )
				{
					_wholeTargetOpacityActive = targetOpacity;
					if ( _wholeFadeRoutineActive == null )
					{
						// A routine starts only when none is running. A running one picks up the
						// new target on its next frame and keeps the instant flag it was started
						// with.
						_wholeFadeRoutineActive = StaticCoroutine.Do( FadeRoutine( instant, type ) );
					}
				}
			}

			// Ends when the fade finishes, or when a release has raised the target above what this
			// source asked for.
			yield return new WaitUntil( () => _wholeFadeRoutineActive == null || _wholeTargetOpacityActive > targetOpacity );
		}
		else
		{
			// Camera-clip requests only take the lock; OnCameraFadeChanged sets the target and
			// starts the routine, and this coroutine finishes at once.
			_cameraFadeLock.AddLock( source );
		}
	}

	public IEnumerator ReleaseFadeOut( FadeType type, Object source, bool instant = false )
	{
		if ( type == FadeType.WholeObject )
		{
			_wholeFadeOutsRequested.Remove( source );

			// Recomputes the lowest remaining request, which is 1 when none are left. Continuing
			// the example, releasing B leaves A at 0.5 and C at 0.8, so the target rises from 0.2
			// to 0.5.
			float desiredOpacity = 1;
			foreach ( var kvp in _wholeFadeOutsRequested )
			{
				desiredOpacity = Mathf.Min( desiredOpacity, kvp.Value );
			}

			// Only a rise is applied here, so a release never lowers the target.
			if ( desiredOpacity > _wholeTargetOpacityActive )
			{
				_wholeTargetOpacityActive = desiredOpacity;
				if ( _wholeFadeRoutineActive == null )
				{
					_wholeFadeRoutineActive = StaticCoroutine.Do( FadeRoutine( instant, type ) );	
				}
			}

			// Waits for the fade back, ending early if a new request has lowered the target below
			// 1.
			yield return new WaitUntil( () => _wholeFadeRoutineActive == null || _wholeTargetOpacityActive < 1f );
		}
		else
		{
			_cameraFadeLock.RemoveLock( source );
			yield return new WaitUntil( () => _cameraFadeRoutineActive == null || _cameraTargetOpacityActive < 1f );
		}

		// The fade lock is dropped only after the wait, so the copies and the fade keyword stay in
		// place until the object is visible again.
		_fadeLock.RemoveLock( source );
	}

	public void ReplaceOriginalMaterial( Material sharedMaterial )
	{
		if ( sharedMaterial == null )
		{
			return;
		}

		if ( !_initialized )
		{
			Playful.Unity.Debug.DebugPlayful.LogErrorFormat( "MateriaInstanceController::ReplaceOriginalMaterial: Can't replace with {0} on {1} because we're not initialized!", sharedMaterial.name, name );
			return;
		}

		if ( _originalMaterials == null || _instancedMaterials == null )
		{
			return;
		}

		for ( int i = 0; i < _originalMaterials.Length; ++i )
		{
			_originalMaterials[i] = sharedMaterial;
			var mat = _instancedMaterials[i];

			// Current fade values carry over to the new copy so a replacement mid-fade does not
			// jump; 1 is used where the old copy was null or lacked the property.
			float wholeFade = 1;
			float cameraFade = 1;
			if ( mat != null )
			{
				if ( mat.HasProperty( WholeObjectFadePropertyId ) )
				{
					wholeFade = mat.GetFloat( WholeObjectFadePropertyId );
				}
				if ( mat.HasProperty( CameraFadePropertyId ) )
				{
					cameraFade = mat.GetFloat( CameraFadePropertyId );
				}
				Object.DestroyImmediate( mat );
			}

			_instancedMaterials[i] = MakeInstancedMaterial( sharedMaterial, wholeFade, cameraFade );
		}

		// calls into renderer to update their state
		if ( _renderer == null )
		{
			return;
		}

		// The renderer is re-pointed because it still references the destroyed copies or the old
		// originals; which set it shows follows the instance lock.
		_renderer.sharedMaterials = _instanceLock.IsLocked ? _instancedMaterials : _originalMaterials;
	}

	private Material MakeInstancedMaterial( Material originalMat, float wholeFade = 1f, float cameraFade = 1f )
	{
		// Only materials with the camera fade property are treated as fadeable.
		bool canFade = CanFade( originalMat );
		if ( canFade )
		{
			// turn off and cull this material in the original rendererer since we want it to be all instanced
			originalMat.DisableKeyword( FadeKeyword );
			originalMat.SetFloat( CameraCullPropertyId, CullBackFaces );
		}

		// The copy inherits the keyword and culling just set on the shared original, and that
		// change applies to every renderer using the original.
		var snapshot = new Material( originalMat );
		if ( canFade )
		{
			snapshot.SetFloat( WholeObjectFadePropertyId, wholeFade );
			snapshot.SetFloat( CameraFadePropertyId, cameraFade );
		}

		return snapshot;
	}

	#endregion  // Public Methods


	#region Private Methods

	private void Initialize( Material overrideMaterial )
	{
		if ( _initialized )
		{
			return;
		}

		_targetIsTextMeshComp = GetComponent<TMPro.TMP_Text>() != null;

		// Marked before the renderer check, so an object without a renderer is never retried by
		// EnsureController.
		_initialized = true;
		_renderer = GetComponent<Renderer>();
		if ( _renderer == null )
		{
			return;
		}

		if ( _targetIsTextMeshComp )
		{
			// Text mesh targets get an empty array: lock changes then do nothing, and a fade
			// routine ends on its first pass with no materials changing.
			_instancedMaterials = new Material[0];
			return;
		}

		_originalMaterials = _renderer.sharedMaterials;
		if ( _originalMaterials == null || _originalMaterials.Length == 0 )
		{
			return;
		}

		// Copies are made only if at least one slot holds a material; if every slot is null,
		// _instancedMaterials stays null.
		bool hasMaterial = false;
		for ( int i = 0; i < _originalMaterials.Length; ++i )
		{
			var mat = _originalMaterials[i];
			if ( mat == null )
			{
				continue;
			}

			hasMaterial = true;
			break;
		}

		// Whole-object fades scale this material's alpha from the colour captured here.
		var matDrawBehind = gameObject.GetComponent<Outline.DrawBehind>();
		if ( matDrawBehind != null )
		{
			_drawBehindMaterial = matDrawBehind.Material;
			if ( _drawBehindMaterial != null )
			{
				_drawBehindOriginalColor = _drawBehindMaterial.GetColor( DrawBehindColorPropertyId );
			}
		}

		if ( !hasMaterial )
		{
			return;
		}

		_instancedMaterials = new Material[_originalMaterials.Length];
		for ( int i = 0; i < _instancedMaterials.Length; ++i )
		{
			Material overrideMat = overrideMaterial != null ? overrideMaterial : _originalMaterials[i];
			if ( overrideMat == null )
			{
				continue;
			}

			var instantMat = MakeInstancedMaterial( overrideMat );
			_instancedMaterials[i] = instantMat;
		}
	}

	static bool CanFade( Material mat )
	{
		return mat.HasProperty( CameraFadePropertyId );
	}

	void OnDestroy()
	{
		// Running routines are cancelled first, since StaticCoroutine, not this component, runs
		// them.
		if ( _cameraFadeRoutineActive != null )
		{
			StaticCoroutine.Cancel( _cameraFadeRoutineActive );
			_cameraFadeRoutineActive = null;
		}

		if ( _wholeFadeRoutineActive != null )
		{
			StaticCoroutine.Cancel( _wholeFadeRoutineActive );
			_wholeFadeRoutineActive = null;
		}

		// Only the copies made here and the tracked extras are destroyed; the shared originals are
		// left alone.
		if ( _instancedMaterials != null )
		{
			for ( int i = 0; i < _instancedMaterials.Length; ++i )
			{
				var mat = _instancedMaterials[i];
				if ( mat == null )
				{
					continue;
				}
				Object.DestroyImmediate( mat );
			}
		}

		if ( _otherInstancedMaterials != null )
		{
			for ( int i = 0; i < _otherInstancedMaterials.Count; ++i )
			{
				var mat = _otherInstancedMaterials[i];
				if ( mat == null )
				{
					continue;
				}
				Object.DestroyImmediate( mat );
			}
		}

		_instancedMaterials = null;
		_otherInstancedMaterials = null;
	}

	private void OnLockChanged( bool state )
	{
		// There is nothing to swap for text mesh targets or renderers without copies.
		if ( _renderer == null || _instancedMaterials == null || _instancedMaterials.Length == 0 )
		{
			return;
		}

		if ( state )
		{
			if ( _instancedMaterials != null )
			{
				_renderer.sharedMaterials = _instancedMaterials;
			}
		}
		else
		{
			_renderer.sharedMaterials = _originalMaterials;
		}
	}

	private void OnFadeStateChanged( bool state )
	{									 
		if ( _renderer == null )
		{
			return;
		}

		if ( state )
		{
			// The controller takes an instance lock with itself as source, so the copies stay on
			// the renderer for as long as any fade is held.
			RequestInstancedMaterials( this );
		}

		// Turn the fade keyword on when fading
		// Turn the fade keyword off when not fading
		//
		if ( _instancedMaterials != null )
		{
			for ( int i = 0; i < _instancedMaterials.Length; ++i )
			{
				var mat = _instancedMaterials[i];
				if ( mat == null || !CanFade( mat ) )
				{
					continue;
				}

				if ( state )
				{
					mat.EnableKeyword( FadeKeyword );
				}
				else
				{
					mat.DisableKeyword( FadeKeyword );
				}
			}
		}

		// Keywords are turned off before the lock is released, so the copies are left unfaded if
		// another holder keeps them shown.
		if ( !state )
		{
			ReleaseInstancedMaterials( this );
		}
	}

	private void OnCameraFadeChanged( bool state )
	{
		if ( state )
		{
			// Any held camera lock sends the target to 0, and none sends it to 1; a running
			// routine just follows the new target.
			_cameraTargetOpacityActive = 0;
			if ( _cameraFadeRoutineActive == null )
			{
				_cameraFadeRoutineActive = StaticCoroutine.Do( FadeRoutine( false, FadeType.CameraClip ) );
			}
		}
		else
		{
			_cameraTargetOpacityActive = 1;
			if ( _cameraFadeRoutineActive == null )
			{
				_cameraFadeRoutineActive = StaticCoroutine.Do( FadeRoutine( false, FadeType.CameraClip ) );
			}
		}
	}

	/// <summary>
	/// Loops until every fadeable copy reaches the target read from the fields each frame; instant
	/// jumps straight there in one pass.
	/// </summary>
	private IEnumerator FadeRoutine( bool instant, FadeType type, float overrideDuration = -1f )
	{
		if ( _renderer != null )
		{
			// Re-enabled first because a whole-object fade that ended at 0 disabled the renderer,
			// and a fade back would otherwise stay hidden.
			_renderer.enabled = true;
		}
		// Waits a frame first, so the caller has stored this routine's handle before the routine can clear it.
		yield return null;

		float duration;
		int fadeParameterId;
		if ( type == FadeType.CameraClip )
		{
			duration = CameraFadeDuration;
			fadeParameterId = CameraFadePropertyId;
		}
		else
		{
			duration = WholeObjectFadeDuration;
			fadeParameterId = WholeObjectFadePropertyId;
		}

		// Base rate in opacity per second: 1/0.25 = 4 for camera clip and 1/0.5 = 2 for whole
		// object, so a full change from 0 to 1 takes the duration.
		float fadeTimeScale = 1f / duration;
		while ( true )
		{
			// A destroyed Unity object compares equal to null, so this also catches a destroyed
			// component.
			if ( this == null || _renderer == null || _instancedMaterials == null )
			{
				// Nothing to fade; the handle is still cleared so later fades start and waits end.
				if ( type == FadeType.WholeObject )
				{
					_wholeFadeRoutineActive = null;
				}
				else
				{
					_cameraFadeRoutineActive = null;
				}
				yield break;
			}

			float fadeTimeScaleModified = fadeTimeScale;
			if ( FadeSpeedOverride > 0 )
			{
				fadeTimeScaleModified = FadeSpeedOverride;
			}

			// Targets are read fresh each frame, so requests and releases made during a fade
			// retarget it.
			float desiredOpacity = type == FadeType.CameraClip ? _cameraTargetOpacityActive : _wholeTargetOpacityActive;
			// Unscaled time keeps fades moving while the time scale is paused or slowed.
			float unscaledDt = Time.unscaledDeltaTime;
			// Counts materials still moving; each one at its target or without the property is
			// subtracted. A material moved this frame stays counted, so completion shows on the
			// following frame.
			int numMatsChanging = _instancedMaterials.Length;
			for ( int i = 0; i < _instancedMaterials.Length; ++i )
			{
				var mat = _instancedMaterials[i];
				if ( mat == null || !mat.HasProperty( fadeParameterId ) )
				{
					// not done if anything's still changing, but we can exclude this mat from the test
					numMatsChanging--;
					continue;
				}

				if ( type == FadeType.CameraClip )
				{
					// Culling is off for the whole camera fade and is set back to back faces only
					// once a material returns to full opacity.
					mat.SetFloat( CameraCullPropertyId, CullNothing );
					mat.SetVector( CameraDistFadeMultiplierPropertyId, DistFromCameraFadeMinMaxAndMultiplier );
				}

				float desiredFade = mat.GetFloat( fadeParameterId );
				if ( MathUtility.Approximately( desiredFade, desiredOpacity, 1e-07f ) )
				{
					if ( type == FadeType.CameraClip && MathUtility.Approximately( desiredFade, 1f, 1e-07f ) )
					{
						mat.SetFloat( CameraCullPropertyId, CullBackFaces );
					}

					numMatsChanging--;
					continue;
				}

				if ( instant )
				{
					desiredFade = desiredOpacity;
				}
				else
				{
					// Example: at rate 2 and 0.016 s per frame, each step is 0.032. MoveTowards
					// stops exactly on the target, so the check above matches on a later frame.
					desiredFade = Mathf.MoveTowards( desiredFade, desiredOpacity, unscaledDt * fadeTimeScaleModified );
				}

				mat.SetFloat( fadeParameterId, desiredFade );
			}

			bool isFadeComplete = numMatsChanging == 0;
			bool isFullyFaded = false;
			bool isFullyOpaque = false;
			if ( isFadeComplete )
			{
				// These are set only on the frame the fade completes, so the renderer is hidden
				// only after every copy reaches 0.
				isFullyFaded = MathUtility.Approximately( 0f, desiredOpacity, 1e-07f );
				isFullyOpaque = MathUtility.Approximately( 1f, desiredOpacity, 1e-07f );
			}

			if ( type == FadeType.WholeObject )
			{
				// change the draw behind's alpha too
				//
				if ( _drawBehindMaterial != null )
				{
					Color drawBehindColor = _drawBehindMaterial.GetColor( DrawBehindColorPropertyId );
					float currentAlpha = drawBehindColor.a;
					// Example: an original alpha of 0.8 and a target of 0.5 give 0.4. This moves
					// at the base rate, not at FadeSpeedOverride.
					float desiredAlpha = _drawBehindOriginalColor.a * desiredOpacity;
					if ( instant )
					{
						currentAlpha = desiredAlpha;
					}
					else
					{
						currentAlpha = Mathf.MoveTowards( currentAlpha, desiredAlpha, unscaledDt * fadeTimeScale );
					}

					drawBehindColor.a = currentAlpha;
					_drawBehindMaterial.SetColor( DrawBehindColorPropertyId, drawBehindColor );
				}

				if ( isFullyFaded )
				{
					_renderer.enabled = false;
				}
			}

			if ( isFadeComplete )
			{
				if ( type == FadeType.WholeObject )
				{
					// Clearing the handle lets the next request start a new routine and ends
					// callers' WaitUntil checks.
					_wholeFadeRoutineActive = null;
				}
				else
				{
					_cameraFadeRoutineActive = null;
				}
				yield break;
			}

			yield return null;
		}
	}



	#endregion  // Private Methods


}  // class MaterialInstanceController
}  // namespace
