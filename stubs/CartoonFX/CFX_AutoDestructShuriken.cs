// Stand-in for Cartoon FX's CFX_AutoDestructShuriken: once the effect's particle system is no longer alive (or it is
// told it is done) the effect is destroyed, deactivated, or handed back to its pool.
using System;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
    public bool OnlyDeactivate;

    private Action<GameObject> _onDone;
    private bool _done;

    public bool IsPooled { get; private set; }

    public void SetupPooling(Action<GameObject> onDone)
    {
        IsPooled = true;
        _onDone = onDone;
    }

    public void NotifyDone()
    {
        _done = true;
    }

    private void OnEnable()
    {
        _done = false;
    }

    private void Update()
    {
        ParticleSystem particles = GetComponent<ParticleSystem>();
        if (!_done && particles != null && particles.IsAlive())
        {
            return;
        }

        _done = false;
        if (_onDone != null) _onDone(gameObject);
        else if (OnlyDeactivate) gameObject.SetActive(false);
        else Destroy(gameObject);
    }
}
