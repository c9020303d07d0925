using System.Collections.Generic;
using Playful.SuperLucky.Audio;
using Playful.SuperLucky.Config;
using Playful.Unity.Audio;
using Playful.Unity.Audio.Wwise;
using Playful.Unity.Events;
using UnityEngine;
using Xunit;

namespace Tests.CameraAudioFx
{
    public class AudioJobTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this reset runs before each one and every
        /// test starts from a reset engine loop.
        /// </summary>
        public AudioJobTests()
        {
            EngineLoop.Reset();
        }

        // The boot scene's audio objects: the sound engine and the game's audio engine, with the banks it loads itself.
        static PlayfulAudioEngineWwise BootAudio(params string[] managedBanks)
        {
            // The engine's fields are filled before SetActive(true), so it starts with the
            // initialization event and the bank list already in place; the two frames after
            // activation let that startup run before the engine is returned.
            Scene.SoundEngine();
            var go = Scene.Object("PlayfulAudioEngine");
            var engine = go.AddComponent<PlayfulAudioEngineWwise>();
            Scene.Set(engine, "_initializationEvent", "Init_Game");
            var banks = new List<AK.Wwise.Bank>();
            foreach (var b in managedBanks) banks.Add(new AK.Wwise.Bank { name = b });
            Scene.Set(engine, "_managedAsyncBanks", banks);
            go.SetActive(true);
            EngineLoop.RunFrames(2);
            return engine;
        }

        /// <summary>
        /// Two-call count pattern: the first call, with a null array, only writes the number of
        /// playing IDs into n, and the second fills an array of that size; when nothing plays on
        /// the object the result is an empty array.
        /// </summary>
        internal static uint[] Playing(GameObject go)
        {
            uint n = 0;
            AkSoundEngine.GetPlayingIDsFromGameObject(go, ref n, null);
            var ids = new uint[n];
            AkSoundEngine.GetPlayingIDsFromGameObject(go, ref n, ids);
            return ids;
        }

        [Fact]
        public void AnObjectPlaysAtMostThreeCopiesOfOneEventAtOnce()
        {
            BootAudio();
            var bird = new GameObject("Bird");
            for (int i = 0; i < 3; i++) Assert.NotEqual(0u, PlayfulAudio.PostEventAttached("Bird_Chirp", bird.transform));
            // With three Bird_Chirp copies playing on the bird, a fourth gets 0 instead of a
            // playing ID.
            Assert.Equal(0u, PlayfulAudio.PostEventAttached("Bird_Chirp", bird.transform));
            // The cap counts copies of one event on one object, so a different event on the same
            // bird still plays.
            Assert.NotEqual(0u, PlayfulAudio.PostEventAttached("Bird_Flap", bird.transform));
            // One frame lets the sound engine render, which ends the playing chirps and frees room
            // for another.
            EngineLoop.RunFrames(1);
            Assert.NotEqual(0u, PlayfulAudio.PostEventAttached("Bird_Chirp", bird.transform));
        }

        [Fact]
        public void RtpcsStatesAndManagedBanksReachTheSoundEngine()
        {
            var engine = BootAudio("Dialog", "Music");
            var cart = new GameObject("Cart");
            // RTPC_DayCycle is set without an object, so it is global, and reading it through the
            // cart below still gives 0.25.
            PlayfulAudio.SetRTPC("RTPC_DayCycle", 0.25f);
            PlayfulAudio.SetRTPC("Cart_Speed", 7f, cart);
            engine.SetState("Music_State", "Boss");
            int type = 0;
            Assert.Equal(AKRESULT.AK_Success, AkSoundEngine.GetRTPCValue("Cart_Speed", cart, 0, out float speed, ref type));
            Assert.Equal(7f, speed);
            AkSoundEngine.GetRTPCValue("RTPC_DayCycle", cart, 0, out float day, ref type);
            Assert.Equal(0.25f, day);
            // The sound engine reports a state as the ID of its name, so the expected value is
            // GetIDFromString("Boss"), not the string.
            AkSoundEngine.GetState("Music_State", out uint state);
            Assert.Equal(AkSoundEngine.GetIDFromString("Boss"), state);

            // The load starts at once but completes only on the next frame: right after the call a
            // load has begun yet the banks are not all loaded, and one frame later Dialog is
            // loaded.
            engine.LoadAllManagedAsyncBanksFireAndForget();
            Assert.True(engine.HasStartedAsyncBankLoad());
            Assert.False(engine.AllManagedAsyncBanksAreLoaded);
            EngineLoop.RunFrames(1);
            Assert.True(engine.AllManagedAsyncBanksAreLoaded);
            Assert.True(AkBankManager.IsBankLoaded("Dialog"));
        }

