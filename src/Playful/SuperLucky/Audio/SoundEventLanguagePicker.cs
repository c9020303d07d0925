/*
 * Posts a localized sound event at this object's position when it starts, choosing the event by
 * the current localization language code. The serialized list pairs language codes with event
 * names and defaults to a fixed set of languages whose event names are filled in the inspector.
 * Awake turns the list into a lookup table. Start plays the matching event, or the en-US one when
 * the current language has none.
 */
using System.Collections.Generic;
using I2.Loc;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Audio {
	
	public class SoundEventLanguagePicker : MonoBehaviour
	{
		[System.Serializable]
        public struct LanguageToEventMap
        {
	        [HideInInspector]
            public string LanguageName;
	        [HideInInspector]
	        public string LanguageCode;
            public string EventName;

            public LanguageToEventMap( string inName, string inCode )
            {
	            LanguageName = inName;
	            LanguageCode = inCode;
	            // Event names start null, so a language left blank falls back to en-US at lookup
	            // time.
	            EventName = null;
            }
        }

		[SerializeField]
		private List<LanguageToEventMap> _languageToEventList = new List<LanguageToEventMap>() {
			new LanguageToEventMap("English", "en-US"),
			new LanguageToEventMap("Spanish (Mexico)", "es-MX"),
			new LanguageToEventMap("Spanish (Castilian)", "es-ES"),
			new LanguageToEventMap("French (France)", "fr-FR"),
			new LanguageToEventMap("German", "de"),
			new LanguageToEventMap("Italian (Italy)", "it-IT"),
			new LanguageToEventMap("Portuguese (Brazil)", "pt-BR"),
			new LanguageToEventMap("Russian", "ru"),
			new LanguageToEventMap("Finnish", "fi"),
			new LanguageToEventMap("Swedish (Sweden)", "sv-SE"),
			new LanguageToEventMap("Norwegian", "nb"),
			new LanguageToEventMap("Danish", "da"),
			new LanguageToEventMap("Dutch", "nl"),
			new LanguageToEventMap("Portuguese (Portugal)", "pt-PT"),
			new LanguageToEventMap("Greek", "el"),
			new LanguageToEventMap("Turkish", "tr"),
			new LanguageToEventMap("Czech", "cs"),
			new LanguageToEventMap("Hungarian", "hu"),
		};

		private Dictionary<string, string> _lookupTable = new Dictionary<string, string>();
		void Awake()
		{
			InitializeAll();
		}

		void InitializeAll()
		{
			_lookupTable.Clear();
			
			for(int i=0; i < _languageToEventList.Count; ++i)
			{
				// Dictionary.Add throws on a duplicate key, so each language code must appear only
				// once in the list.
				_lookupTable.Add(_languageToEventList[i].LanguageCode, _languageToEventList[i].EventName);
			}
		}
		void Start()
		{
			string playableEvent;
			
			if(!_lookupTable.TryGetValue( LocalizationManager.CurrentLanguageCode, out playableEvent ) || string.IsNullOrEmpty(playableEvent))
			{
				// When neither the current language nor en-US has a non-empty event, nothing
				// plays.
				if(!_lookupTable.TryGetValue( "en-US", out playableEvent ) || string.IsNullOrEmpty(playableEvent))
				{
					return;
				}
			}
			
			PlayfulAudio.PostEventAt(playableEvent, gameObject.transform.position);
		}
	}
}
