/*
 * Moves one or more platforms around a closed loop of nodes at constant speed, each offset in time
 * or distance along the loop. Start measures every segment, including the one from the last node
 * back to the first, and stores each as a fraction of the loop length, along with the lap time.
 * SetSimulationTime maps a time to a loop fraction for each platform and places it on the matching
 * segment. Update drives this from the clock continuously; when ClockTriggered is set, each major
 * tick instead tweens the simulated time to the next node.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class PlatformNodeFollowing : ClockworkReceiver
{
    /// <summary>
    /// Per-platform settings. Offset is seconds ahead on the loop, or distance when
    /// OffsetIsDistance is set; LastTargetNode tracks the node being approached so arrival effects
    /// fire once per segment.
    /// </summary>
    [Serializable]
    public class PlatformInfo
    {
        public Transform ToMove;
        public float Offset;
        public bool OffsetIsDistance;
        [NonSerialized]
        public Transform LastTargetNode;
    }

    public List<Transform> ToFollow = new List<Transform>();
    public List<PlatformInfo> ToMove = new List<PlatformInfo>();

    public float Speed = 4f;
    public float TweenDuration = 0.5f;
    public bool FollowRotation;
    public bool ClockTriggered;

    private float _spawnTime;
    private float _duration;
    private float _totalDistance;
    private int _currentNode;

    /// <summary>
    /// One segment: its length as a fraction of the loop, and the node it starts from.
    /// </summary>
    private class NodeRatio
    {
        public float Ratio;
        public Transform StartAnchor;
    }

    private List<NodeRatio> _nodeRatios = new List<NodeRatio>();
    private GenericTween.TweenInstance _platformTween;

    /// <summary>
    /// Cancels any running tween and eases the simulated time from fromTime to toTime, both
    /// measured from spawn, over duration seconds, bracketed by begin and end movement events.
    /// </summary>
    void TweenSimulation(float fromTime, float toTime, float duration)
    {
        if (_platformTween != null)
        {
            _platformTween.IsCanceled = true;
        }
        _platformTween = GenericTween.Create(this, (t)=>
        {
            SetSimulationTime(Mathf.Lerp(fromTime, toTime, t) + _spawnTime);
        }, duration);
        _platformTween.ProgressConverter = HelperFunctions.CalculateSineLerpProgress;
        
        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovement));
        HelperFunctions.DelayAction(this, ()=> { Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement)); }, duration);
    }

    protected override void Start()
    {
        base.Start();

        _spawnTime = Time.time;

        // Example: nodes at (0,0,0), (3,0,0) and (3,4,0) give segments 3, 4 and 5 (the closing
        // one), a total of 12 and ratios 0.25, 0.333 and 0.417; at Speed 4 a lap takes 3 s.
        for (int i = 0; i < ToFollow.Count; i++)
        {
            Transform start = ToFollow[i];
            int nextIndex = i + 1;
            if (nextIndex >= ToFollow.Count)
            {
                nextIndex = 0;
            }

            Transform next = ToFollow[nextIndex];
            float distance = (next.position - start.position).magnitude;
            NodeRatio ratio = new NodeRatio
            {
                Ratio = distance,
                StartAnchor = start
            };
            _nodeRatios.Add(ratio);
            _totalDistance += ratio.Ratio;
        }

        for (int i = 0; i < _nodeRatios.Count; i++)
        {
            _nodeRatios[i].Ratio /= _totalDistance;
        };

        // Seconds per lap at Speed units per second.
        _duration = _totalDistance/Speed;
    }

	protected void SetSimulationTime(float time)
    {
        for (int i = 0; i < ToMove.Count; i++)
        {
            PlatformInfo info = ToMove[i];
            if (info.ToMove == null)
            {
                continue;
            }

            float offset = info.Offset;
            if (info.OffsetIsDistance)
            {
                // Distance offsets are converted into seconds using Speed.
                offset /= Speed;
            }
            // Only the fractional part of the lap count is kept, giving the position around the
            // loop.
            float currentTime = (time + offset - _spawnTime) / _duration;
            currentTime -= (float) Math.Truncate(currentTime);

            float accumRatio = 0f;
            // Walks the cumulative ratios to find the segment holding the position; with the
            // ratios above, 0.4 falls in the second segment at (0.4 - 0.25) / 0.333 = 0.45 along
            // it.
            for (int r = 0; r < _nodeRatios.Count; r++)
            {
                NodeRatio nodeRatio = _nodeRatios[r];
                float nextAccumRatio = accumRatio + nodeRatio.Ratio;
                if (currentTime < nextAccumRatio)
                {
                    int currentTarget = r + 1;
                    if (currentTarget >= _nodeRatios.Count)
                    {
                        currentTarget = 0;
                    }

                    float lerp = (currentTime - accumRatio) / nodeRatio.Ratio;

                    NodeRatio target = _nodeRatios[currentTarget];
                    Vector3 start = nodeRatio.StartAnchor.position;
                    Vector3 end = target.StartAnchor.position;

                    // A node's effect plays once, when a platform starts heading to it, and only
                    // if that platform should visually simulate.
                    if (target.StartAnchor != info.LastTargetNode)
                    {
                        info.LastTargetNode = target.StartAnchor;

                        if (info.ToMove.ShouldVisuallySimulate())
                        {
                            EffectForNodeFollowingPlatform effect = target.StartAnchor.GetComponent<EffectForNodeFollowingPlatform>();

                            if (effect != null)
                            {
                                EffectUtil.PlayEffect(info.ToMove, effect.EffectToPlay);
                            }
                        }
                    }

                    info.ToMove.position = Vector3.Lerp(start, end, lerp);

                    if (FollowRotation)
                    {
                        Quaternion startRotation = nodeRatio.StartAnchor.rotation;
                        Quaternion endRotation = target.StartAnchor.rotation;
                        info.ToMove.rotation = Quaternion.Lerp(startRotation, endRotation, lerp);
                    }
                    break;
                }
                else
                {
                    accumRatio = nextAccumRatio;
                }
            }
        }
    }

    void Update()
    {
        if (!ClockTriggered)
        {
            SetSimulationTime(Time.time);
        }
    }

    /// <summary>
    /// Steps one node forward per major tick by converting both nodes' cumulative ratios into
    /// times.
    /// </summary>
    protected override void DoMajorTick()
    {
        if (ClockTriggered)
        {
            int fromNodeIdx = _currentNode;
            int toNodeIdx = _currentNode + 1;
            if (toNodeIdx >= _nodeRatios.Count)
            {
                toNodeIdx = 0;
            }

            float accumRatio = 0f;
            for (int i = 0; i < fromNodeIdx; i++)
            {
                accumRatio += _nodeRatios[i].Ratio;
            }

            float fromTime = accumRatio * _duration;

            accumRatio = 0f;
            for (int i = 0; i < toNodeIdx; i++)
            {
                accumRatio += _nodeRatios[i].Ratio;
            }
            
            float toTime = accumRatio * _duration;
            // Wrapping to node 0 gives a smaller time, so a lap is added to keep moving forward:
            // in the example, from node 2 the range 1.75 s to 0 s becomes 1.75 s to 3 s.
            if (toTime < fromTime)
            {
                toTime += _duration;
            }

            TweenSimulation(fromTime, toTime, TweenDuration);

            _currentNode = toNodeIdx;
        }
    }

    /// <summary>
    /// Draws the loop, including the closing segment, and renames each node Node_1, Node_2 and so
    /// on in list order.
    /// </summary>
    void OnDrawGizmos()
    {
        if (ToFollow.Count < 2)
        {
            return;
        }

        Gizmos.color = Color.blue;

        for (int i = 0; i < ToFollow.Count; i++)
        {
            int nextIndex  = i + 1;
            if (nextIndex >= ToFollow.Count)
            {
                nextIndex = 0;
            }
            
            Transform start = ToFollow[i];
            Transform end = ToFollow[nextIndex];

            if (start == null)
            {
                continue;
            }
            string ideal = "Node_" + (i + 1);
            if (start.name != ideal)
            {
                start.name = ideal;
            }

            if (end == null)
            {
                continue;
            }
            Gizmos.DrawLine(start.position, end.position);
        }
    }
}
