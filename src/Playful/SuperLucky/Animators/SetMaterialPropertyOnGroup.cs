/*
 * Sets one float shader property on the materials of a list of objects, using one value while the
 * component is enabled and another while it is disabled. Awake asks MaterialInstanceController for
 * the materials of every listed object that has a Renderer, skipping null objects and null
 * results. It caches the property ID from its name and applies the enabled value. OnEnable and
 * OnDisable then reapply the matching value to that cached set.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Utilities;
using UnityEngine;

namespace Playful.SuperLucky.Animators
{
	public class SetMaterialPropertyOnGroup : MonoBehaviour
	{
		[SerializeField] private string _propName = string.Empty;
		[SerializeField] private GameObject[] _objectList;
		[SerializeField] private float OnDisableValue;
		[SerializeField] private float OnEnableValue = 1.0f;
		private Material[] _materials;
		private int _propertyId = -1;

		//----------------------------------------------------------------------
		private void Awake()
		{
			var instancedMaterialList = new List<Material>();
			for( var i=0; i<_objectList.Length; i++)
			{
				GameObject go = _objectList[i];
				if( go == null ){
					continue;
				}

				Renderer rend = go.GetComponent<Renderer>();
				if( rend == null ){
					continue;
				}

				// get instanced materials from outer system
				Material[] materials = MaterialInstanceController.RequestInstancedMaterials( this, rend );
				if( materials == null ){
					continue;
				}

				instancedMaterialList.AddRange(materials);
			}

			_materials = instancedMaterialList.ToArray();
			// Cached once, so changing _propName after Awake has no effect.
			_propertyId = Shader.PropertyToID(_propName);

			// initialize to kEnabled state. Doesn't enable object, just initializes the OnEnable shader state
			SetMaterialProperty( OnEnableValue );
		}

		//----------------------------------------------------------------------
		private void OnEnable()
		{
			SetMaterialProperty( OnEnableValue );
		}

		//----------------------------------------------------------------------
		private void OnDisable()
		{
			SetMaterialProperty( OnDisableValue );
		}

		//----------------------------------------------------------------------
		private void SetMaterialProperty( float val )
		{
			if (_materials == null) {
				return;
			}
			for (var i=0; i<_materials.Length; i++) {
				_materials[i].SetFloat(_propertyId, val);
			}
		}
	}
}
