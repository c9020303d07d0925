using UnityEngine;

/// <summary>
/// Handles the blinking feature attached to the player as a whole. This is because the eyelids are NOT attached to the head bone, but instead are individually placed within the meshRoot of the player. This places the blinking logic with the object containing the eyes and eyelids.
/// </summary>
public class PlayerBlink : MonoBehaviour {
	private enum eBlinkState {
		Idle,
		Closing,
		Opening
	}

	public Transform[] EyeLids;

	private Quaternion[] _initialLocalRotations;
	private float _nextBlinkInterval;
	private float _blinkElapsed;
	private eBlinkState _state;

	// Time interval range between blinks
	public float MinBlinkInterval = 2.0f;
	public float MaxBlinkInterval = 5.0f;

	// How long to spend blinking
	public float BlinkDuration = 0.15f;
	// How much to close the eyelid (positive -> downwards)
	public float BlinkRotationAngle = 90.0f;

	void Start() {
		_nextBlinkInterval = ComputeNextBlinkInterval();
		_state = eBlinkState.Idle;
		_blinkElapsed = 0.0f;

		// EyeLids must be assigned before Start; rest poses are captured once and each frame
		// rotates from them, so rotation never accumulates.
		_initialLocalRotations = new Quaternion[EyeLids.Length];

		for(int iEye=0; iEye < EyeLids.Length; ++iEye) {
			_initialLocalRotations[iEye] = EyeLids[iEye].localRotation;
		}
	}
	void Update() {
		switch(_state) {
		case eBlinkState.Idle:
			// Start blinking when it comes time to do so
			if(Time.time >= _nextBlinkInterval) {
				_state = eBlinkState.Closing;
				// The next blink time is drawn at blink start, so the blink duration counts toward
				// the gap. For example, a draw of 3 at time 10 gives the next blink at 13.
				_nextBlinkInterval = ComputeNextBlinkInterval();
			}
			break;
		case eBlinkState.Closing: {
			_blinkElapsed += Time.deltaTime;

			// Close the eyes in half the blink time
			float normalizedBlinkProgress = Mathf.Clamp01(_blinkElapsed / (BlinkDuration * 0.5f));
			for(int iEye=0; iEye < EyeLids.Length; ++iEye) {
				// Left eye rotation if it's already blinking that frame
				EyeLids[iEye].localRotation = _initialLocalRotations[iEye];
				// Rotate the eye downwards normalizedBlinkProgress amount
				EyeLids[iEye].Rotate(Vector3.right, normalizedBlinkProgress * -BlinkRotationAngle, Space.Self);
			}

			// Switch to opening the eyelids when we have closed them
			if(_blinkElapsed >= BlinkDuration * 0.5f){
				_state = eBlinkState.Opening;
			}
			break;
		}
		case eBlinkState.Opening: {
			_blinkElapsed += Time.deltaTime;

			// Open the eyes in half the remaining duration
			float normalizedBlinkProgress = Mathf.Clamp01(1.0f - (_blinkElapsed - BlinkDuration * 0.5f) / (BlinkDuration * 0.5f));
			for(int iEye=0; iEye < EyeLids.Length; ++iEye) {
				// Left eye rotation if it's already blinking that frame
				EyeLids[iEye].localRotation = _initialLocalRotations[iEye];
				// Rotate the eye downwards normalizedBlinkProgress amount
				EyeLids[iEye].Rotate(Vector3.right, normalizedBlinkProgress * -BlinkRotationAngle, Space.Self);
			}

			// Switch to a full stop when we have reset our eyelids
			if(_blinkElapsed >= BlinkDuration) {
				// Reset the eyelids to ensure exact closure
				for(int iEye=0; iEye < EyeLids.Length; ++iEye) {
					EyeLids[iEye].localRotation = _initialLocalRotations[iEye];
				}

				_blinkElapsed = 0.0f;
				_state = eBlinkState.Idle;
			}
			break;
		}
		default:
			break;
		}
	}

	private float ComputeNextBlinkInterval() {
		// Returns an absolute time between Min and Max seconds from now.
		return Time.time + Random.Range(MinBlinkInterval, MaxBlinkInterval);
	}
}
