/*
 * Hides an object behind one cloned see-through material and reveals it in two stages. A partial
 * reveal turns the renderers on and fades the material's refraction in over ShowDuration. A full
 * reveal restores each renderer's original materials and shadow mode and clears Hidden, and
 * nothing here sets it again. RevealCheck, a nearby stomp and the player entering the trigger
 * drive these reveals, and every live instance sits in a static tracker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity;
using Playful.Unity.Events;
using UnityEngine;

public class HiddenObject : TriggerOnPlayerTrigger {
	private static TypedObjectTracker<HiddenObject> _hiddenObjects = new TypedObjectTracker<HiddenObject>();

	public bool CanDoFullReveal;
	/// <summary>
	/// Prunes destroyed entries first, then returns a new list, so callers can hold or iterate it
	/// while instances come and go.
	/// </summary>
	public static List<HiddenObject> GetCopyObjectList() {
		_hiddenObjects.BringOutTheDead();
		var realList = _hiddenObjects.Objects;
		var ret = new List<HiddenObject>(realList.Count);
		for (int i = 0; i < realList.Count; i++) {
			ret.Add(realList[i]);
		}
		return ret;
	}

	public bool Hidden {
		get { return _hidden; }
	}
	public float ProximityRevealRange = 20.0f;
	public float ConeHalfAngle = 15.0f;
	public Material HiddenObjectMaterial;

	/// <summary>
	/// Holds one entry per re-skinned renderer, with what FullReveal needs to put back.
	/// </summary>
	private List<RendererMaterialInfo> _replacedMaterials;

	public string PartialRevealEffect = "CoinAppear_Secret";
	public const float ShowDuration = 0.35f;

	public const float HiddenRefraction = 0;
	public const string RefractionPropertyName = "_Refraction";
	public bool DestroyIfNoResettable = true;
	bool _started = false;
	float _revealedRefraction = 0.05f;
	public const float StompRevealRange = 10.0f;
	public const float ConeRange = 20.0f;

	bool _hidden = true;
	/// <summary>
	/// Counts from 1 down to 0 during a partial reveal, and reaching 0 sets _visibleRemaining to 1.
	/// </summary>
	float _showRemaining;
	float _visibleRemaining;
	float _hideRemaining;
	public bool StartsHidden = true;
	
	IEnumerator Start(){
		_hiddenObjects.Track(this);
		_started = true;
		// Cloned so the refraction fade changes only this object. OnDestroy destroys this copy,
		// which is why _started is set first.
		HiddenObjectMaterial = new Material(HiddenObjectMaterial);
		_revealedRefraction = HiddenObjectMaterial.GetFloat(RefractionPropertyName);
		var renderers = HelperFunctions.FindComponentsInChildren<Renderer>(this);
		_replacedMaterials = new List<RendererMaterialInfo>(renderers.Count);
		for(int i=0; i<renderers.Count; ++i){
			var renderer = renderers[i];
			
			// Particle and trail renderers are switched off instead of re-skinned. They are not
			// recorded, so neither kind of reveal turns them back on.
			if( renderer is ParticleSystemRenderer || renderer is TrailRenderer ) {
				renderer.enabled = false;
				continue;
			}
			
			var info = new RendererMaterialInfo(renderer);
			_replacedMaterials.Add(info);
			info.ReplaceMaterials(HiddenObjectMaterial);
		}
		HiddenObjectMaterial.SetFloat(RefractionPropertyName, HiddenRefraction);
		GlobalEvents.Node.RegisterEventHandler<PlayerControllerActionStateChangeEvent>(OnPlayerActionStateChanged);
		
		if( StartsHidden ) {
			SetRendererState(false);
		} else {
			Reveal();
		}

		DelayedWork.AddRepeated(
			new DelayedWorkAction(this, RevealCheck),
			10 // Needs to be responsive to provide feedback
			);
		
		DelayedWork.AddDynamicallyStepped(
			PlayerController.Instance.gameObject,
			this,
			DoUpdate
			);
		
		// Make sure none of our children needed projectors
		var projectorDisables = GetComponentsInChildren<DisableProjectorAtRange>(true);
		for( int i = 0; i < projectorDisables.Length; ++ i ) {
			Destroy( projectorDisables[i] );
		}
		
		// Make sure none of our children needed projectors
		var projectorDecalReplacements = GetComponentsInChildren<ReplaceProjectorWithDecal>(true);
		for( int i = 0; i < projectorDecalReplacements.Length; ++ i ) {
			Destroy( projectorDecalReplacements[i] );
		}
		
		// Make sure none of our children needed projectors
		var projectors = GetComponentsInChildren<Projector>(true);
		for( int i = 0; i < projectors.Length; ++ i ) {
			Destroy( projectors[i] );
		}
		
		//Since we may be in "out of play" areas, there could be hundreds of these. If they don't have something worth resetting, destroy them.
		if( DestroyIfNoResettable ) { // Not reusable zones
			yield return new WaitForEndOfFrame();
			if( transform.childCount == 0 ){
				Destroy(gameObject);
				yield break;
			}
		}
	}
	
	void RevealCheck(){
		// Full reveal within range
		if( _hidden && PlayerController.Instance != null ){
			var toPlayerSqr = (PlayerController.Instance.transform.position - transform.position).sqrMagnitude;
			// Distances are compared squared: with the default range of 20, the player must be
			// less than 400 squared units away.
			if( toPlayerSqr < ProximityRevealRange * ProximityRevealRange ){
				// Inside the range, an object that can fully reveal still only gets a partial
				// reveal here. The full reveal needs the camera cone test below.
				if(CanDoFullReveal) {
					Reveal();
				}

				if(CameraMotor.Instance == null){ return; }
				var cam = UnityEngine.Camera.main;
				if(cam == null){ return; }

				// Full reveal only when close enough
				var playerPos = CameraMotor.Instance.CameraTransform.position;
				var objPos = transform.position - playerPos;
				if(objPos.sqrMagnitude < ConeRange * ConeRange){
					var angle = Vector3.Angle(cam.transform.forward, objPos);
					// The half angle is measured from the camera's forward axis, so the default of
					// 15 gives a 30-degree cone.
					if(angle < ConeHalfAngle){
						if(CanDoFullReveal) {
							FullReveal();
						} else {
							Reveal();
						}
					}
				}
			}
		}
	}

	private void SetRendererState(bool state) {
		for(int i=0; i<_replacedMaterials.Count; ++i){
			var mat = _replacedMaterials[i];
			if(mat.ReplacedRenderer != null) {
				mat.ReplacedRenderer.enabled = state;
			}
		}
	}

	private void DoUpdate(float deltaTime){
		if(_hidden){
			if(_showRemaining > 0){
				// Scaled by ShowDuration: a 0.07 step with the 0.35 duration subtracts 0.2 per
				// call, so the fade takes five calls.
				_showRemaining -= deltaTime / ShowDuration;
				if(_showRemaining <= 0) {
					_showRemaining = 0;
					_visibleRemaining = 1;
				}
				// At _showRemaining 1 the lerp gives HiddenRefraction, and at 0 it gives the value
				// read from the material in Start.
				HiddenObjectMaterial.SetFloat(RefractionPropertyName, Mathf.Lerp(_revealedRefraction, HiddenRefraction, _showRemaining));
			}
		}
	}
	
	public void Reveal(){
		if( _hidden ) {
			// Partial reveal
			if( _hideRemaining <= 0 && _showRemaining <= 0 && _visibleRemaining <= 0 ) {
				EffectUtil.PlayEffect(this, PartialRevealEffect, false, false);
			}
			
			if( _visibleRemaining > 0 ) {
				_visibleRemaining = 1;
			} else if( _hideRemaining > 0 ){
				// The show resumes from the hide progress instead of restarting at 1, so the
				// refraction stays continuous.
				_showRemaining = _hideRemaining;
			} else if( _showRemaining <= 0 ){
				_showRemaining = 1;
			}
			SetRendererState(true);
		}
	}
	
	public void FullReveal(bool force = false) {
		if( _hidden ) {
			// Without force, an object whose CanDoFullReveal is off only ever partially reveals.
			// Clearing _hidden stops DoUpdate, Reveal and RevealCheck from acting again.
			if( force || CanDoFullReveal ) {
				_hidden = false;
				SetRendererState(true);
				
				for(int i=0; i<_replacedMaterials.Count; ++i){
					var mat = _replacedMaterials[i];
					mat.ResetMaterials();
				}
				
				PlayEffectOnEnable.PrimeAndPlay(gameObject);
			}
		}
	}
	
	protected override void OnPlayerEnter(PlayerController player){
		FullReveal(false);
	}

	void OnPlayerActionStateChanged(PlayerControllerActionStateChangeEvent e){
		// Unity's overloaded null check catches an event that reaches a component already
		// destroyed.
		if(this == null){
			return;
		}
		
		if(e.CurrentState == PlayerActionState.Stomping){
			var dist = (e.Controller.transform.position - transform.position).sqrMagnitude;
			if(dist < StompRevealRange*StompRevealRange){
				Reveal();
			}
		}
	}
	
	protected override void OnDestroy(){
		// Before Start runs, the field still points at the shared material asset rather than this
		// instance's clone, so _started guards the destroy.
		if(_started && HiddenObjectMaterial != null){
			DestroyImmediate(HiddenObjectMaterial);
		}

		if( GlobalEvents.HasInstance ) {
			GlobalEvents.Node.RemoveEventHandler<PlayerControllerActionStateChangeEvent>(OnPlayerActionStateChanged);
		}
	}

	class RendererMaterialInfo {
		public Renderer ReplacedRenderer;
		public Material[] ReplacedMaterials;
		public UnityEngine.Rendering.ShadowCastingMode CastShadows;
		public bool ReceiveShadows;

		public RendererMaterialInfo(Renderer toReplace) {
			ReplacedRenderer = toReplace;
			ReplacedMaterials = toReplace.sharedMaterials;
			CastShadows = ReplacedRenderer.shadowCastingMode;
			ReceiveShadows = ReplacedRenderer.receiveShadows;
		}

		public void ReplaceMaterials(Material newMaterial) {
			if(ReplacedRenderer != null) {
				var newMaterials =
					new Material[ReplacedMaterials.Length];

				for(int iMaterial = 0; iMaterial < newMaterials.Length; iMaterial++) {
					newMaterials[iMaterial] = newMaterial;
				}

				ReplacedRenderer.sharedMaterials = newMaterials;
				ReplacedRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				ReplacedRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}

		public void ResetMaterials() {
			if(ReplacedRenderer != null) {
				ReplacedRenderer.sharedMaterials = ReplacedMaterials;
				ReplacedRenderer.shadowCastingMode = CastShadows;
				ReplacedRenderer.receiveShadows = ReceiveShadows;
			}
		}
	}
}
