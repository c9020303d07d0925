/*
 * Loads a diorama scene on Start if one is named, then throws NotSupportedException. After input
 * is accepted, LoadLevel fades the prompt, requests a global fade-out keyed on this object and
 * stops audio. It then detaches the camera, loads MainLevel asynchronously, clears and reloads
 * that level's checkpoint data, and releases the fade 0.1 s later.
 */
using System.Collections;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.Unity.Audio;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIDemoBootScene : MonoBehaviour {
    public GameObject PressToContinue;
    public string MainLevel;
    public string DioramaLevel;

    private string _rootLevel;
    private bool _loadingLevel;
    private float _spawnTime;

    /// <summary>
    /// The guard flag is set on entry and never cleared, so each instance starts at most one load.
    /// </summary>
    private IEnumerator LoadLevel() {
        if (_loadingLevel) { yield break; }
        _loadingLevel = true;

        EventLog.Info("Starting.");

        if (PressToContinue != null) {
            var flash = PressToContinue.GetComponentInChildren<FlashColorController>();
            if (flash != null) {
                flash.FadeAlpha(1f, 0f, 0.35f);
            }
        }


        EventLog.Info("Fading");
        yield return GlobalFadeController.RequestFadeOut(this);
        PlayfulAudio.StopAll(0.75f);

        EventLog.Info("Waiting for fade");

        yield return new WaitForSeconds(1f);

        EventLog.Info("De-parenting camera");

        CameraMotor.Instance.transform.parent = null;

        _loadingLevel = true;

        EventLog.Info("Starting level load");
        yield return Game.LoadLevelAsync(MainLevel);
        EventLog.Info("Clearing checkpoint");
        CheckpointManager.Clear(MainLevel);
        EventLog.Info("Loading save data");
        CheckpointManager.LoadSaveData(MainLevel);

        EventLog.Info("Starting routine for fade in begin.");
        // Releases the fade with the same key used in the request, after a 0.1 s delay.
        StaticCoroutine.Do(() => {
            EventLog.Info("Starting fade in");
            GlobalFadeController.ReleaseFadeOut(this);
        }, 0.1f);
        EventLog.Info("Done with load level routine.");
    }

    private void Reposition() {
        var bookPosition = GameObject.Find("BookPosition");

        if (bookPosition != null) {
            transform.position = bookPosition.transform.position;
        }
    }

    private void Start() {
        Effect.EnsureInstance();
        _rootLevel = GameScenesInterface.PersistentLevelName;

        if (!string.IsNullOrEmpty(DioramaLevel)) {
            Game.LoadLevel(DioramaLevel, LoadSceneMode.Single);
        }

        throw new System.NotSupportedException("UIDemoBootScene not supported");
    }

    private void Update() {
        // _spawnTime is never assigned here and stays 0, so input is accepted once Time.time
        // reaches 1 s.
        if (_loadingLevel || Time.time < _spawnTime + 1f) { return; }
        if (GlobalInputManager.Action1.IsPressed || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)) {
            StartCoroutine(LoadLevel());
        }
    }
}
