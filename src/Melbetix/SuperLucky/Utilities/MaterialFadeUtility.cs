/*
 * Applies fade requests and releases to many renderers at once by forwarding each one to that
 * renderer's MaterialInstanceController, which is added if the renderer lacks one. The coroutine
 * overloads start each controller's own routine through StaticCoroutine.Do, then poll every frame
 * until no renderer still has a fade running in the matching direction. The fire-and-forget
 * overloads only dispatch. The component overloads collect renderers from the component and its
 * children, then defer to the renderer-list overloads. A null source or target ends the call at
 * once, and null renderers are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.Unity.Debug;
using UnityEngine;



namespace Playful.SuperLucky.Utilities {

public static class MaterialFadeUtility
{
	
	public static IEnumerator RequestFadeOut( MaterialInstanceController.FadeType type, UnityEngine.Object source, IEnumerable<Renderer> renderers, float targetOpacity = 0f, bool instant = false )
	{
		if ( source == null || renderers == null )
		{
			yield break;
		}

		// Each controller's routine runs on its own through StaticCoroutine, so all renderers fade
		// together rather than one after another.
		foreach ( var rend in renderers )
		{
			if ( rend == null )
			{
				continue;
			}
			var instance = MaterialInstanceController.EnsureController( rend );
			StaticCoroutine.Do( instance.RequestFadeOut( type, source, targetOpacity, instant ) );
		}

		while ( true )
		{
			bool stillWaiting = false;
			foreach ( var rend in renderers )
			{
				if ( rend == null )
				{
					continue;
				}
				var instance = MaterialInstanceController.EnsureController( rend );
				// Stops at the first renderer still fading out; the wait ends only in a frame
				// where none is.
				if ( instance.HasActiveFadeOutRoutine( type ) )
				{
					stillWaiting = true;
					break;
				}
			}
			if ( !stillWaiting )
			{
				yield break;
			}
			yield return null;
		}
	}

	public static IEnumerator RequestFadeOut( MaterialInstanceController.FadeType type, UnityEngine.Object source, UnityEngine.Component toFade, float targetOpacity = 0f, bool instant = false )
	{
		if ( source == null || toFade == null )
		{
			yield break;
		}
		var renderers = toFade.GetComponentsInChildren<Renderer>();
		// A Unity coroutine steps into a yielded enumerator, so this waits for the whole fade, not
		// just the dispatch.
		yield return RequestFadeOut( type, source, renderers, targetOpacity, instant );
	}

	public static void RequestFadeOutAndForget( MaterialInstanceController.FadeType type, UnityEngine.Object source, UnityEngine.Component toFade, float targetOpacity = 0f, bool instant = false, float overrideSpeed = -1 )
	{
		if ( source == null || toFade == null )
		{
			return;
		}
		var renderers = toFade.GetComponentsInChildren<Renderer>();
		RequestFadeOutAndForget( type, source, renderers, targetOpacity, instant, overrideSpeed );
	}

	public static void RequestFadeOutAndForget( MaterialInstanceController.FadeType type, UnityEngine.Object source, IEnumerable<Renderer> renderers, float targetOpacity = 0f, bool instant = false, float overrideSpeed = -1 )
	{
		if ( source == null || renderers == null )
		{
			return;
		}

		foreach ( var rend in renderers )
		{
			if ( rend == null )
			{
				continue;
			}
			var instance = MaterialInstanceController.EnsureController( rend );
			// The speed override is stored on the controller before the request, where its fade
			// routine reads it. The default of -1, or any value of zero or below, keeps the normal
			// duration.
			instance.FadeSpeedOverride = overrideSpeed;
			instance.RequestFadeOutAndForget( type, source, targetOpacity, instant );
		}
	}

	public static IEnumerator ReleaseFadeOut( MaterialInstanceController.FadeType type, UnityEngine.Object source, IEnumerable<Renderer> renderers, bool instant = false )
	{
		if ( source == null || renderers == null )
		{
			yield break;
		}
		foreach ( var rend in renderers )
		{
			if ( rend == null )
			{
				continue;
			}
			var instance = MaterialInstanceController.EnsureController( rend );
			StaticCoroutine.Do( instance.ReleaseFadeOut( type, source, instant ) );
		}

		while ( true )
		{
			bool stillWaiting = false;
			foreach ( var rend in renderers )
			{
				if ( rend == null )
				{
					continue;
				}
				var instance = MaterialInstanceController.EnsureController( rend );
				// A release waits on fade-in routines, the opposite direction from the request
				// path above.
				if ( instance.HasActiveFadeInRoutine( type ) )
				{
					stillWaiting = true;
					break;
				}
			}
			if ( !stillWaiting )
			{
				yield break;
			}
			yield return null;
		}
	}

	public static void ReleaseFadeOutAndForget( MaterialInstanceController.FadeType type, UnityEngine.Object source, UnityEngine.Component toFade, bool instant = false, float overrideSpeed = -1 )
	{
		if ( source == null || toFade == null )
		{
			return;
		}
		var renderers = toFade.GetComponentsInChildren<Renderer>();
		ReleaseFadeOutAndForget( type, source, renderers, instant, overrideSpeed );
	}

	public static void ReleaseFadeOutAndForget( MaterialInstanceController.FadeType type, UnityEngine.Object source, IEnumerable<Renderer> renderers, bool instant = false, float overrideSpeed = -1 )
	{
		if ( source == null || renderers == null )
		{
			return;
		}
		foreach ( var rend in renderers )
		{
			if ( rend == null )
			{
				continue;
			}
			var instance = MaterialInstanceController.EnsureController( rend );
			instance.FadeSpeedOverride = overrideSpeed;
			instance.ReleaseFadeOutAndForget( type, source, instant );
		}
	}


}  // class MaterialFadeUtility
}  // namespace
