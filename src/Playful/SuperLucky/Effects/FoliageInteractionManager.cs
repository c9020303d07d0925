using UnityEngine;
using System.Collections.Generic;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Effects {
	/// <summary>
	/// The manager that the FoliageInteraction components submit to, and the 
	/// shaders update from. Keeps track of the top 10 constant pushes and top 10 waves based 
	/// on distance to the player, as those are the ones that are the most visible. 
	/// </summary>
	public class FoliageInteractionManager : MonoBehaviour {

		public static FoliageInteractionManager Instance;

		/// <summary>
		/// Ten slots per kind cap what reaches the shaders. Unity fixes a global array's size the
		/// first time it is set.
		/// </summary>
		private Vector4[]	_FPCpositions = new Vector4[10];
		private float[]		_FPCintensities = new float[10];
		private Vector4[]	_FPCvelocities = new Vector4[10];
		private Vector4[]	_FPWpositions = new Vector4[10];
		private Vector4[]	_FPWproperties = new Vector4[10];

		private List<FoliagePushConstant>	_fpcList;
		private List<FoliagePushWave>		_fpwList;

	    private PlayerController _player;

		void Start() {
			// Set in Start, so pushes submitted before then are dropped by the null check in
			// FoliageInteraction.
			if(Instance == null) {
				Instance = this;	
			} else {
				// Only the duplicate component is removed, not its GameObject.
				Destroy(this);
			}
			
			_fpcList = new List<FoliagePushConstant> ();
			_fpwList = new List<FoliagePushWave> ();

	        FindPlayer();
		}

	    private void FindPlayer() {   
	        _player = PlayerController.Instance;
	    }


	    /// <summary>
	    /// Called by FoliageInteraction, adding a new constant push position
	    /// </summary>
	    public void AddPushConstant(Vector3 position, float size, float intensity, Vector3 velocity) {
			FoliagePushConstant fpc = new FoliagePushConstant();
			fpc.Position = position;
			fpc.Size = size;
			fpc.Intensity = intensity;
			// Distance is measured when the push is submitted, and is 0 while there is no player.
			fpc.Distance = _player != null ? Vector3.Distance (position, _player.transform.position) : 0.0f;
			fpc.Velocity = velocity;
			_fpcList.Add (fpc);
		}

	    /// <summary>
	    /// Called by FoliageInteraction, adding a new wave position
	    /// </summary>
		public void AddPushWave(Vector3 position, float size, float intensity, float speed, float frequency, float startTime) {
			FoliagePushWave wp = new FoliagePushWave ();
			wp.Position = position;
			wp.Size = size;
			wp.Intensity = intensity;
			wp.Speed = speed;
			wp.Frequency = frequency;
			wp.StartTime = startTime;
			wp.Distance = _player != null ? Vector3.Distance (position, _player.transform.position) : 0.0f;
			_fpwList.Add (wp);
		}

		/// <summary>
		/// Ascending distance, so the nearest push sorts first.
		/// </summary>
		private int CompareConstant(FoliagePushConstant a, FoliagePushConstant b) {
			return a.Distance.CompareTo (b.Distance);
		}

		private int CompareWave(FoliagePushWave a, FoliagePushWave b) {
			return a.Distance.CompareTo (b.Distance);
		}

	    /// <summary>
	    /// The magic update thats sorts all the constant and wave handlers and submits to the shader.
	    /// </summary>
	    void LateUpdate() {
			
	        // The player may not exist yet at Start, so lookup is retried every frame.
	        if(_player == null) {
	            FindPlayer();
	        }


	        // Nearest first, so the ten slots filled below go to the pushes closest to the player.
	        _fpcList.Sort (CompareConstant);
			_fpwList.Sort (CompareWave);

			int totalFPC = 0;

			for(int i = 0; i < _fpcList.Count; i++) {
				if(i < 10) {
					// xyz is position and w is size.
					_FPCpositions[i] = new Vector4(_fpcList[i].Position.x, _fpcList[i].Position.y, _fpcList[i].Position.z, _fpcList[i].Size);
					_FPCintensities[i] = _fpcList[i].Intensity;
					// w is always 0.
					_FPCvelocities[i] = new Vector4(_fpcList[i].Velocity.x, _fpcList[i].Velocity.y, _fpcList[i].Velocity.z, 0.0f);
					totalFPC++;
				} else {
					break;
				}
			}

	        // Slots beyond the total keep values from earlier frames. Only the count marks which
	        // entries are current.
	        Shader.SetGlobalVectorArray("_FPCpositions", _FPCpositions);
	        Shader.SetGlobalFloatArray("_FPCintensities", _FPCintensities);
	        Shader.SetGlobalVectorArray("_FPCvelocities", _FPCvelocities);
	        Shader.SetGlobalInt("_TotalFPC", totalFPC);

			int totalFPW = 0;

			for(int i = 0; i < _fpwList.Count; i++) {
				if(i < 10) {
					_FPWpositions[i] = new Vector4(_fpwList[i].Position.x, _fpwList[i].Position.y, _fpwList[i].Position.z, _fpwList[i].Size);
					// Intensity, speed, frequency and start time are packed into x, y, z and w.
					_FPWproperties[i] = new Vector4(_fpwList[i].Intensity, _fpwList[i].Speed, _fpwList[i].Frequency, _fpwList[i].StartTime);
					totalFPW++;
				} else {
					break;
				}
			}

	        Shader.SetGlobalVectorArray("_FPWpositions", _FPWpositions);
	        Shader.SetGlobalVectorArray("_FPWproperties", _FPWproperties);
	        Shader.SetGlobalInt("_TotalFPW", totalFPW);

			// Cleared every frame, so a push disappears in the frame its source stops submitting.
			_fpcList.Clear ();
			_fpwList.Clear ();
		}
	}
}
