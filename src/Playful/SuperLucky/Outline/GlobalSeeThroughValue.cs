/*
 * Drives the global shader float _GlobalSeeThroughValue every frame. With CheckPlayer on, it casts
 * a ray from this object toward the player's position plus TargetOffset. When something on
 * RaycastLayers blocks that view, it fades a factor from 0 up to 1 over FadeTime seconds, and
 * fades it back down while the view is clear. The shader gets Value times that factor. With
 * CheckPlayer off, Value is written directly and the factor is unused.
 */
using UnityEngine;
using Playful.SuperLucky.Gameplay.Player;

namespace Playful.SuperLucky.Outline
{
    public class GlobalSeeThroughValue : MonoBehaviour
    {
        public bool CheckPlayer = true;
        public Transform Target;
        public Vector3 TargetOffset = new Vector3(0, 1, 0);
        public float FadeTime = 1.0f;

        public LayerMask RaycastLayers;
        public float Value;
        private float _fadeValue;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Value is held between 0 and 1 even when set outside that range elsewhere.
            Value = Mathf.Clamp01(Value);
            if (CheckPlayer)
            {
                // Without a player the global is not written this frame and keeps its previous
                // value.
                if (PlayerController.Instance == null)
                    return;

                Target = PlayerController.Instance.transform;

                if (Target != null)
                {
                    bool isHit = false;

                    RaycastHit hit;
                    Vector3 rayStart = transform.position;
                    Vector3 rayDir = Vector3.Normalize(Target.position + TargetOffset - transform.position);

                    if (Physics.Raycast(rayStart, rayDir, out hit, 1000, RaycastLayers))
                    {
                        float targetDist = Vector3.Magnitude(Target.position + TargetOffset - transform.position);
                        // A hit counts only if it lies more than 2 units in front of the target,
                        // so geometry right at the player does not start the fade. Example: target
                        // 10 units away, a hit at 7.5 counts (7.5 < 8), a hit at 9 does not.
                        targetDist -= 2.0f;
                        if (hit.distance < targetDist)
                        {
                            isHit = true;
                        }
                    }

                    if (isHit)
                    {
                        if (FadeTime == 0)
                        {
                            _fadeValue = 1.0f;
                        }
                        else
                        {
                            // Rises by 1/FadeTime per second: with FadeTime 0.5 at 60 fps each
                            // frame adds about 0.033, reaching 1 after half a second. FadeTime 0
                            // snaps instead, which avoids dividing by zero.
                            _fadeValue = Mathf.Clamp01(_fadeValue + (1.0f / FadeTime) * Time.deltaTime);
                        }
                    }
                    else
                    {
                        if (FadeTime == 0)
                        {
                            _fadeValue = 0.0f;
                        }
                        else
                        {
                            _fadeValue = Mathf.Clamp01(_fadeValue - (1.0f / FadeTime) * Time.deltaTime);
                        }
                    }

                    Shader.SetGlobalFloat("_GlobalSeeThroughValue", Value * _fadeValue);
                }
            }
            else
            {
                Shader.SetGlobalFloat("_GlobalSeeThroughValue", Value);
            }
        }

    }

}
