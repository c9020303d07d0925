/*
 * Drives the options menus as a player would. Each test builds a menu's objects inactive, wires
 * their private fields, activates them and runs engine frames, then presses keys or clicks through
 * the Ui helpers. It checks both what the widgets show and what ends up in GraphicsSettings,
 * QualitySettings, Screen, the localization manager and PersistentSettings. Settings are then read
 * back from storage to show that closing a menu or picking an entry also saved it. The tests share
 * one booted game, so each one either creates its own settings instance first or puts back what it
 * changed before it ends.
 */
using System.Collections.Generic;
using I2.Loc;
using InControl;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Ui;
using Playful.Unity.Utility;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.UiMenus
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which these need because they all drive
    /// the same game, input devices and static settings.
    /// </summary>
    [Collection("Game UiMenus")]
    public class OptionsTests
    {
        /// <summary>
        /// Every test starts from a booted game that has finished loading; Ui.Settle runs frames
        /// until no level load, loading screen or fade remains, and throws a TimeoutException after
        /// 2000 frames.
        /// </summary>
        public OptionsTests()
        {
            GameBoot.Ensure();
            Ui.Settle();
        }

        /// <summary>
        /// Builds a slider from 0 to max whose ends sit at local x = -5 and x = 5 and whose
        /// clickable bar is a mesh spanning the same width and one unit of height, so a click's x
        /// along the bar maps onto the value range. The object is left inactive so the caller can
        /// finish wiring before the slider's own startup runs.
        /// </summary>
        static UISlider Slider(string name, Transform parent, float max)
        {
            var slider = Ui.Object(name, parent, typeof(Playful.Unity.Events.LocalEvents), typeof(UISlider)).GetComponent<UISlider>();
            slider.MaxValue = max;
            slider.Rounding = 1;
            var bar = Ui.Object("Bar", slider.transform, typeof(MeshFilter));
            bar.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-5f, -0.5f, 0f), new Vector3(5f, 0.5f, 0f) } };
            slider.MouseClickable = bar;
            slider.MinPosition = Ui.Object("Min", slider.transform).transform;
            slider.MaxPosition = Ui.Object("Max", slider.transform).transform;
            slider.MinPosition.localPosition = new Vector3(-5f, 0f, 0f);
            slider.MaxPosition.localPosition = new Vector3(5f, 0f, 0f);
            return slider;
        }

        /// <summary>
        /// A toggle of the given button type with a TextMeshPro label that also carries a Localize
        /// component; the label is switched on itself but stays inactive in the hierarchy until the
        /// toggle is. Ui.Set stores it in the private _label field and hands back the toggle.
        /// </summary>
        static T Toggle<T>(string name, Transform parent) where T : UIButtonToggle
        {
            var toggle = Ui.Object(name, parent, typeof(Playful.Unity.Events.LocalEvents), typeof(T)).GetComponent<T>();
            var label = Ui.Object("Label", toggle.transform, typeof(TextMeshPro), typeof(Localize));
            label.GetComponent<RectTransform>().sizeDelta = new Vector2(4f, 0.8f);
            label.SetActive(true);
            return Ui.Set(toggle, "_label", label.GetComponent<TextMeshPro>());
        }

        // A scrolling options list (languages, resolutions): five labels around the selection, two arrows and the picker button.
        static List<T> ScrollList<T>(GameObject root, out GameObject picker, System.Type pickerType) where T : Component
        {
            var labels = new List<T>();
            // The tests read labels[2] as the selected entry, with two neighbours on each side.
            for (int i = 0; i < 5; i++) labels.Add(Ui.Object("Label" + i, root.transform, typeof(T)).GetComponent<T>());
            picker = Ui.Object("Picker", root.transform, typeof(Playful.Unity.Events.LocalEvents), pickerType);
            Ui.Object("Up", root.transform, typeof(Playful.Unity.Events.LocalEvents), typeof(Animator));
            Ui.Object("Down", root.transform, typeof(Playful.Unity.Events.LocalEvents), typeof(Animator));
            // Only direct children are switched on; root stays inactive until the test has set the
            // list's fields.
            foreach (Transform child in root.transform) child.gameObject.SetActive(true);
            return labels;
        }

        [Fact]
        public void GraphicsPanelShowsTheSettingsFollowsThePresetAndAppliesAndSavesOnClose()
        {
            // A fresh High preset with VSync on, which the panel is expected to show as 2 on the 0
            // to 3 preset slider, with textures at 3, shadows at 2 and the VSync toggle on.
            GraphicsSettings.Instance = new GraphicsSettings(GraphicsSettings.Preset.High, true);
            var panel = Ui.Object("Graphics", null, typeof(UIAdvancedGraphics));
            var quality = Ui.Object("Quality", panel.transform, typeof(UIQualityLevelSlider));
            var presetSlider = Slider("PresetSlider", quality.transform, 3);
            quality.GetComponent<UIQualityLevelSlider>().Slider = presetSlider;
            var textures = Slider("Textures", panel.transform, 3);
            var effects = Slider("Effects", panel.transform, 2);
            effects.transform.position = new Vector3(0f, -2f, 0f);
            var shadows = Slider("Shadows", panel.transform, 2);
            var vsync = Toggle<UIButtonToggle>("VSync", panel.transform);
            var graphics = panel.GetComponent<UIAdvancedGraphics>();
            Ui.Set(graphics, "_qualitySetting", quality);
            Ui.Set(graphics, "_textureSlider", textures);
            Ui.Set(graphics, "_effectSlider", effects);
            Ui.Set(graphics, "_shadowSlider", shadows);
            Ui.Set(graphics, "_vsyncButtonToggle", vsync);
            // Everything is activated together only after every private field is set, so the
            // panel's startup sees a complete hierarchy; the two frames that follow let it copy
            // the settings into the widgets.
            foreach (var t in panel.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            Assert.Equal(2f, presetSlider.Value);
            Assert.Equal(3f, textures.Value);
            Assert.Equal(2f, shadows.Value);
            Assert.True(vsync.Value);

            // Moving the preset slider to 0 makes the panel apply the low preset to every detail
            // slider: textures 2, effects and shadows 0.
            presetSlider.SetValue(0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(2f, textures.Value);
            Assert.Equal(0f, effects.Value);
            Assert.Equal(0f, shadows.Value);

            // The effects slider clicked with the mouse: beside its bar nothing changes, on it the value is where it was clicked.
            var camera = Ui.UiCamera(Vector3.zero);
            // The effects slider was moved to y = -2, so both clicks are on its row. x = 8 is past
            // the bar's right end at 5 and leaves the value at 0. x = 0.5 is 5.5 of 10 units from
            // the left end, 0.55 of the range, which on the 0 to 2 slider is 1.1 and is expected
            // to read as 1.
            Ui.Click(camera, new Vector3(8f, -2f, 0f));
            Assert.Equal(0f, effects.Value);
            Ui.Click(camera, new Vector3(0.5f, -2f, 0f));
            Assert.Equal(1f, effects.Value);
            Object.Destroy(camera.gameObject);
            // One click turns VSync off; closing the panel then applies and saves, which the test
            // checks against the Low preset and the engine's QualitySettings.
            vsync.OnClicked(Vector3.zero);
            panel.SetActive(false);
            Assert.Equal(GraphicsSettings.Preset.Low, GraphicsSettings.Instance.CurrentPreset);
            Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
            Assert.Equal(1, QualitySettings.masterTextureLimit);

            // Dropping the instance and loading again reads back what was saved: the effects value
            // 1 comes back as Medium and VSync as off.
            GraphicsSettings.Instance = null;
            GraphicsSettings.Load();
            Assert.Equal(GraphicsSettings.Preset.Low, GraphicsSettings.Instance.CurrentPreset);
            Assert.Equal(GraphicsSettings.EffectQuality.Medium, GraphicsSettings.Instance.EffectQualitySetting);
            Assert.False(GraphicsSettings.Instance.VSyncEnabled);
        }

        [Fact]
        public void GraphicsAndAudioMenuAppliesAMovedPresetOnCloseAndKeepsTheFullScreenChoice()
        {
            GraphicsSettings.Instance = new GraphicsSettings(GraphicsSettings.Preset.High, true);
            // Full screen is set to Off by hand so the test can check that applying a preset on
            // close does not replace it.
            GraphicsSettings.Instance.FullScreenSetting = GraphicsSettings.FullScreen.Off;
            var menu = Ui.Object("GraphicsAudio", null, typeof(UIGraphicsAudioOptionsMenu));
            var quality = Ui.Object("Quality", menu.transform, typeof(UIQualityLevelSlider));
            var presetSlider = Slider("PresetSlider", quality.transform, 3);
            quality.GetComponent<UIQualityLevelSlider>().Slider = presetSlider;
            Ui.Set(menu.GetComponent<UIGraphicsAudioOptionsMenu>(), "_qualitySetting", quality);
            foreach (var t in menu.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            Assert.Equal(2f, presetSlider.Value);

            // Closed unchanged: the settings stay the same object, applied and saved.
            var settings = GraphicsSettings.Instance;
            menu.SetActive(false);
            Assert.Same(settings, GraphicsSettings.Instance);

            menu.SetActive(true);
            // 1.4 lies between the slider's whole steps and must still land on the Medium preset.
            presetSlider.SetValue(1.4f);
            // The engine's texture limit is overwritten so the assertion below proves that closing
            // the menu writes the new settings into QualitySettings.
            QualitySettings.masterTextureLimit = 3;
            menu.SetActive(false);
            Assert.Equal(GraphicsSettings.Preset.Medium, GraphicsSettings.Instance.CurrentPreset);
            Assert.Equal(GraphicsSettings.FullScreen.Off, GraphicsSettings.Instance.FullScreenSetting);
            Assert.Equal((int)GraphicsSettings.Instance.TextureQualitySetting, QualitySettings.masterTextureLimit);
            // Reloading from storage shows that the moved preset and the untouched full-screen
            // choice were both saved.
            GraphicsSettings.Instance = null;
            GraphicsSettings.Load();
            Assert.Equal(GraphicsSettings.Preset.Medium, GraphicsSettings.Instance.CurrentPreset);
            Assert.Equal(GraphicsSettings.FullScreen.Off, GraphicsSettings.Instance.FullScreenSetting);
            Object.Destroy(menu);
        }

        [Fact]
        public void ResolutionListOpensOnTheCurrentModeAndAppliesAndKeepsThePickedOne()
        {
            GraphicsSettings.Instance = new GraphicsSettings(GraphicsSettings.Preset.High, true);
            // The screen starts at 1920 x 1080, which the list must open on. labels[0], two places
            // above the selection, is expected to be empty, and 1600 x 900 is expected directly
            // below.
            Screen.SetResolution(1920, 1080, true);
            var root = Ui.Object("Resolutions", null, typeof(Playful.Unity.Events.LocalEvents), typeof(UIResolutionList));
            var labels = ScrollList<TextMeshPro>(root, out GameObject picker, typeof(UISetResolutionOnClick));
            var list = root.GetComponent<UIResolutionList>();
            // The one picker object is the list's only entry object, and its component is also set
            // as the active picker button.
            list.ListObjects = new List<GameObject> { picker };
            // The field takes TMP_Text, so the TextMeshPro labels are cast into a new list.
            Ui.Set(list, "_visibleLabels", labels.ConvertAll(l => (TMP_Text)l));
            Ui.Set(list, "_upArrow", root.transform.Find("Up").gameObject);
            Ui.Set(list, "_downArrow", root.transform.Find("Down").gameObject);
            Ui.Set(list, "_activePickerButton", picker.GetComponent<UISetResolutionOnClick>());
            root.SetActive(true);
            EngineLoop.RunFrames(2);
            Assert.Equal("1920 x 1080", labels[2].text);
            Assert.Equal("1600 x 900", labels[3].text);
            Assert.Equal(string.Empty, labels[0].text);

            // Up arrow moves the selection to 1600 x 900, the entry that was shown below it, and
            // Return applies that mode to the Screen.
            Ui.Press(Key.UpArrow);
            Assert.Equal("1600 x 900", labels[2].text);
            Ui.Press(Key.Return);
            Assert.Equal(1600, Screen.width);
            Assert.Equal(900, Screen.height);

            // Loading again must report the picked width, so picking a resolution also stored it.
            GraphicsSettings.Load();
            Assert.Equal(1600, GraphicsSettings.Instance.Resolution.Width);
        }

        [Fact]
        public void LanguageAndGameplayChoicesApplyAndAreKeptInTheSettingsFile()
        {
            // The shared game's language setting is kept so it can be put back at the end.
            string languageSetting = PersistentSettings.Instance.LanguageCodeSetting;
            var languages = new GameObject("Languages").AddComponent<LanguageSource>();
            // Two languages, each with a term named by its code. The expected texts show each
            // language named in its own language: English from the English column and Français
            // from the French one, even while English is still current.
            languages.mSource.mLanguages.Add(new LanguageData { Name = "English", Code = "en" });
            languages.mSource.mLanguages.Add(new LanguageData { Name = "French", Code = "fr" });
            languages.mSource.mTerms.Add(new TermData { Term = "BoldFont", Languages = new[] { "", "" } });
            languages.mSource.mTerms.Add(new TermData { Term = "en", Languages = new[] { "English", "Anglais" } });
            languages.mSource.mTerms.Add(new TermData { Term = "fr", Languages = new[] { "French", "Français" } });
            LocalizationManager.CurrentLanguage = "English";

            var root = Ui.Object("LanguageList", null, typeof(Playful.Unity.Events.LocalEvents), typeof(UILanguageList));
            var labels = ScrollList<TextMeshProUGUI>(root, out GameObject picker, typeof(UISwapLanguageOnClick));
            var list = root.GetComponent<UILanguageList>();
            list.ListObjects = new List<GameObject> { picker };
            Ui.Set(list, "_visibleLabels", labels);
            Ui.Set(list, "_upArrow", root.transform.Find("Up").gameObject);
            Ui.Set(list, "_downArrow", root.transform.Find("Down").gameObject);
            Ui.Set(list, "_activePickerButton", picker.GetComponent<UISwapLanguageOnClick>());
            // The rumble toggle has no parent; rumble is set on before activation so the click
            // below starts from a known value.
            var rumble = Toggle<UIToggleButtonRumble>("Rumble", null);
            PersistentSettings.Instance.RumbleEnabled = true;
            root.SetActive(true);
            rumble.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            Assert.Equal("English", labels[2].text);

            // Down arrow selects French; Return then switches the localization manager to the fr
            // code.
            Ui.Press(Key.DownArrow);
            Assert.Equal("Français", labels[2].text);
            Assert.Equal("English", labels[3].text);
            Ui.Press(Key.Return);
            Assert.Equal("fr", LocalizationManager.CurrentLanguageCode);
            rumble.OnClicked(Vector3.zero);
            Assert.False(PersistentSettings.Instance.RumbleEnabled);

            // Save, reset the instance with Initialize, then load again: language and rumble must
            // come back from the file. ApplySettings must then push the saved language over the
            // English chosen by hand.
            PersistentSettings.Instance.SaveToFile();
            PersistentSettings.Instance.Initialize();
            PersistentSettings.Instance.LoadFromFile();
            Assert.Equal("fr", PersistentSettings.Instance.LanguageCodeSetting);
            Assert.False(PersistentSettings.Instance.RumbleEnabled);
            LocalizationManager.CurrentLanguage = "English";
            PersistentSettings.Instance.ApplySettings();
            Assert.Equal("fr", LocalizationManager.CurrentLanguageCode);

            // The shared game keeps its own language and settings.
            PersistentSettings.Instance.LanguageCodeSetting = languageSetting;
            PersistentSettings.Instance.RumbleEnabled = true;
            PersistentSettings.Instance.SaveToFile();
            // Localization goes back to en and the test's language source is destroyed at once
            // rather than at the end of the frame, so later tests do not see its terms.
            LocalizationManager.CurrentLanguageCode = "en";
            Object.DestroyImmediate(languages.gameObject);
            Object.Destroy(root);
            Object.Destroy(rumble.gameObject);
        }

        [Fact]
        public void KeyBindingListRebindsTheSelectedActionRefusesAltAndResetRestoresTheDefaults()
        {
            // A language source holding only the two terms this test reads: the listening prompt
            // and the tail swipe action's name.
            var languages = new GameObject("Languages").AddComponent<LanguageSource>();
            languages.mSource.mLanguages.Add(new LanguageData { Name = "English", Code = "en" });
            languages.mSource.mTerms.Add(new TermData { Term = "keybind_press_new_key", Languages = new[] { "Press a key:" } });
            languages.mSource.mTerms.Add(new TermData { Term = "Controller_Help_Scene_TailSwipe", Languages = new[] { "Tail swipe" } });
            var root = Ui.Object("KeyBindings", null, typeof(Playful.Unity.Events.LocalEvents), typeof(UIKeyBindingList));
            var labels = ScrollList<TextMeshPro>(root, out GameObject pickerObject, typeof(UIBindKeyEntryOnClick));
            var picker = pickerObject.GetComponent<UIBindKeyEntryOnClick>();
            var list = root.GetComponent<UIKeyBindingList>();
            // The picker needs the list, and the list needs the picker as its only entry and its
            // active button, so both references are set before activation.
            picker.BindingList = list;
            list.ListObjects = new List<GameObject> { pickerObject };
            Ui.Set(list, "_visibleLabels", labels.ConvertAll(l => (TMP_Text)l));
            Ui.Set(list, "_upArrow", root.transform.Find("Up").gameObject);
            Ui.Set(list, "_downArrow", root.transform.Find("Down").gameObject);
            Ui.Set(list, "_activePickerButton", picker);
            var reset = Ui.Object("Reset", null, typeof(Playful.Unity.Events.LocalEvents), typeof(UiResetKeyBindingOnClick));
            root.SetActive(true);
            reset.SetActive(true);
            EngineLoop.RunFrames(2);
            // One step down selects the tail swipe action, shown as its localized name, a colon
            // and its current key; Left Shift is the default that the reset must restore.
            Ui.Press(Key.DownArrow);
            Assert.Equal("Tail swipe : Left Shift", labels[2].text);

            // Return starts listening: the label changes to the prompt term followed by the action
            // name, and list navigation is locked until a key is taken.
            Ui.Press(Key.Return);
            Assert.True(picker.IsListening);
            Assert.Equal("Press a key: Tail swipe", labels[2].text);
            Ui.Press(Key.LeftAlt);
            Assert.True(picker.IsListening, "Alt is refused and the picker keeps listening");
            // K is accepted: listening ends, the navigation lock is released and K replaces Left
            // Shift in the action's bindings.
            Ui.Press(Key.K);
            Assert.False(picker.IsListening);
            Assert.False(list.ListNavigationLock.IsLocked);
            Assert.Equal("Tail swipe : K", labels[2].text);
            // The action is looked up again on each call, so each check reads the bindings as they
            // are at that moment.
            System.Func<PlayerAction> swipe = () => System.Linq.Enumerable.First(PlayerInputManager.PlayerActions.Actions, a => a.LocTerm == "Controller_Help_Scene_TailSwipe");
            Assert.Contains(swipe().Bindings, b => b.Name == "K");
            Assert.DoesNotContain(swipe().Bindings, b => b.Name == "Left Shift");

            // Reset asks first; yes puts every default binding back (and leaves the shared game as it was).
            reset.GetComponent<UiResetKeyBindingOnClick>().OnClicked(Vector3.zero);
            Assert.True(UiDialogueBox.IsDialogueActive());
            // Return confirms the dialogue box, after which the tail swipe binding is Left Shift
            // again and K is gone.
            Ui.Press(Key.Return);
            Assert.Contains(swipe().Bindings, b => b.Name == "Left Shift");
            Assert.DoesNotContain(swipe().Bindings, b => b.Name == "K");
            Object.DestroyImmediate(languages.gameObject);
            Object.Destroy(root);
            Object.Destroy(reset);
        }
    }
}
