/*
 * Declares an empty MonoBehaviour marked obsolete in favour of record managers.
 */
using System;
using UnityEngine;

namespace Playful.Unity.Persist {
	[Obsolete("Deprecated persistence system, use new record manager model for persisting state")]
	public class Persistence : MonoBehaviour
    {
    }
}
