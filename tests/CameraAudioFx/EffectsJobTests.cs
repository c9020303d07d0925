using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Global;
using Playful.Unity.Audio;
using Playful.Unity.Audio.Wwise;
using Playful.Unity.Events;
using Playful.Unity.Utility;
using UnityEngine;
using Xunit;

namespace Tests.CameraAudioFx
{
    /// <summary>
    /// xUnit runs the classes of one collection one at a time, so they can share the booted game.
    /// </summary>
    [Collection("Game CameraAudioFx")]
    public class EffectsJobTests
    {
        public EffectsJobTests()
        {
            GameBoot.Ensure();
        }

        // An effect prefab: the asset the game instantiates, kept out of the way.
        static GameObject Prefab(string name, bool attached)
        {
            var prefab = new GameObject(name);
            prefab.transform.position = new Vector3(0f, -1000f, 0f);
            prefab.AddComponent<ParticleSystem>();
            // Attached and CopySourceLayer are what make the sparkle take the chest as parent and
            // copy its layer 9.
            if (attached) prefab.AddComponent<EffectSettingsComponent>().Settings = new EffectSettings { Attached = true, CopySourceLayer = true };
            return prefab;
        }

        [Fact]
        public void EffectsSpawnWhereTheGameAsksFollowingTheirSourceWhenAttachedAndPostTheirSound()
        {
            string bank = Scene.Bank("Sfx_Sparkle", "Vox_Cheer");
            Effect.RegisterEffect("Sparkle", "Sfx_Sparkle", Prefab("SparkleFx", true));
            Effect.RegisterEffect("Puff", null, Prefab("PuffFx", false));
            var chest = new GameObject("Chest") { layer = 9 };
            chest.transform.position = new Vector3(3f, 0f, 0f);

            var sparkle = chest.transform.PlayEffect("Sparkle");
            Assert.Same(chest.transform, sparkle.transform.parent);
            Assert.Equal(9, sparkle.layer);
            Assert.True(sparkle.activeSelf);
            Assert.True(sparkle.GetComponent<ParticleSystem>().isPlaying);
            // The monitor appears because the sparkle's sound is posted attached to the chest.
            Assert.NotNull(chest.GetComponent<PlayfulAudioObjectMonitor>());

            var puff = Effect.Play("Puff", chest.transform, new Vector3(0f, 1f, 0f));
            // An effect without Attached stays unparented and is placed at the given world point.
            Assert.Null(puff.transform.parent);
            Assert.Equal(new Vector3(0f, 1f, 0f), puff.transform.position);

            // A game listener can swap the effect each time it plays.
            System.Action<EffectReplacementEvent> swap = e =>
            {
                if (e.EffectString == "Sparkle") e.ReplacementEffectSetup = new Effect.EffectSetup { Name = "Puff", Prefab = puff };
            };
            GlobalEvents.Node.RegisterEventHandler(swap);
            // The handler is removed in finally so it cannot swap effects in later tests that
            // share the game.
            try
            {
                // The swapped-in Puff is not attached, so the effect comes back with no parent.
                Assert.Null(chest.transform.PlayEffect("Sparkle").transform.parent);
            }
            finally
            {
                GlobalEvents.Node.RemoveEventHandler(swap);
            }

            // A name without a setup plays as a sound at the spot, and is remembered.
            Assert.Null(Effect.Play("Vox_Cheer", null, Vector3.zero));
            uint n = 0;
            AkSoundEngine.GetPlayingIDsFromGameObject(null, ref n, null);
            Assert.True(n >= 2);
            // The bank is unloaded so later tests do not find these events loaded.
            AkBankManager.UnloadBank(bank);

            // The dive's effect, played on the player as its dive motor does: it plays, and is gone once played.
            var player = new GameObject("Player");
            var dive = player.transform.PlayEffectAt("DiveEffect", new Vector3(0f, 0.5f, 0f), true, false);
            Assert.Same(player.transform, dive.transform.parent);
            Assert.True(dive.GetComponent<ParticleSystem>().isPlaying);
            EngineLoop.RunFrames(60);
            // Unity's overloaded == reports a destroyed object as null. Assert.Null would still
            // see the C# reference and fail.
            Assert.True(dive == null);
            Object.Destroy(player);
        }

