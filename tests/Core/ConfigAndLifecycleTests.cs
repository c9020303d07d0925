/*
 * Checks three parts of the booted game: a focus loss pauses game time through the registered
 * standalone lifecycle manager, the type registry keeps the first registration of an interface,
 * and debug configs stay off in a player build.
 */
using Playful.PlatformLifecycle;
using Playful.Unity.Config;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
    [Collection("Game")]
    public class ConfigAndLifecycleTests
    {
        public ConfigAndLifecycleTests()
        {
            GameBoot.Ensure();
        }

        /// <summary>
        /// Private probe types keep these registrations apart from any the booted game has made.
        /// </summary>
        interface IProbe { }
        class Probe : IProbe { }

        [Fact]
        public void LosingFocusSuspendsTheGameItRegisteredAndRegainingItResumes()
        {
            var lifecycle = TypeRegistry.Resolve<ILifecycleManager>();
            Assert.IsType<StandaloneLifecycleManager>(lifecycle);
            var focus = GameObject.Find("_FocusBehaviour");

            // SendMessage calls OnApplicationFocus on the focus object the way the engine would on
            // a real focus change.
            focus.SendMessage("OnApplicationFocus", false);
            EngineLoop.RunFrames(1);
            Assert.True(TimeController.IsGamePaused());
            Assert.Equal(0f, Time.timeScale);

            focus.SendMessage("OnApplicationFocus", true);
            EngineLoop.RunFrames(2);
            Assert.False(TimeController.IsGamePaused());
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void RegistryKeepsTheFirstInterfaceRegistrationAndRefusesTheRest()
        {
            var first = new Probe();
            TypeRegistry.Register<IProbe>(first);
            TypeRegistry.Register<IProbe>(new Probe());
            // Registering a concrete class is refused and logged as not an interface, so only the
            // first IProbe stays.
            TypeRegistry.Register<Probe>(new Probe());
            Assert.Same(first, TypeRegistry.Resolve<IProbe>());
            // An interface that nobody registered resolves to null instead of throwing.
            Assert.Null(TypeRegistry.Resolve<System.IDisposable>());
            Assert.Contains("Type is already registered: " + typeof(IProbe), GameBoot.Log);
            Assert.Contains("Invalid argument: type is not an interface", GameBoot.Log);
        }

        [Fact]
        public void DebugConfigsStayOffInAPlayerBuild()
        {
            ConfigUtility.Init();
            ConfigUtility.Set("enableScreenshots", true);
            int value = 0;
            // After Init and Set, BoolConfigs is still null, so neither lookup finds the value
            // that was just set.
            Assert.Null(ConfigUtility.BoolConfigs);
            Assert.False(ConfigUtility.IsBoolSet("enableScreenshots"));
            Assert.False(ConfigUtility.GetValue("enableScreenshots", ref value));
        }
    }
}
