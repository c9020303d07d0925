// Stand-in for GoKit's GoTweenChain: tweens and delays run one after another.
using System.Collections.Generic;

public class GoTweenChain : AbstractGoTween
{
    readonly List<KeyValuePair<float, AbstractGoTween>> _items = new List<KeyValuePair<float, AbstractGoTween>>();

    public GoTweenChain() : this(new GoTweenCollectionConfig()) { }

    public GoTweenChain(GoTweenCollectionConfig config)
    {
        // Only the update type is taken here; GoKit also applies the config's iterations and loop
        // type.
        updateType = config.propertyUpdateType;
    }

    public GoTweenChain append(AbstractGoTween tween)
    {
        _items.Add(new KeyValuePair<float, AbstractGoTween>(duration, tween));
        duration += tween.totalDuration;
        return this;
    }

    public GoTweenChain appendDelay(float delay)
    {
        duration += delay;
        return this;
    }

    protected override bool apply(float time)
    {
        foreach (var item in _items)
        {
            if (item.Key > time) break;
            var tween = item.Value;
            if (tween.state == GoTweenState.Complete) continue;
            tween.goTo(time - item.Key);
            if (tween.state == GoTweenState.Destroyed) return false;
        }
        return true;
    }
}
