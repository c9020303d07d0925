/*
 * Exercises the game's rendering effects one at a time on bare objects: outline drawing through a
 * camera command buffer, the opaque post-process blur and SSAO keywords, a particle vortex's
 * change to velocity, and turning an object toward its motion. Each test advances frames through
 * EngineLoop and reads its results back from buffers, materials, particles or transforms, reaching
 * private fields through Scene.
 */
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Outline;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Tests.CameraAudioFx
{
    public class EffectsTests
    {
        /// <summary>
        /// OutlineRenderer.Instance is static and outlives a test, so it is cleared before each
        /// test builds its own renderer.
        /// </summary>
        public EffectsTests()
        {
            EngineLoop.Reset();
            OutlineRenderer.Instance = null;
        }

        [Fact]
        public void OutlinersAreDrawnIntoTheCameraOutlineBufferEachFrameAndCompositedOnRender()
        {
            var camera = Scene.MainCamera(Vector3.zero);
            var outlines = camera.gameObject.AddComponent<OutlineRenderer>();
            var buffers = camera.GetCommandBuffers(CameraEvent.BeforeImageEffectsOpaque);
            Assert.Equal("OutlineRenderer", Assert.Single(buffers).name);

            var chest = new GameObject("Chest");
            chest.AddComponent<MeshRenderer>();
            chest.AddComponent<Outliner>()._color = Color.yellow;
            var lamp = new GameObject("Lamp");
            lamp.AddComponent<MeshRenderer>();
            lamp.AddComponent<Outliner>();
            EngineLoop.RunFrames(1);
            // The buffer's size with both outliners is the baseline. Destroy only takes effect at
            // the end of a frame, so two frames pass before the buffer, rebuilt each frame, should
            // have shrunk while still holding the chest.
            int withTwo = buffers[0].sizeInBytes;
            Object.Destroy(lamp);
            EngineLoop.RunFrames(2);
            Assert.True(buffers[0].sizeInBytes < withTwo);
            Assert.True(buffers[0].sizeInBytes > 0);

            camera.Render();
            var post = (Material)Scene.Get(outlines, "_postMat");
            // _ScreenSize packs the width, the height and their reciprocals, here for a 1920 by
            // 1080 render.
            Assert.Equal(new Vector4(1920f, 1080f, 1f / 1920f, 1f / 1080f), post.GetVector("_ScreenSize"));
            Assert.NotNull(post.GetTexture("_OutlineBlurredTex"));

            outlines.enabled = false;
            Assert.Empty(camera.GetCommandBuffers(CameraEvent.BeforeImageEffectsOpaque));
        }

        [Fact]
        public void OpaquePostProcessBlursTheSceneAtQuarterSizeAndPicksTheSsaoQualityKeyword()
        {
            var camera = Scene.MainCamera(Vector3.zero);
            var post = camera.gameObject.AddComponent<PostProcessOpaque>();
            post.SetSSAOSetting(Playful.Unity.Utility.GraphicsSettings.SSAOQuality.Low);
            camera.Render();

            Assert.Same(post.sceneTextureBlur, Shader.GetGlobalTexture("_BlurredScene"));
            // Quarter size: 1920 / 4 = 480 pixels wide.
            Assert.Equal(1920 / 4, post.sceneTextureBlur.width);
            var material = (Material)Scene.Get(post, "OpaquePostProcessMaterial");
            Assert.True(material.IsKeywordEnabled("_SSAO_QUALITY_LOW"));
            Assert.False(material.IsKeywordEnabled("_SSAO_QUALITY_HIGH"));
            Assert.Equal(2f, material.GetFloat("_Intensity"));

            post.SetSSAOSetting(Playful.Unity.Utility.GraphicsSettings.SSAOQuality.Off);
            camera.Render();
            // With SSAO off, the material samples Unity's white texture in place of an SSAO
            // result.
            Assert.Same(Texture2D.whiteTexture, material.GetTexture("_SSAOTex"));
        }

        [Fact]
        public void ParticleVortexSpinsLiveParticlesAroundItsAxisAndPullsThemIn()
        {
            var go = Scene.Object("Vortex");
            var particles = go.AddComponent<ParticleSystem>();
            var vortex = go.AddComponent<ParticleVortex>();
            vortex._axis = Vector3.up;
            vortex._force = 2f;
            vortex._gravity = 1f;
            go.SetActive(true);
            particles.Emit(1);
            var buffer = new ParticleSystem.Particle[1];
            particles.GetParticles(buffer);
            // The particle is put one unit out along x and at rest, so the single frame's velocity
            // change comes from the vortex alone.
            buffer[0].position = new Vector3(1f, 0f, 0f);
            buffer[0].velocity = Vector3.zero;
            particles.SetParticles(buffer, 1);

            EngineLoop.RunFrames(1);
            particles.GetParticles(buffer);
            // Inward is -x; up crossed with -x is +z: the spin.
            Assert.Equal(-1f * Time.deltaTime, buffer[0].velocity.x, 4);
            // The pull is _gravity (1) times the frame's delta, and the spin is _force (2) times
            // it.
            Assert.Equal(2f * Time.deltaTime, buffer[0].velocity.z, 4);
        }

        [Fact]
        public void OrientToVelocityTurnsWithTheMotionAndKeepsItsHeadingOnceStopped()
        {
            var go = Scene.Object("Dart");
            Scene.Set(go.AddComponent<Playful.Unity.Effects.OrientToVelocity>(), "_interpolateRotation", true);
            go.SetActive(true);
            EngineLoop.RunFrames(1);
            for (int i = 0; i < 50; i++)
            {
                // Fifty steps of 0.1 to the right. From the identity facing +z, turning to +x is
                // 90 degrees, so an angle over 80 shows it has nearly caught up.
                go.transform.position += Vector3.right * 0.1f;
                EngineLoop.RunFrames(1);
            }
            var heading = go.transform.rotation;
            Assert.True(Quaternion.Angle(Quaternion.identity, heading) > 80f);

            // Twenty frames without motion may turn it by less than half a degree, so a zero
            // velocity keeps the last heading.
            EngineLoop.RunFrames(20);
            Assert.True(Quaternion.Angle(heading, go.transform.rotation) < 0.5f);
        }
    }
}
