/*
 * Checks that Wwise trigger volumes post their AkEvent only for an object carrying the tag they
 * watch: an enter volume posts when that object comes in, and an exit volume posts when it leaves.
 * Each test resets the engine loop and creates the sound engine first, and xUnit builds a new
 * instance for each test.
 */
using UnityEngine;
using Xunit;

namespace Tests.CameraAudioFx
{
    public class AudioTests
    {
        public AudioTests()
        {
            EngineLoop.Reset();
            Scene.SoundEngine();
        }

        [Fact]
        public void TaggedTriggerVolumesPostTheirEventWhenTheTaggedObjectEntersOrLeaves()
        {
            // Both volumes stay at the origin as 4-unit boxes, so they overlap and any mover
            // crosses both together.
            var volume = Scene.Object("Waterfall");
            volume.AddComponent<BoxCollider>().isTrigger = true;
            volume.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
            volume.AddComponent<AkTriggerEnterForTag>();
            volume.AddComponent<AkEvent>().data.Name = "Amb_Waterfall_Enter";
            var exitVolume = Scene.Object("WaterfallExit");
            exitVolume.AddComponent<BoxCollider>().isTrigger = true;
            exitVolume.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
            exitVolume.AddComponent<AkTriggerExitForTag>();
            exitVolume.AddComponent<AkEvent>().data.Name = "Amb_Waterfall_Exit";
            volume.SetActive(true);
            exitVolume.SetActive(true);

            var stranger = new GameObject("Crate").AddComponent<CharacterController>();
            stranger.transform.position = new Vector3(0f, 0f, -10f);
            stranger.Move(new Vector3(0f, 0f, 10f));
            Assert.Empty(AudioJobTests.Playing(volume));
            stranger.Move(new Vector3(10f, 0f, 0f)); // and goes off aside

            var player = new GameObject("PlayerTrigger") { tag = "PlayerTrigger" }.AddComponent<CharacterController>();
            player.transform.position = new Vector3(0f, 0f, -10f);
            player.Move(new Vector3(0f, 0f, 10f));
            var playing = AudioJobTests.Playing(volume);
            Assert.Single(playing);
            Assert.Equal(AkSoundEngine.GetIDFromString("Amb_Waterfall_Enter"), AkSoundEngine.GetEventIDFromPlayingID(playing[0]));
            Assert.Empty(AudioJobTests.Playing(exitVolume));

            // From z = 0, this 10-unit move ends at z = 10, past the boxes' 2-unit half-depth, so
            // the player leaves both volumes and only the exit volume should now have a playing
            // event.
            player.Move(new Vector3(0f, 0f, 10f));
            Assert.Single(AudioJobTests.Playing(exitVolume));
        }
    }
}