        [Fact]
        public void MusicAsksForMusicCallbacksAndASuspendedEngineHoldsEveryEvent()
        {
            var engine = BootAudio();
            uint music = engine.PlayMusicEvent("Music_Level_01", 1.5f);
            Assert.Equal(AkSoundEngine.GetIDFromString("Music_Level_01"), AkSoundEngine.GetEventIDFromPlayingID(music));
            // The result doubles when the argument halves: 60 gives 1 and 30 gives 2.
            Assert.Equal(1f, PlayfulAudio.GetNormalizedMusicPlaybackTempo(60f));
            Assert.Equal(2f, PlayfulAudio.GetNormalizedMusicPlaybackTempo(30f));

            engine.SuspendEngine(false);
            Assert.True(engine.IsSuspended);
            // A chime posted while the engine is suspended is held, so two frames later its
            // playing ID still maps to an event; after ResumeEngine a single frame ends it and the
            // lookup gives 0.
            uint chime = PlayfulAudio.PostEventAt("Chime", Vector3.zero);
            EngineLoop.RunFrames(2);
            Assert.NotEqual(0u, AkSoundEngine.GetEventIDFromPlayingID(chime));
            engine.ResumeEngine();
            Assert.False(engine.IsSuspended);
            EngineLoop.RunFrames(1);
            Assert.Equal(0u, AkSoundEngine.GetEventIDFromPlayingID(chime));
        }

