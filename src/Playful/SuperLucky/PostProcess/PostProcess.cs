using UnityEngine;

namespace Playful.SuperLucky.PostProcess
{
	/// <summary>
	/// Bloom and god-ray settings of the main camera's image effect. GlobalFogControl pushes the
	/// level's values here.
	/// </summary>
	[RequireComponent(typeof(UnityEngine.Camera))]
	public class PostProcess : MonoBehaviour
	{
		public bool BloomEnabled;
		public float BloomAmount = 1;
		public float BloomThreshold = 1;
		public float BloomExtra = 0.1f;
		public float BloomSpread = 6;
		public bool GodRaysEnabled;
		public float GodRayAmount = 1;
	}
}
