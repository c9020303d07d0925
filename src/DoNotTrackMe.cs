/*
 * Declares a component whose Start is empty and which has no behaviour of its own.
 */
using UnityEngine;

public class DoNotTrackMe : MonoBehaviour
{


    void Start()
    {
    }
}
