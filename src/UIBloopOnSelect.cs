/*
 * Shows or hides this object with a bloop animation as its selection highlight changes.
 * UISelectEvent sets the wanted highlight. ManualUpdate, called from outside, copies that to the
 * visual highlight, but forces it off while the book turns or runs a routine when
 * HideWhileBookIsDoingRoutine is set, unless this element or the linked one forces visibility.
 * Each change increments a counter that its coroutine captures, so only the newest coroutine acts.
 */
using System.Collections;
using UnityEngine;

public class UIBloopOnSelect : Element, IManualUpdate
{
    public UIBloopOnSelect ForceVisibleIfOtherIsForcedVisible;
    public AnimationBloop.BloopMode InBloop = AnimationBloop.BloopMode.SpawnSpringy;
    public AnimationBloop.BloopMode OutBloop = AnimationBloop.BloopMode.Despawn;
    public float BloopInDelay = 0.35f;
    public float DeactivationDelay = 0.35f;
    public bool HideWhileBookIsDoingRoutine;
    public bool ForceVisible;

    bool _highlight;
    bool _visualHighlight;
    int _targetRoutine;
    int _lastNoticedDifference;
    bool _started;

    public void ManualUpdate()
    {
        // Does nothing until Start has registered the handler and read the initial highlight.
        if (!_started) return;

        if (HideWhileBookIsDoingRoutine)
        {
            // Parsed as ForceVisible || (other set && other.ForceVisible).
            bool forceVisibleResolveOther = ForceVisible || ForceVisibleIfOtherIsForcedVisible != null && ForceVisibleIfOtherIsForcedVisible.ForceVisible;
            if (!forceVisibleResolveOther && UIBook.IsInstanceTurningOrDoingRoutine)
            {
                if (_visualHighlight)
                {
                    _visualHighlight = false;
                    OnHighlightChanged();
                }
            }
            else if (_visualHighlight != _highlight)
            {
                _visualHighlight = _highlight;
                OnHighlightChanged();
            }
        }
        else if (_visualHighlight != _highlight)
        {
            _visualHighlight = _highlight;
            OnHighlightChanged();
        }
    }

    /// <summary>
    /// Waits BloopInDelay, then activates only if still highlighted and no newer change has
    /// happened. Example: on then off within 0.35 s bumps the counter twice, so the first routine
    /// sees a mismatch and exits.
    /// </summary>
    private IEnumerator BloopInRoutine()
    {
        var routine = _targetRoutine;
        yield return new WaitForSeconds(BloopInDelay);
        if (!_visualHighlight || routine != _targetRoutine) yield break;
        gameObject.SetActive(true);
        AnimationBloop.DoBloop(this, InBloop);
    }

    /// <summary>
    /// The out bloop plays at once; deactivation waits DeactivationDelay and is skipped if the
    /// highlight came back.
    /// </summary>
    private IEnumerator BloopOutRoutine()
    {
        var routine = _targetRoutine;
        AnimationBloop.DoBloop(this, OutBloop);
        yield return new WaitForSeconds(DeactivationDelay);
        if (_visualHighlight || routine != _targetRoutine) yield break;
        gameObject.SetActive(false);
    }

    void OnSelectionChanged(UISelectEvent e)
    {
        _highlight = e.Selected;
    }

    public void OnHighlightChanged()
    {
        _targetRoutine++;
        if (_visualHighlight)
        {
            // Run through StaticCoroutine rather than this component, because StartCoroutine
            // cannot run on an inactive object, which is the state before a bloop in.
            StaticCoroutine.Do(BloopInRoutine());
        }
        else
        {
            StaticCoroutine.Do(BloopOutRoutine());
        }
    }

    void OnHighlightChangedEvent(UISelectEvent e)
    {
        _highlight = e.Selected;
    }

    void Start()
    {
        _started = true;
        Events.RegisterEventHandler<UISelectEvent>(OnHighlightChangedEvent);
        // Reads the initial highlight directly. If the object is not visually highlighted, it is
        // hidden without any animation.
        _highlight = _visualHighlight = UIStoreHighlightChanged.IsObjectHighlighted(gameObject);
        if (HideWhileBookIsDoingRoutine && UIBook.IsInstanceTurningOrDoingRoutine)
            _visualHighlight = false;
        if (!_visualHighlight) gameObject.SetActive(false);
    }
}

/// <summary>
/// Empty event type that carries no data.
/// </summary>
public class BookSceneChangeEvent
{

}
