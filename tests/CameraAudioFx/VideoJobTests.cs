/*
 * Drives three video components through the engine loop and checks their timing against the
 * movies' frame counts: an intro cinematic with subtitles, a cinematic that holds the player, and
 * a triggerable screen that switches between a main video and interruptions. Movie writes
 * header-only temp files, so each clip's length comes only from its frame count and frame rate.
 * RunFrames counts are worked out at 50 engine frames a second. Each test fills the components'
 * private fields before it activates their objects. The last two tests destroy their objects in
 * finally.
 */
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Bink;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Tests.CameraAudioFx
{
    /// <summary>
    /// Tests that share this collection name run one at a time, which these tests need because they
    /// all use the one booted game and its record manager.
    /// </summary>
    [Collection("Game CameraAudioFx")]
    public class VideoJobTests
    {
        public VideoJobTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test in the
            // class.
            GameBoot.Ensure();
        }

        // A blank Bink 2 movie: only the header (frames, size, frame rate); there is no art in this tree.
        static string Movie(uint frames, uint fps)
        {
            // Frames and fps are part of the name, so each pair has one path in the temp folder
            // and a repeat call rewrites the same file; Movie(15, 30) writes a name ending in
            // 15-30.bk2, the same text the interrupt test later passes to PlayInterruptVideo.
            string path = Path.Combine(Path.GetTempPath(), "standin-movie-" + frames + "-" + fps + ".bk2");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(new[] { (byte)'K', (byte)'B', (byte)'2', (byte)'j' });
                // Eight 32-bit values follow the four marker bytes: frames is the second, 1920 and
                // 1080 the fifth and sixth, and fps the seventh; a 60-frame movie at 30 fps
                // therefore lasts two seconds.
                foreach (uint v in new uint[] { 36, frames, 0, 0, 1920, 1080, fps, 1 }) w.Write(v);
            }
            return path;
        }

        [Fact]
        public void TheIntroCinematicPlaysItsClipsShowsEachSubtitleOnItsClipsFramesAndRecordsTheEnd()
        {
            var records = SuperLuckyRecordManager.Instance;
            var screen = Scene.Object("CinematicScreen");
            var canvas = screen.AddComponent<Canvas>();
            var subtitle = Scene.Object("Subtitle", screen.transform);
            var text = subtitle.AddComponent<TextMeshPro>();
            var term = subtitle.AddComponent<Localize>();
            var player = Scene.Object("IntroCinematic");
            var cinematic = player.AddComponent<BinkUnityCinematic>();
            Scene.Set(cinematic, "_videoType", CinematicVideoType.Intro);
            Scene.Set(cinematic, "_subtitleScreenCanvas", canvas);
            Scene.Set(cinematic, "_subtitleText", text);
            Scene.Set(cinematic, "_subtitleTextLoc", term);
            Scene.Set(cinematic, "_loadNextLevelAfterSequence", true);
            Scene.Set(cinematic, "_nextLevelToLoad", "HubLuckysHouse");
            var clip = new BinkUnityCinematic.VideoClipDefinition
            {
                VideoToShow1080p = Movie(60, 30),
                Subtitles = new List<BinkUnityCinematic.SubtitleEntry> { new BinkUnityCinematic.SubtitleEntry { StringToDisplay = "INTRO_LINE_1", StartFrame = 10, EndFrame = 30 } },
            };
            var second = new BinkUnityCinematic.VideoClipDefinition
            {
                VideoToShow1080p = Movie(30, 30),
                Subtitles = new List<BinkUnityCinematic.SubtitleEntry> { new BinkUnityCinematic.SubtitleEntry { StringToDisplay = "INTRO_LINE_2", StartFrame = 5, EndFrame = 20 } },
            };
            // A clip whose movie does not open is passed over.
            var missing = new BinkUnityCinematic.VideoClipDefinition { VideoToShow1080p = Path.Combine(Path.GetTempPath(), "standin-movie-missing.bk2") };
            // The order is clip, missing, second, so the second clip's one second follows straight
            // after the first clip's two seconds and the missing clip adds no time.
            Scene.Set(cinematic, "_videosToShowWithSubtitles", new List<BinkUnityCinematic.VideoClipDefinition> { clip, missing, second });
            screen.SetActive(true);
            player.SetActive(true);
            // The newly active objects get one frame before Play is called.
            EngineLoop.RunFrames(1);

            BinkUnityCinematic.Play(CinematicVideoType.Intro);
            // 30 movie frames a second against 50 engine frames: frame 10 comes after 0.3 s.
            EngineLoop.RunFrames(20);
            // The first clip runs 60 frames at 30 fps, which is 2 s or 100 engine frames, and its
            // subtitle covers movie frames 10 to 30, about engine frames 17 to 50; 20 engine
            // frames is 0.4 s, movie frame 12, so the first line shows.
            Assert.Equal("INTRO_LINE_1", text.text);
            EngineLoop.RunFrames(40);
            // 20 + 40 = 60 engine frames is 1.2 s, movie frame 36: past EndFrame 30 but still
            // inside the first clip, so the text is cleared without a clip change.
            Assert.Equal(string.Empty, text.text);
            // The second clip shows its own subtitle on its own frames.
            EngineLoop.RunFrames(50);
            // At 110 engine frames, 2.2 s, the first clip ended at 2.0 s and the missing clip was
            // skipped, so the second clip is 0.2 s in, movie frame 6, inside its range of 5 to 20.
            Assert.Equal("INTRO_LINE_2", text.text);
            // The finished flag waits for the last clip, not just the end of any one clip.
            Assert.False(records.GlobalBlackboard.IsBoolTrue("Intro_Finished"));
            EngineLoop.RunFrames(30);
            // 140 engine frames puts the second clip at 0.8 s, movie frame 24, past its EndFrame
            // 20.
            Assert.Equal(string.Empty, text.text);
            EngineLoop.RunFrames(15);
            // 155 engine frames is past 150, the point where 2 s of the first clip plus 1 s of the
            // second end, so the sequence end has been written to the global blackboard.
            Assert.True(records.GlobalBlackboard.IsBoolTrue("Intro_Finished"));
            // The first intro seen leads on to the level that follows it.
            bool loaded = false;
            // Using |= keeps loaded true once the hub scene has been seen, even if other scenes
            // load later while RunUntil keeps polling.
            System.Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> onLoad = (loadedScene, mode) => loaded |= loadedScene.name == "HubLuckysHouse";
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += onLoad;
            try
            {
                // The wait also needs the load, reload and fade flags to clear, so the game has
                // settled in the new level and is not merely in the middle of loading it.
                GameBoot.RunUntil(() => loaded && !GameHook.ReloadingLevel && !Game.IsLoadingLevel && GameConfiguration.Instance.IsSceneActiveAndReady
                    && !GlobalFadeController.IsPartiallyFadedOut, 2000);
            }
            finally
            {
                // sceneLoaded is a static event, so the handler is removed even when RunUntil
                // throws, which keeps it from firing during later tests.
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= onLoad;
            }
        }

        /// <summary>
        /// Reads one of the player's lock-manager fields by name; both fields hold an ExistenceLock
        /// that is asked about an owner through HasLock.
        /// </summary>
        static ExistenceLock Lock(PlayerController player, string field) { return (ExistenceLock)Scene.Get(player, field); }

        [Fact]
        public void AVideoCinematicHoldsThePlayerWhileItPlaysAndFreesItAtItsEnd()
        {
            var player = LevelPlayer.Build(Scene.Object("Player"));
            var go = Scene.Object("OutroCinematic");
            go.AddComponent<VideoPlayer>();
            var cinematic = go.AddComponent<CinematicVideo>();
            Scene.Set(cinematic, "_disablePlayer", true);
            // The clip carries only a length: 0.5 s is 25 engine frames.
            Scene.Set(cinematic, "_videosToShowWithSubtitles", new List<CinematicVideo.VideoClipDefinition> { new CinematicVideo.VideoClipDefinition { VideoToShow = new VideoClip { length = 0.5 } } });
            player.gameObject.SetActive(true);
            go.SetActive(true);
            try
            {
                EngineLoop.RunFrames(2);
                cinematic.Play();
                EngineLoop.RunFrames(2);
                // Two frames after Play, both of the player's lock managers list the cinematic as
                // a holder, because _disablePlayer was set.
                Assert.True(Lock(player, "_inputLockManager").HasLock(cinematic));
                Assert.True(Lock(player, "_positionLockManager").HasLock(cinematic));
                // Half a second of video at 50 engine frames a second; no level follows it.
                EngineLoop.RunFrames(40);
                // 2 + 40 engine frames is 0.84 s, well past the 0.5 s clip, so playback has
                // stopped and both locks have been given back.
                Assert.False(cinematic.IsPlaying);
                Assert.False(Lock(player, "_inputLockManager").HasLock(cinematic));
                Assert.False(Lock(player, "_positionLockManager").HasLock(cinematic));
            }
            finally
            {
                // Destroy takes effect at the end of a frame, so the extra frame removes both
                // objects before the next test.
                Object.Destroy(go);
                Object.Destroy(player.gameObject);
                EngineLoop.RunFrames(1);
            }
        }

        [Fact]
        public void AScreenPlaysAnInterruptionOnceThenGoesBackToItsMainVideoAndTakesTheNextInterruption()
        {
            var go = Scene.Object("TvScreen");
            var screen = go.AddComponent<BinkTriggerable>();
            var main = new BinkTriggerable.VideoClipDefinition { VideoToShow = Movie(60, 30) };
            Scene.Set(screen, "_screenMaterial", new Material(Shader.Find("Standard")));
            Scene.Set(screen, "_mainVideo", main);
            Scene.Set(screen, "_videos", new List<BinkTriggerable.VideoClipDefinition> { new BinkTriggerable.VideoClipDefinition { VideoToShow = Movie(15, 30) } });
            go.SetActive(true);
            try
            {
                EngineLoop.RunFrames(2);
                Assert.False(main.IsPaused);

                // The 15-frame clip plays once (half a second) and hands the screen back to the main video.
                screen.PlayInterruptVideo("15-30");
                EngineLoop.RunFrames(2);
                Assert.True(main.IsPaused);
                EngineLoop.RunFrames(40);
                // The 15 frames at 30 fps take 25 engine frames, so 42 frames after the request
                // the interruption has ended and the main video is running again.
                Assert.False(main.IsPaused);

                // The next interruption is taken.
                screen.PlayInterruptVideo("15-30");
                EngineLoop.RunFrames(2);
                // Because the first interruption finished, the same name is accepted again and
                // pauses the main video once more.
                Assert.True(main.IsPaused);
            }
            finally
            {
                Object.Destroy(go);
                EngineLoop.RunFrames(1);
            }
        }
    }
}
