using UnityEngine;

/// <summary>
/// Controls a fire hazard; child fire effects emit only while EmissionEnabled is set.
/// </summary>
public class FireHazardController : MonoBehaviour
{
	public bool EmissionEnabled = true;
}
