/*
 * Sets localized text from a Timeline clip on a bound I2 Localize component. Each clip passes its
 * serialized term into a new behaviour, which applies that term on every frame before the clip
 * ends and blanks the text once playback reaches the end.
 */
namespace Playful.SuperLucky.Timeline;

using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackClipType(typeof(SetLocalizedTextClip))]
[TrackBindingType(typeof(Localize))]
public class SetLocalizedTextTrack : PlayableTrack
{
}

public class SetLocalizedTextClip : PlayableAsset
{
    [SerializeField]
    private string _term;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<SetLocalizedTextBehaviour>.Create(graph);
        // The term is copied into the behaviour when the playable is built, so edits to the clip's
        // term only apply to newly created playables.
        playable.GetBehaviour().Initialize(this._term);
        return playable;
    }
}

public class SetLocalizedTextBehaviour : PlayableBehaviour
{
    private string _term;

    /// <summary>
    /// Does nothing unless the binding is a Localize that also has a TMP_Text on the same
    /// GameObject.
    /// </summary>
    private void UpdateTerm(string term, Localize loc)
    {
        var tmpText = (loc != null ? loc.GetComponent<TMP_Text>() : null);
        if (loc == null || tmpText == null)
        {
            return;
        }

        // An empty term blanks the displayed text directly instead of being passed to SetTerm.
        if (string.IsNullOrEmpty(term))
        {
            tmpText.text = string.Empty;
            return;
        }

        loc.SetTerm(term);
    }

    public void Initialize(string term)
    {
        this._term = term;
    }

    /// <inheritdoc />
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        base.ProcessFrame(playable, info, playerData);
        // The ratio of local time to clip length decides the term. For example, 1.5 of 2 seconds
        // gives 0.75, so the term is applied, while 2 of 2 gives 1 and the text is cleared.
        var weight = (float)(playable.GetTime() / playable.GetDuration());

        if (weight >= 1f)
        {
            this.UpdateTerm(string.Empty, playerData as Localize);
        }
        else
        {
            this.UpdateTerm(this._term, playerData as Localize);
        }
    }
}
