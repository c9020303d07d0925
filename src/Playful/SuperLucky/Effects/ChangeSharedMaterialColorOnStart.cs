/*
 * Picks a color at Start, either a random hue at half saturation and full brightness or a random
 * blend of Color1 and Color2, and writes it into one material slot of the renderer. With
 * onlyThisObject it edits a copy from MaterialInstanceController. Otherwise it edits the shared
 * material, and OnDisable puts back the color saved just before the change.
 */
using UnityEngine;
using System;

namespace Playful.SuperLucky.Effects
{
//This component should never be used. The operation it performs will actually change the underlying Material object, instead of a per-object instance of a material.
[Obsolete("This component can mess with things it shouldn't (material assets rather than only instanced versions): \nIf we really need to change those to specific colors, we should use material variants.")]
[RequireComponent(typeof(Renderer))]
public class ChangeSharedMaterialColorOnStart : MonoBehaviour 
{
	public string ColorProperty = "_Color";
	public Color Color1 = Color.white;
	public Color Color2 = Color.black;
	/// <summary>
	/// Index into the renderer's material array; it must be in range for both the instanced and the
	/// shared lookup.
	/// </summary>
	public int materialElementNumber = 0;
	public bool randomColor = false;
	public bool onlyThisObject = false; 

	/// <summary>
	/// Holds the value read from ColorProperty before the new color is written, so OnDisable can
	/// restore the shared material.
	/// </summary>
	private Color _startColor = Color.white;
	private Renderer _renderer;
	private Material _mat;
	
	// Use this for initialization
	void Start () 
	{
		Color c;
		if (randomColor)
			c = Color.HSVToRGB(UnityEngine.Random.value, 0.5f, 1.0f);
		else
			c = Color.Lerp(Color1, Color2, UnityEngine.Random.value);
		
		_renderer = this.GetComponent<Renderer>();

		if(onlyThisObject)
		{
			_mat = Playful.SuperLucky.Utilities.MaterialInstanceController.RequestInstancedMaterials(this, _renderer)[materialElementNumber];
		}
		else
		{
			_mat = _renderer.sharedMaterials[materialElementNumber];
		}

		if (_renderer != null && _mat != null)
		{
			_startColor = _mat.GetColor(ColorProperty);
			_mat.SetColor(ColorProperty, c);
		}
	}
	
	private void OnDisable() 
	{
		// Instanced copies are not restored here because they belong to this object alone.
		if (_renderer != null && _mat != null && !onlyThisObject)
		{
			_renderer.sharedMaterials[materialElementNumber].SetColor(ColorProperty, _startColor);
		}
	}
}

}
