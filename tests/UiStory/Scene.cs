using System.Reflection;
using I2.Loc;
using Playful.SuperLucky.Config;
using UnityEngine;

namespace Tests.UiStory
{
    // Plays the scene's part: objects with the serialized fields a scene or asset would hold.
    static class Scene
    {
        public static T Set<T>(T target, string field, object value) { return Fields.Set(target, field, value); }

        public static object Get(object target, string field) { return Fields.Get(target, field); }

        // An inactive object, so that components get their fields before Awake and OnEnable, as in a loaded scene.
        public static GameObject Object(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        // The keyboard's Return pressed and released, a frame each.
        public static void Press()
        {
            InControl.Keyboard.Press(InControl.Key.Return);
            EngineLoop.RunFrames(1);
            InControl.Keyboard.Release(InControl.Key.Return);
            EngineLoop.RunFrames(1);
        }

        // The level's settings and a player standing at the origin, as a level scene holds them.
        public static GameObject Player(out GameObject levelSettings)
        {
            levelSettings = new GameObject("LevelSettings");
            levelSettings.AddComponent<LevelSettings>();
            var go = Object("Player");
            LevelPlayer.Build(go).Collider.center = new Vector3(0f, 1f, 0f);
            go.SetActive(true);
            return go;
        }

        // The language source of the scene: languages (name, code) and terms with a translation per language.
        public static LanguageSource Languages(string[] languages, params string[][] terms)
        {
            var go = new GameObject("I2Languages");
            var source = go.AddComponent<LanguageSource>();
            foreach (string language in languages)
            {
                string[] nameCode = language.Split('/');
                source.mSource.mLanguages.Add(new LanguageData { Name = nameCode[0], Code = nameCode[1] });
            }
            foreach (string[] term in terms)
                source.mSource.mTerms.Add(new TermData { Term = term[0], Languages = term[1..] });
            return source;
        }
    }
}
