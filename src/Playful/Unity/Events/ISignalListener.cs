/*
 * Receives a named trigger that carries a single float signal value.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Playful.Unity.Events
{
	public interface ISignalListener
	{
		void SendSignal(string triggerName, float signal);
	}
}
