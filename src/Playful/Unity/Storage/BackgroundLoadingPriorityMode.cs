/*
 * Background loading priority modes: default, initial bundles load, or loading the next level.
 */
namespace Playful.Unity.Storage
{
	public enum BackgroundLoadingPriorityMode
	{
		Default,
		InitialBundlesLoad,
		LoadNextLevel
	}
}
