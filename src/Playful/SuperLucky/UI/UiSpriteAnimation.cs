/*
 * Cycles an Image through a sprite list at a fixed frame rate using unscaled time, so it keeps
 * animating when the time scale is zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Playful.SuperLucky.Ui
{
	public class UiSpriteAnimation : MonoBehaviour
	{
		[SerializeField] private Image _image = null;

		[SerializeField] private float _frameRate = 10.0f;

		[SerializeField] private List<Sprite> _sprites = new List<Sprite>();

		private float _currentFrameTime = 0.0f;
		private int _currentFrame = 0;

		private void SetSprite()
		{
			if (_image == null)
			{
				return;
			}

			_image.sprite = _sprites[_currentFrame];
		}

		private void UpdateAnim(float deltaTime)
		{
			// Whole elapsed frames are consumed and the fraction is kept; e.g. 10 fps over 0.25 s
			// adds 2.5, advancing two frames and leaving 0.5.
			_currentFrameTime += deltaTime * _frameRate;

			if (_currentFrameTime >= 1.0f)
			{
				int addFrames = (int)_currentFrameTime;
				_currentFrameTime -= addFrames;

				_currentFrame = (_currentFrame + addFrames) % _sprites.Count;
				SetSprite();
			}
		}
		
		private void Update()
		{
			UpdateAnim(Time.unscaledDeltaTime);
		}
	}
}
