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

        static uint[] Playing(GameObject go)
        {
            uint n = 0;
            AkSoundEngine.GetPlayingIDsFromGameObject(go, ref n, null);
            var ids = new uint[n];
            AkSoundEngine.GetPlayingIDsFromGameObject(go, ref n, ids);
            return ids;
        }

        [Fact]
        public void TaggedTriggerVolumesPostTheirEventWhenTheTaggedObjectEntersOrLeaves()
        {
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
            Assert.Empty(Playing(volume));

            var player = new GameObject("PlayerTrigger") { tag = "PlayerTrigger" }.AddComponent<CharacterController>();
            player.transform.position = new Vector3(0f, 0f, -10f);
            player.Move(new Vector3(0f, 0f, 10f));
            var playing = Playing(volume);
            Assert.Single(playing);
            Assert.Equal(AkSoundEngine.GetIDFromString("Amb_Waterfall_Enter"), AkSoundEngine.GetEventIDFromPlayingID(playing[0]));
            Assert.Empty(Playing(exitVolume));

            player.Move(new Vector3(0f, 0f, 10f));
            Assert.Single(Playing(exitVolume));
        }
    }
}
