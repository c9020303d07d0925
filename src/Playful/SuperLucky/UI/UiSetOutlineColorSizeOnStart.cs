/*
 * On start, sets the outline color and width of a TextMeshPro on the same object, narrowing the
 * width for some saved language codes.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
namespace Playful.SuperLucky.Ui
{
	public class UiSetOutlineColorSizeOnStart : MonoBehaviour
	{
		[SerializeField] private Color _outlineColor = new Color();
		private TextMeshPro _textMesh = null;
		[SerializeField] private float _outlineWidth = 0.5f;
		
		private void Start()
		{
			_textMesh = GetComponent<TextMeshPro>();
			if (_textMesh != null)
			{
				var langCode = string.Empty;
				if (PersistentSettings.Instance != null)
				{
					langCode = PersistentSettings.Instance.LanguageCodeSetting;
				}
				
				// Code "el" quarters the width (0.5 becomes 0.125), codes containing "zh-" halve
				// it (0.25), and an empty code leaves it unchanged.
				if (string.Equals(langCode, "el", StringComparison.OrdinalIgnoreCase))
				{
					_outlineWidth /= 4.0f;
				} else if (langCode.Contains("zh-"))
				{
					_outlineWidth /= 2.0f;
				}

				_textMesh.outlineWidth = _outlineWidth;
				_textMesh.outlineColor = _outlineColor;
			}
		}
	}
}