        [Fact]
        public void FlashColorFlashesInstancedCopiesOfTheChildMaterialsAndHandsThemBack()
        {
            var shared = new Material(Shader.Find("SuperLucky/Character"));
            shared.SetColor("_FlashColor", new Color(0f, 0f, 0f, 0f));
            var unflashable = new Material(Shader.Find("SuperLucky/Rock"));
            var crab = Scene.Object("Crab");
            var body = new GameObject("Body");
            body.transform.SetParent(crab.transform, false);
            body.AddComponent<MeshRenderer>().sharedMaterial = shared;
            var rock = new GameObject("Rock");
            rock.transform.SetParent(crab.transform, false);
            rock.AddComponent<MeshRenderer>().sharedMaterial = unflashable;
            var flash = crab.AddComponent<FlashColorController>();
            flash.FlashColorDuration = 1f;
            flash.FlashFloatProperty = flash.FlashSecondaryColorProperty = flash.FlashSFX = string.Empty;
            crab.SetActive(true);

            flash.FlashColor(Color.red);
            Assert.True(flash.Lock.IsLocked);
            var drawn = body.GetComponent<Renderer>().sharedMaterial;
            // The body now draws an instanced copy, while the rock keeps its shared material.
            Assert.NotSame(shared, drawn);
            Assert.Same(unflashable, rock.GetComponent<Renderer>().sharedMaterial);
            // At 50 engine frames a second, 25 frames is half of the 1-second flash, the point
            // where red is at full alpha.
            EngineLoop.RunFrames(25);
            Color mid = drawn.GetColor("_FlashColor");
            Assert.Equal(1f, mid.r);
            Assert.Equal(1f, mid.a, 2);
            // The shared material is never written to.
            Assert.Equal(0f, shared.GetColor("_FlashColor").a);

            // After 55 frames (1.1 s) the flash is over, the lock is released and the shared
            // material is back.
            EngineLoop.RunFrames(30);
            Assert.False(flash.Lock.IsLocked);
            Assert.Same(shared, body.GetComponent<Renderer>().sharedMaterial);
        }

        [Fact]
        public void ScaledParticleSystemsTakeTheEffectQualityShareOfTheirOwnRatesEachTimeTheSettingsApply()
        {
            var settings = GraphicsSettings.Instance;
            GraphicsSettings.Instance = new GraphicsSettings(GraphicsSettings.Preset.Medium, true);
            var go = Scene.Object("Waterfall");
            var particles = go.AddComponent<ParticleSystem>();
            var emission = particles.emission;
            emission.rateOverTimeMultiplier = 40f;
            var main = particles.main;
            main.maxParticles = 200;
            Scene.Set(go.AddComponent<ParticleEmissionScaler>(), "_emissionScaleMode", "EmissionRate");
            go.SetActive(true);
            try
            {
                // Medium effects: three quarters of the rate, and of the particle cap.
                EngineLoop.RunFrames(1);
                // At Medium, 40 × 0.75 = 30 and 200 × 0.75 = 150.
                Assert.Equal(30f, particles.emission.rateOverTimeMultiplier);
                Assert.Equal(150, particles.main.maxParticles);
                // Applying the settings again still gives 30 and 150, not 22.5. Scaling starts
                // from the system's own rates, not from the already scaled values.
                GameConfiguration.Instance.ApplyParticleSystemSettings();
                Assert.Equal(30f, particles.emission.rateOverTimeMultiplier);
                Assert.Equal(150, particles.main.maxParticles);
            }
            finally
            {
                GraphicsSettings.Instance = settings;
                Object.Destroy(go);
                // Destroy is deferred to the end of a frame, so one frame runs to remove the
                // object before the next test.
                EngineLoop.RunFrames(1);
            }
        }
    }
}
