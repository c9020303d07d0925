/*
 * Builds a key-to-sprite dictionary from serialized pairs in Awake and exposes it through a static
 * lookup on the most recently awakened instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Playful.SuperLucky.Ui
{
	public class UiSpriteLookupTable : MonoBehaviour
	{
		[System.Serializable]
		private class SpritePair
		{
			[SerializeField] private string _key = null;
			[SerializeField] private Sprite _sprite = null;

			public string Key
			{
				get { return _key; }
			}

			public Sprite Sprite
			{
				get { return _sprite; }
			}
		}

		private static UiSpriteLookupTable _instance;

		[SerializeField] private List<SpritePair> _sprites = new List<SpritePair>();

		private Dictionary<string, Sprite> _spritesByKey = new Dictionary<string, Sprite>();

		private Sprite GetSpriteInternal(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return null;
			}

			Sprite sprite;

			// A missing key leaves sprite null, so unknown, null and empty keys all return null.
			_spritesByKey.TryGetValue(key, out sprite);

			return sprite;
		}

		public static Sprite GetSprite(string key)
		{
			// Returns null before any table has awoken.
			if (_instance == null)
			{
				return null;
			}

			return _instance.GetSpriteInternal(key);
		}

		private void Awake()
		{
			_instance = this;

			// Pairs with empty keys are skipped; a repeated key keeps the sprite of the last pair.
			for (int i = 0, len = _sprites.Count; i < len; ++i)
			{
				SpritePair spritePair = _sprites[i];

				if (string.IsNullOrEmpty(spritePair.Key))
				{
					continue;
				}

				_spritesByKey[spritePair.Key] = spritePair.Sprite;
			}
		}
	}
}
