/*
 * Each frame, queues this object's renderer with the CharShadowRenderer singleton, which draws
 * only what was queued since its previous LateUpdate.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
[RequireComponent(typeof(Renderer))]
public class CharShadow : MonoBehaviour 
{
	private Renderer _renderer;
	
	private void Start() 
	{
		_renderer = this.GetComponent<Renderer>();
	}
	
	private void Update() 
	{
		if (CharShadowRenderer.Instance != null)
			CharShadowRenderer.Instance.DrawShadow(_renderer);
	}
}

}
