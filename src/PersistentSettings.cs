using System.IO;
using I2.Loc;
using Newtonsoft.Json;
using Playful.SuperLucky.Camera;
using Playful.Unity.Audio;
using UnityEngine;

/// <summary>
/// The player's settings that outlive a session: the chosen save profile, the language, subtitles,
/// camera inversion and speed, rumble and screen shake. Kept as JSON in a file under the persistent
/// data path; SetDirty marks a change and SaveToFile writes only a changed file.
/// </summary>
public class PersistentSettings
{
    private static PersistentSettings _instance;

    public static PersistentSettings Instance
    {
        get { return _instance ?? (_instance = new PersistentSettings()); }
    }

    public string CurrentSaveProfile = "Profile0";
    public string LanguageCodeSetting = string.Empty;
    public bool SubtitlesEnabled = true;
    public bool HorizontalCameraInputInverted;
    public bool VerticalCameraInputInverted;
    public float CameraGainProportion = 0.5f;
    public bool RumbleEnabled = true;
    public bool ScreenShakeEnabled = true;

    private bool _dirty;

    private static string SettingsPath
    {
        get { return Path.Combine(Application.persistentDataPath, "settings.json"); }
    }

    /// <summary>
    /// The file a save profile is stored in.
    /// </summary>
    public static string ConvertToSavePath(string profile)
    {
        return Path.Combine(Application.persistentDataPath, profile + ".sav");
    }

    /// <summary>
    /// Back to the defaults, before a load.
    /// </summary>
    public void Initialize()
    {
        JsonConvert.PopulateObject(JsonConvert.SerializeObject(new PersistentSettings()), this);
        _dirty = false;
    }

    public void SetDirty()
    {
        _dirty = true;
    }

    /// <summary>
    /// Reads the saved settings over the current ones; a missing or unreadable file keeps them.
    /// </summary>
    public void LoadFromFile()
    {
        try
        {
            if (File.Exists(SettingsPath))
                JsonConvert.PopulateObject(File.ReadAllText(SettingsPath), this);
            _dirty = false;
        }
        catch (JsonException e)
        {
            Debug.LogWarning("Settings could not be read: " + e.Message);
        }
    }

    public void SaveToFile()
    {
        if (!_dirty)
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
        File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        _dirty = false;
    }

    /// <summary>
    /// Switches to the chosen language when it is not the current one, passes the camera speed to
    /// the VR camera when there is one, and applies the audio settings.
    /// </summary>
    public void ApplySettings()
    {
        if (!string.IsNullOrEmpty(LanguageCodeSetting) && LanguageCodeSetting != LocalizationManager.CurrentLanguageCode)
            LocalizationManager.SetCurrentLanguageCodeAndForce(LanguageCodeSetting);
        CurveTrackingCamera vrCamera = CameraManager.Instance != null ? CameraManager.Instance.GetVrCamera() : null;
        if (vrCamera != null && vrCamera.VrCameraActiveSettings != null)
            vrCamera.VrCameraActiveSettings.GainCameraProportion = CameraGainProportion;
        ApplyAudioSettings();
    }

    /// <summary>
    /// Once the audio engine is ready, its dialogue follows the chosen language.
    /// </summary>
    public void ApplyAudioSettings()
    {
        if (PlayfulAudioEngine.Instance != null && PlayfulAudioEngine.Instance.IsReady())
            PlayfulAudioEngine.Instance.LocalizeAudio();
    }
}
