// Stand-in for GoKit's AbstractGoTween: time, iterations, state and completion of a tween or chain.
using System;

public abstract class AbstractGoTween
{
    public GoTweenState state { get; protected set; } = GoTweenState.Paused;
    /// <summary>Length of one iteration in seconds.</summary>
    public float duration { get; protected set; }
    public int iterations { get; protected set; } = 1;
    public GoLoopType loopType { get; protected set; }
    public GoUpdateType updateType { get; protected set; }
    public float totalElapsedTime { get; private set; }
    public bool autoRemoveOnComplete = true;
    protected Action<AbstractGoTween> _onComplete;

    /// <summary>Iterations below zero repeat forever.</summary>
    public float totalDuration { get { return iterations < 0 ? float.PositiveInfinity : duration * iterations; } }

    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete) { _onComplete = onComplete; }

    /// <summary>Starts or resumes the tween; a tween not yet driven by Go is handed to it.</summary>
    public void play()
    {
        if (state == GoTweenState.Destroyed || state == GoTweenState.Complete) return;
        state = GoTweenState.Running;
        Go.addTween(this);
    }

    public void playForward() { play(); }

    public void pause()
    {
        if (state == GoTweenState.Running) state = GoTweenState.Paused;
    }

    public void destroy() { state = GoTweenState.Destroyed; }

    /// <summary>Jumps to the end, applying the final values and the completion handler.</summary>
    public void complete() { goTo(totalDuration); }

    /// <summary>Advances by deltaTime; true once the tween has finished.</summary>
    internal bool update(float deltaTime)
    {
        goTo(totalElapsedTime + deltaTime);
        return state == GoTweenState.Complete || state == GoTweenState.Destroyed;
    }

    /// <summary>Sets the tween to the given time from its start.</summary>
    public void goTo(float time)
    {
        if (state == GoTweenState.Destroyed || state == GoTweenState.Complete) return;
        totalElapsedTime = Math.Min(Math.Max(time, 0f), totalDuration);
        if (!apply(totalElapsedTime))
        {
            state = GoTweenState.Destroyed;
            return;
        }
        if (totalElapsedTime >= totalDuration)
        {
            state = GoTweenState.Complete;
            _onComplete?.Invoke(this);
        }
    }

    /// <summary>Applies the values at the given time; false when the target is gone.</summary>
    protected abstract bool apply(float time);
}
