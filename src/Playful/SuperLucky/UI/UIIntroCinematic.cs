/*
 * Plays a list of video clips in order, each with its own separately posted audio event and
 * frame-timed subtitles, and can then unlock the prologue achievement, record that the intro
 * finished, and load a follow-up level. A coroutine drives the sequence: it prepares each clip,
 * waits on flags set by VideoPlayer callbacks (prepared, error, loop point reached), then stops
 * audio and video before moving on. Subtitles advance from OnFrameReady, which compares frame
 * indices against the current clip's subtitle list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Playful.SuperLucky.Achievements;
using Playful.SuperLucky.Debug;
using Playful.SuperLucky.Records;
using Playful.Unity.Audio;
using Playful.Unity.Config;
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

namespace Playful.SuperLucky.Ui
{
  public class UIIntroCinematic : MonoBehaviour
  {
    /// <summary>
    /// One clip, the name of the audio event posted alongside it, and its subtitles.
    /// </summary>
    [System.Serializable]
    public class VideoClipDefinition
    {
      public VideoClip VideoToShow;
      public string AudioFileToPlay;
      public List<SubtitleEntry> Subtitles;
    }

    public static UIIntroCinematic Instance { get; private set; }

    /// <summary>
    /// Frames are video frame indices: the text appears at StartFrame and is cleared at EndFrame.
    /// </summary>
    [System.Serializable]
    public class SubtitleEntry
    {
      public int StartFrame;
      public int EndFrame;
      public string StringToDisplay;
    }

    private VideoPlayer _videoPlayer;
    private VideoSource _videoSource;

    [SerializeField] private List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();
    [SerializeField] private TextMeshPro _subtitleText;
    [SerializeField] private I2.Loc.Localize _subtitleLocalizeComponent;
    [SerializeField] private bool _doSequenceOnStart;
    [SerializeField] private bool _loadNextLevelAfterSequence;
    [SerializeField] private bool _loop;
    [SerializeField] private string _nextLevelToLoad;

    private Coroutine _sequenceRoutine;

    private bool _videoPrepared;
    private bool _videoError;
    private bool _videoDone;
    private int _currentVideoIndex;
    private int _currentSubtitleIndex;
    private bool _subtitleOn;

    private uint _audioHandle;

    // Temp skip flag
    private bool _cancelVideo;

    /// <summary>
    /// Returns null once the index runs past the list, which ends the sequence.
    /// </summary>
    private VideoClipDefinition GetCurrentVideo()
    {
      if (_currentVideoIndex >= _videosToShowWithSubtitles.Count)
        return null;

      return _videosToShowWithSubtitles[_currentVideoIndex];
    }

    /// <summary>
    /// Null when there is no clip or all of its subtitles have been shown.
    /// </summary>
    private SubtitleEntry GetCurrentSubtitle()
    {
      VideoClipDefinition clipdef = GetCurrentVideo();
      if (clipdef == null)
        return null;

      if (_currentSubtitleIndex >= clipdef.Subtitles.Count)
        return null;

      return clipdef.Subtitles[_currentSubtitleIndex];
    }

    private IEnumerator DoVideoSequence()
    {
      _videoPlayer = GetComponent<VideoPlayer>();
      _videoPlayer.playOnAwake = true;
      _videoPlayer.errorReceived += OnVideoError;
      _videoPlayer.prepareCompleted += OnVideoPrepared;
      _videoPlayer.frameReady += OnFrameReady;
      _videoPlayer.loopPointReached += OnLoopPointReached;

      _currentVideoIndex = 0;
      _currentSubtitleIndex = 0;
      ClearSubtitle();

      if (_videoPlayer != null)
      {
        while (_currentVideoIndex < _videosToShowWithSubtitles.Count)
        {
          _videoPlayer.sendFrameReadyEvents = false;

          VideoClipDefinition clipdef = GetCurrentVideo();
          // Frame events are only requested for clips with subtitles.
          if (clipdef.Subtitles.Count > 0)
            _videoPlayer.sendFrameReadyEvents = true;

          _videoPlayer.source = VideoSource.VideoClip;
          _videoPlayer.clip = clipdef.VideoToShow;
          _videoPrepared = false;
          _videoError = false;
          _videoDone = false;
          _audioHandle = 0;

          _videoPlayer.Prepare();

          // Waits on the callback flags; an error leaves the player unprepared, so the clip is
          // skipped.
          while (!_videoPrepared && !_videoError) // wait for it to prepare
            yield return null;

          // if it prepared
          if (_videoPlayer.isPrepared)
          {
            // Start the video
            _videoPlayer.Play();

            // Start audio separately, since it doesn't come with the video now
            if (!string.IsNullOrEmpty(clipdef.AudioFileToPlay))
              _audioHandle = PlayfulAudio.PostEvent(clipdef.AudioFileToPlay);

            // OnLoopPointReached sets _videoDone when the clip reaches its end.
            while (!_cancelVideo && !_videoError && !_videoDone)
              yield return null; // wait until the video ends
          }

          // Runs whether or not the clip played; the handle is 0 when no audio was posted.
          PlayfulAudio.Stop(_audioHandle);

          _videoPlayer.Stop();
          _currentVideoIndex++;
          _currentSubtitleIndex = 0;
          ClearSubtitle();

          if (_cancelVideo)
            break;
        }

        if (_loadNextLevelAfterSequence)
        {

          // The achievement and the Intro_Finished flag need the record manager and its
          // blackboard; the level load below does not.
          if (SuperLuckyRecordManager.Instance != null && SuperLuckyRecordManager.Instance.GlobalBlackboard != null)
          {
            IAchievementHandler ah = TypeRegistry.Resolve<IAchievementHandler>();
            if (ah != null)
            {
              ah.UnlockAchievement(AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_PROLOGUE));
            }

            // Save flag to records that intro opening cine has finished once
            SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool("Intro_Finished", true, this);
          }

          // Load the next level
          if (!string.IsNullOrEmpty(_nextLevelToLoad) && GameHook.Instance != null)
            GameHook.Instance.LoadScene(_nextLevelToLoad, GameHook.LoadType.Start);
        }
      }
    }

    private void ClearSubtitle()
    {
      if (_subtitleText != null)
        _subtitleText.SetText(string.Empty);
      _subtitleOn = false;
    }

    /// <summary>
    /// The string is used as a localization term, not shown directly.
    /// </summary>
    private void SetSubtitle(string subtitle)
    {
      _subtitleLocalizeComponent.SetTerm(subtitle);
      _subtitleOn = true;
    }

    /// <summary>
    /// Subtitles must be ordered by frame and handled one transition per frame. Example with
    /// entries 10–40 and 50–80: frame 10 shows the first, frame 40 clears it and moves to the
    /// second, frame 50 shows the second.
    /// </summary>
    public void OnFrameReady(VideoPlayer source, long frameIdx)
    {
      // Still no subtitle?
      SubtitleEntry subtitle = GetCurrentSubtitle();
      if (subtitle == null)
        return;

      // Look for the current subtitle
      if (_subtitleOn == false)
      {
        if (frameIdx >= subtitle.StartFrame)
          SetSubtitle(subtitle.StringToDisplay);
      }
      else
      {
        if (frameIdx >= subtitle.EndFrame)
        {
          ClearSubtitle();
          _currentSubtitleIndex++;
        }
      }
    }

    private void OnLoopPointReached(VideoPlayer source)
    {
      _videoDone = true;
    }

    private void OnVideoPrepared(VideoPlayer source)
    {
      _videoPrepared = true;
    }

    private void OnVideoError(VideoPlayer source, string message)
    {
      DebugPlayful.LogError("Failed to prepare video with error: " + message);
      _videoError = true;
    }

    // Use this for initialization
    void Start()
    {
      // Nothing plays unless auto-start is set and at least one clip is listed.
      if (_doSequenceOnStart && _videosToShowWithSubtitles.Count > 0)
        _sequenceRoutine = StartCoroutine(DoVideoSequence());

      Game.EnsureSetup();
    }

    // Update is called once per frame
    void Update()
    {
    }
  }
}