        [Fact]
        public void MusicBeatTriggersWaitTheirBeatsThenRetrigger()
        {
            BootAudio();
            // Scene.Set fills private serialized fields before the drummer is activated; the two
            // frames after activation let the component start listening before any beat is sent.
            var drummer = Scene.Object("Drummer");
            var beat = drummer.AddComponent<SendTriggerOnMusicBeat>();
            Scene.Set(beat, "_beatTriggerName", "Drum_Hit");
            // A two-beat wait both to start and to retrigger turns the six beats sent below into
            // three Drum_Hit triggers.
            Scene.Set(beat, "_beatsToWaitToStart", 2);
            Scene.Set(beat, "_beatsToWaitToRetrigger", 2);
            int hits = 0;
            var listener = new GameObject("Listener").AddComponent<LocalEvents>();
            SharedTrigger.Listen(listener, () => hits++, "Drum_Hit");
            drummer.SetActive(true);
            EngineLoop.RunFrames(2);
            // The sound engine's music callbacks reach the game as these global events.
            for (int i = 0; i < 6; i++) GlobalEvents.Node.SendStringEvent("ON_MUSIC_BEAT");
            Assert.Equal(3, hits);

            // A one-shot that starts at once (no wait, no retrigger) sends once and stops listening.
            var cymbal = Scene.Object("Cymbal");
            var crash = cymbal.AddComponent<SendTriggerOnMusicBeat>();
            Scene.Set(crash, "_beatTriggerName", "Cymbal_Crash");
            // _beatsToWaitToRetrigger is left unset here, unlike on the drummer, so the three
            // beats sent below give a single crash.
            Scene.Set(crash, "_beatsToWaitToStart", 0);
            int crashes = 0;
            SharedTrigger.Listen(listener, () => crashes++, "Cymbal_Crash");
            cymbal.SetActive(true);
            EngineLoop.RunFrames(2);
            for (int i = 0; i < 3; i++) GlobalEvents.Node.SendStringEvent("ON_MUSIC_BEAT");
            Assert.Equal(1, crashes);
        }
    }

    // The audio engine the game's setup prefab made at the start.
    [Collection("Game CameraAudioFx")]
    public class AudioGameTests
    {
        public AudioGameTests()
        {
            // Runs before every test, so the audio engine made by the game's setup exists when
            // each test starts.
            GameBoot.Ensure();
        }

        [Fact]
        public void EventsPostedAtPointsAndOnObjectsPlayOnPooledObjectsThatReturnWhenTheEventEnds()
        {
            // The instance the game made is the Wwise implementation, and PlayfulAudio reports it
            // ready before anything is posted.
            var engine = PlayfulAudioEngine.Instance;
            Assert.IsType<PlayfulAudioEngineWwise>(engine);
            Assert.True(PlayfulAudio.IsReady());

            int finished = 0;
            // PostEventAt hands back the pooled object it used and takes a callback that runs when
            // the event ends; that object sits at the given point and carries exactly one playing
            // ID, whose event is Explosion.
            uint id = PlayfulAudio.PostEventAt("Explosion", new Vector3(1f, 2f, 3f), out PlayfulAudioObject atPoint, () => finished++);
            Assert.NotEqual(0u, id);
            Assert.Equal(new Vector3(1f, 2f, 3f), atPoint.transform.position);
            Assert.Equal(AkSoundEngine.GetIDFromString("Explosion"), AkSoundEngine.GetEventIDFromPlayingID(Assert.Single(AudioJobTests.Playing(atPoint.gameObject))));

            var crate = new GameObject("Crate");
            crate.transform.position = new Vector3(5f, 0f, 0f);
            // An event attached to the crate plays on a pooled object parented to the crate at its
            // position, and the crate gains a PlayfulAudioObjectMonitor.
            PlayfulAudio.PostEventAttached("Crate_Hit", crate.transform, out PlayfulAudioObject attached);
            Assert.Same(crate.transform, attached.transform.parent);
            Assert.Equal(crate.transform.position, attached.transform.position);
            Assert.NotNull(crate.GetComponent<PlayfulAudioObjectMonitor>());

            // The sound engine renders the frame: the events end and their objects go back to the engine's pools.
            EngineLoop.RunFrames(1);
            Assert.Equal(1, finished);
            Assert.False(atPoint.IsActive());
            Assert.False(atPoint.gameObject.activeSelf);
            // Going back to the pool moves the attached object off the crate and under the
            // engine's transform, so destroying the crate next does not take the pooled object
            // with it.
            Assert.Same(engine.transform, attached.transform.parent);
            Object.Destroy(crate);

            // With a bank holding its underwater variant, a sound plays that variant in a level whose settings say
            // underwater, and plays itself in another level.
            string bank = Scene.Bank("Splash", "Splash_underwater");
            // This LoadLevel callback gives the level a LevelSettings of type Underwater; the next
            // LoadLevel adds none, so Splash plays its own event there.
            Scene.LoadLevel("SC_GatheringGolems_01", () =>
            {
                var settings = Scene.Object("LevelSettings").AddComponent<LevelSettings>();
                Scene.Set(settings, "_levelType", LevelSettings.LevelType.Underwater);
                settings.gameObject.SetActive(true);
            });
            Assert.Equal(AkSoundEngine.GetIDFromString("Splash_underwater"), AkSoundEngine.GetEventIDFromPlayingID(PlayfulAudio.PostEventAt("Splash", Vector3.zero)));
            Scene.LoadLevel("HubLuckysHouse");
            Assert.Equal(AkSoundEngine.GetIDFromString("Splash"), AkSoundEngine.GetEventIDFromPlayingID(PlayfulAudio.PostEventAt("Splash", Vector3.zero)));
            // Unloading the bank made by Scene.Bank keeps the Splash_underwater variant from
            // staying loaded after this test.
            AkBankManager.UnloadBank(bank);
        }
    }
}
