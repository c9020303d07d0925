/*
 * Scrolls a texture offset on one of this object's instanced materials, adding uvAnimationRate per
 * second, only while the renderer is visible. With RandomDirection set, Awake overrides both the
 * start offset and the inspector rate with random values from 0 to 1 on each axis. The offset
 * keeps growing, so rate (1, 0) gives offset (2, 0) after 2 seconds.
 */
using Playful.SuperLucky.Utilities;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
	public class AnimatedUVs : MonoBehaviour
	{
	    public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
        public bool RandomDirection = true;
	    public string textureName = "_MainTex";
        public int materialIndex;

	    private Vector2 uvOffset = Vector2.zero;
	    private Renderer _renderer;
	    private Material[] _materials;
	    private int _textureId;

	    void Awake ()
	    {
	        if (RandomDirection)
	        {
	            uvOffset = new Vector2(Random.Range(0f, 1f), Random.Range(0f, 1f));
	            uvAnimationRate = new Vector2(Random.Range(0f, 1f), Random.Range(0f, 1f));
	        }

	        _textureId = Shader.PropertyToID(textureName);
	       
	        _renderer = GetComponent<Renderer>();
	        if (_renderer != null)
	        {
	            _materials = MaterialInstanceController.RequestInstancedMaterials(this, _renderer);
	        }
	    }

	    void LateUpdate()
	    {
	        if (_renderer != null && _renderer.isVisible && _materials != null)
	        {
	            uvOffset += (uvAnimationRate*Time.deltaTime);
	            // materialIndex must be below the length of the instanced array.
	            _materials[materialIndex].SetTextureOffset(_textureId, uvOffset);
	        }
	    }
	}
}
