/*
 * Tests of the game's effect systems: registered effects and their sounds, swooshes spawned over
 * time, flashing material copies, and particle rates scaled by graphics quality. Each test builds
 * its objects in code, runs engine frames through EngineLoop and then checks the resulting scene
 * state. Objects are cleaned up with Destroy followed by a frame, so later tests in the shared
 * static world start clear.
 */
using System.Collections.Generic;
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
    /// Shares the camera tests' collection, so xunit runs these tests one after another with those,
    /// never alongside them.
    /// </summary>
    [Collection("Game CameraAudioFx")]
    public class EffectsJobTests
    {
        /// <summary>
        /// Xunit builds a new instance for each test, so GameBoot.Ensure runs before every test.
        /// </summary>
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
            // Only attached prefabs get settings: Attached and CopySourceLayer are what the first
            // test checks as the copy's parent and its layer 9.
            if (attached) prefab.AddComponent<EffectSettingsComponent>().Settings = new EffectSettings { Attached = true, CopySourceLayer = true };
            return prefab;
        }

        [Fact]
        public void EffectsSpawnWhereTheGameAsksFollowingTheirSourceWhenAttachedAndPostTheirSound()
        {
            // The returned bank name is unloaded once the sound checks are done.
            string bank = Scene.Bank("Sfx_Sparkle", "Vox_Cheer");
            Effect.RegisterEffect("Sparkle", "Sfx_Sparkle", Prefab("SparkleFx", true));
            Effect.RegisterEffect("Puff", null, Prefab("PuffFx", false));
            var chest = new GameObject("Chest") { layer = 9 };
            chest.transform.position = new Vector3(3f, 0f, 0f);

            // An attached effect is parented to the chest, takes the chest's layer, plays, and
            // adds an audio monitor to the chest for its sound.
            var sparkle = chest.transform.PlayEffect("Sparkle");
            Assert.Same(chest.transform, sparkle.transform.parent);
            Assert.Equal(9, sparkle.layer);
            Assert.True(sparkle.activeSelf);
            Assert.True(sparkle.GetComponent<ParticleSystem>().isPlaying);
            Assert.NotNull(chest.GetComponent<PlayfulAudioObjectMonitor>());

            // Puff is not attached, so it has no parent and sits at exactly (0, 1, 0), not offset
            // from the chest at (3, 0, 0).
            var puff = Effect.Play("Puff", chest.transform, new Vector3(0f, 1f, 0f));
            Assert.Null(puff.transform.parent);
            Assert.Equal(new Vector3(0f, 1f, 0f), puff.transform.position);

            // A game listener can swap the effect each time it plays.
            System.Action<EffectReplacementEvent> swap = e =>
            {
                // Only Sparkle is swapped, to a setup whose prefab is the unattached puff, so the
                // swapped effect comes back with no parent.
                if (e.EffectString == "Sparkle") e.ReplacementEffectSetup = new Effect.EffectSetup { Name = "Puff", Prefab = puff };
            };
            // The finally block removes the handler so the swap cannot leak into later tests
            // through the shared event node.
            GlobalEvents.Node.RegisterEventHandler(swap);
            try
            {
                Assert.Null(chest.transform.PlayEffect("Sparkle").transform.parent);
            }
            finally
            {
                GlobalEvents.Node.RemoveEventHandler(swap);
            }

            // A name without a setup plays as a sound at the spot, and is remembered.
            Assert.Null(Effect.Play("Vox_Cheer", null, Vector3.zero));
            uint n = 0;
            // With a null array the call only reports the count, and at least two sounds must
            // still be playing.
            AkSoundEngine.GetPlayingIDsFromGameObject(null, ref n, null);
            Assert.True(n >= 2);
            AkBankManager.UnloadBank(bank);

            // The dive's effect, played on the player as its dive motor does: it plays, and is gone once played.
            var player = new GameObject("Player");
            // Sixty frames later the effect has finished and destroyed itself.
            var dive = player.transform.PlayEffectAt("DiveEffect", new Vector3(0f, 0.5f, 0f), true, false);
            Assert.Same(player.transform, dive.transform.parent);
            Assert.True(dive.GetComponent<ParticleSystem>().isPlaying);
            EngineLoop.RunFrames(60);
            // A destroyed object compares equal to null only through Unity's overloaded ==, which
            // is why Assert.Null is not used here.
            Assert.True(dive == null);
            Object.Destroy(player);
        }

        // Swooshes spawned over time by a spawner as a level holds it: three prefabs to bring, three sources and three
        // destinations; the swoosh prefab and the brought prefabs wait under an inactive holder, as assets do.
        static Swoosh[] SwooshOverTime(GameObject level, bool swooshTargetsPlayer, out GameObject[] gems, out Transform[] sources, out Transform[] destinations)
        {
            var assets = new GameObject("Assets");
            assets.SetActive(false);
            // The holder is inactive, so the swoosh prefab and gems under it stay dormant, and
            // only spawned copies act.
            assets.transform.SetParent(level.transform, false);
            var swoosh = new GameObject("SwooshFx");
            swoosh.transform.SetParent(assets.transform, false);
            new GameObject("Streak").transform.SetParent(swoosh.transform, false);
            var fx = swoosh.AddComponent<Swoosh>();
            // The Streak child becomes the swoosh's visual.
            Scene.Set(fx, "_swoosh", swoosh.transform.GetChild(0).gameObject);
            fx.TargetLucky = swooshTargetsPlayer;
            gems = new GameObject[3];
            sources = new Transform[3];
            destinations = new Transform[3];
            for (int i = 0; i < 3; i++)
            {
                gems[i] = new GameObject("Gem" + i);
                gems[i].transform.SetParent(assets.transform, false);
                sources[i] = new GameObject("Source" + i).transform;
                sources[i].SetParent(level.transform, false);
                // Sources sit at x = 10, 20, 30 and each destination shares its source's x at z =
                // 5, so a swoosh's start position identifies its index.
                sources[i].position = new Vector3(10f * (i + 1), 0f, 0f);
                destinations[i] = new GameObject("Destination" + i).transform;
                destinations[i].SetParent(level.transform, false);
                destinations[i].position = new Vector3(10f * (i + 1), 0f, 5f);
            }
            var go = Scene.Object("SwooshSpawner", level.transform);
            var spawner = go.AddComponent<SwooshMultipleOverTime>();
            spawner.SwooshType = swoosh;
            spawner.SpawnPrefabs.AddRange(gems);
            spawner.NumberOfSwooshesToSpawn = 3;
            spawner.ParentTransform = level.transform;
            Scene.Set(spawner, "_sourceTransforms", new List<Transform>(sources));
            Scene.Set(spawner, "_destinationTransforms", new List<Transform>(destinations));
            Scene.Set(spawner, "_initialDelay", 0.02f);
            Scene.Set(spawner, "_baseDelayAfterSwooshingBegins", 0.1f);
            Scene.Set(spawner, "_swooshOnStart", true);
            go.SetActive(true);
            EngineLoop.RunFrames(15); // all three are out, none yet at the end of its life
            // The name filter keeps only spawned copies and leaves out the prefab's own Swoosh.
            var spawned = System.Array.FindAll(Object.FindObjectsOfType<Swoosh>(), s => s.name == "SwooshFx(Clone)");
            Assert.Equal(3, spawned.Length);
            return spawned;
        }

        [Fact]
        public void SwooshesOverTimeLeaveEachSourceInTurnWithItsOwnPrefabAndFlyToTheDestinationOfTheSameIndex()
        {
            var level = new GameObject("Level");
            var swooshes = SwooshOverTime(level, false, out var gems, out var sources, out var destinations);
            foreach (var s in swooshes)
                Assert.Same(destinations[System.Array.FindIndex(sources, t => t.position == s.transform.position)], s.Target);
            EngineLoop.RunFrames(50); // each swoosh has brought its gem to its own destination
            for (int i = 0; i < 3; i++)
                Assert.Equal(destinations[i].position, level.transform.Find(gems[i].name + "(Clone)").position);
            Object.Destroy(level);
            // Destroy takes effect at the end of a frame, so one frame passes before the second
            // level is built.
            EngineLoop.RunFrames(1);

            // Swooshes that fly to the player still leave each source in turn, each with its own prefab.
            level = new GameObject("Level");
            swooshes = SwooshOverTime(level, true, out gems, out sources, out destinations);
            var left = new HashSet<int>();
            foreach (var s in swooshes)
            {
                int i = System.Array.FindIndex(sources, t => t.position == s.transform.position);
                // HashSet.Add returns false on a repeat, so no source may be used twice.
                Assert.True(left.Add(i));
                Assert.Same(gems[i], s.ObjectToSpawn);
            }
            Object.Destroy(level);
            EngineLoop.RunFrames(60); // the swooshes run out their life
        }

        [Fact]
        public void FlashColorFlashesInstancedCopiesOfTheChildMaterialsAndHandsThemBack()
        {
            var shared = new Material(Shader.Find("SuperLucky/Character"));
            // The shared material starts with a transparent flash color, which must still be 0
            // alpha after the flash.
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
            // Empty strings leave the float and secondary-color channels and the sound out of this
            // flash.
            flash.FlashFloatProperty = flash.FlashSecondaryColorProperty = flash.FlashSFX = string.Empty;
            crab.SetActive(true);

            flash.FlashColor(Color.red);
            Assert.True(flash.Lock.IsLocked);
            var drawn = body.GetComponent<Renderer>().sharedMaterial;
            // The body draws a copy while flashing; the rock keeps its own material because its
            // shader has no flash color.
            Assert.NotSame(shared, drawn);
            Assert.Same(unflashable, rock.GetComponent<Renderer>().sharedMaterial);
            EngineLoop.RunFrames(25);
            Color mid = drawn.GetColor("_FlashColor");
            // Midway, the copy holds full red at near-full alpha, while the asset keeps alpha 0.
            Assert.Equal(1f, mid.r);
            Assert.Equal(1f, mid.a, 2);
            Assert.Equal(0f, shared.GetColor("_FlashColor").a);

            EngineLoop.RunFrames(30);
            // Once the one-second flash is over, the lock is released and the shared material is
            // handed back.
            Assert.False(flash.Lock.IsLocked);
            Assert.Same(shared, body.GetComponent<Renderer>().sharedMaterial);
        }

        [Fact]
        public void ScaledParticleSystemsTakeTheEffectQualityShareOfTheirOwnRatesEachTimeTheSettingsApply()
        {
            var settings = GraphicsSettings.Instance;
            // The previous settings, saved above, are put back in the finally block.
            GraphicsSettings.Instance = new GraphicsSettings(GraphicsSettings.Preset.Medium, true);
            var go = Scene.Object("Waterfall");
            var particles = go.AddComponent<ParticleSystem>();
            var emission = particles.emission;
            emission.rateOverTimeMultiplier = 40f;
            var main = particles.main;
            main.maxParticles = 200;
            // The mode is set by its name on the serialized field.
            Scene.Set(go.AddComponent<ParticleEmissionScaler>(), "_emissionScaleMode", "EmissionRate");
            go.SetActive(true);
            try
            {
                // Medium effects: three quarters of the rate, and of the particle cap.
                EngineLoop.RunFrames(1);
                // Medium keeps three quarters: 40 × 0.75 = 30 per second and 200 × 0.75 = 150
                // particles.
                Assert.Equal(30f, particles.emission.rateOverTimeMultiplier);
                Assert.Equal(150, particles.main.maxParticles);
                // Applying the settings again still gives 30, not 30 × 0.75 = 22.5, so the scaler
                // works from its own original rates.
                GameConfiguration.Instance.ApplyParticleSystemSettings();
                Assert.Equal(30f, particles.emission.rateOverTimeMultiplier);
                Assert.Equal(150, particles.main.maxParticles);
            }
            finally
            {
                GraphicsSettings.Instance = settings;
                Object.Destroy(go);
                EngineLoop.RunFrames(1);
            }
        }
    }
}
