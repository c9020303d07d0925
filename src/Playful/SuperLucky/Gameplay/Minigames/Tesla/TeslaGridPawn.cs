using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Telemetry;
using Playful.Unity;
using Playful.Unity.Animation;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Minigames.Tesla
{
    /// <summary>
    /// A sliding piece. A swipe sends it along the matching spline to the furthest free node, and
    /// its own obstruction keeps it holding a node.
    /// </summary>
    [RequireComponent(typeof(TeslaObstruction))]
    [RequireComponent(typeof(PlayfulSplineAnimator))]
    public class TeslaGridPawn : Element
    {
        [SerializeField][FormerlySerializedAs("MyGrid")] 
        private TeslaGrid _myGrid;
        [SerializeField][FormerlySerializedAs("MyNode")] 
        private TeslaGridNode _myNode;
        [SerializeField][FormerlySerializedAs("MySpline")] 
        private Spline _mySpline;
        
        private PlayfulSplineAnimator _splineAnimator;
        
        private bool _isTraveling = false; 
        private TeslaObstruction _obstructor;
        private Animator _pawnAnimator;
        private const string _isTravelingAnimatorBool = "isTraveling";
        private const string _isOnGoalAnimatorBool = "isOnGoal";
        private LoopingEffect _slidingEffect;

        [SerializeField] private bool _canSatisfyGoal = true;
        [Header("Sfx events")]
        private const string _pawnSlideLooping   = "Fh_Puzzle_Pawn_Slide_Loop_Play";
        private const string _pawnSlideLoopEnd   = "Fh_Puzzle_Pawn_Slide_Loop_Stop";
        private const string _pawnStoppedOnWrongNode = "Fh_Puzzle_Pawn_Stop_Node_False";
        private const string _pawnStoppedOnRightNode = "Fh_Puzzle_Pawn_Stop_Node_True";

        private void Start()
        {
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
            _splineAnimator = GetComponent<PlayfulSplineAnimator>();
            _splineAnimator.SetFollowSpline(_mySpline);
            _obstructor = GetComponent<TeslaObstruction>();
            _pawnAnimator = GetComponentInChildren<Animator>();
            _slidingEffect = LoopingEffect.Create(_pawnSlideLooping, transform);
            if (_myNode != null)
            {
                _myNode.AddNodeObstructor(_obstructor);
            }
        }

        public void SwitchSplineToMatchDirection(TeslaGrid.CompassDirection newDirection)
        {
            //Determines which spline to use based on the provided direction
            if (newDirection == TeslaGrid.CompassDirection.North
            || newDirection == TeslaGrid.CompassDirection.South)
            {
                // Picks the spline for the swipe's axis on the current node; it may be null when
                // that axis has no spline.
                if (_mySpline == null || !_mySpline.Equals(_myNode.NorthSouthSpline))
                {
                    _mySpline = _myNode.NorthSouthSpline;
                }
            }
            else if (newDirection == TeslaGrid.CompassDirection.East
            || newDirection == TeslaGrid.CompassDirection.West)
            {
                if (_mySpline == null || !_mySpline.Equals(_myNode.EastWestSpline))
                {
                    _mySpline = _myNode.EastWestSpline;
                }
            }
            _splineAnimator.SetFollowSpline(_mySpline);
        }
        
        //Event handler when swipe interaction happens
        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            // Once the grid is complete every pawn ignores swipes.
            if (_myGrid.IsComplete()) return;
            if (!_isTraveling)
            {
                //Find the grid direction closest to the swipe
                TeslaGrid.CompassDirection newDir = _myGrid.FindClosestDirection(e.Direction);
                //Switch the spline to the right one to include the direction we're travelling
                SwitchSplineToMatchDirection(newDir);
                //Find where the swipe is going to take us in our grid based on that
                TeslaGridNode nextNode = _myGrid.FindDestinationOfSwipe(e, _myNode);
                
                //If the swiped-to node is null, or if there's no spline to traverse
                if (nextNode == null || _mySpline == null)
                {
                    return;
                }

                // The goal is unmarked before the pawn leaves; this happens even when the
                // destination is the same node.
                if (_myNode.IsGoalNode && _canSatisfyGoal)
                {
                    _myNode.IsSatisfied = false;
                    _myNode.UpdateGoalNodeMaterial();
                }
                
                //Take input regardless of whether we can start walking.
                e.Accept();
                
                TelemetryClientWrapper.ObjectInteractionEvent interactionEvent = new TelemetryClientWrapper.ObjectInteractionEvent();
                string parentName = transform.parent != null ? transform.parent.name : "No parent"; 
                interactionEvent.SetValues("Tailswipe Interaction: ", "GO: "+ gameObject.name + "Parent GO: " + parentName);
                TelemetryClientWrapper.FireEvent(interactionEvent);
                
                //Free up node from being obstructed so that we can get to that resting point
                _myNode.RemoveNodeObstructor(_obstructor);
                
                //Set the end spline param so that the animator lets us go to it and start following it
                _splineAnimator.EndParam =
                    _mySpline.GetClosestPointParam(nextNode.transform.position, 10, 0f, 1f, .01f);
                _splineAnimator.StartFollowingSpline(_mySpline, true);
                _isTraveling = true;
                
                if (_pawnAnimator != null)
                {
                    _pawnAnimator.SetBool(_isTravelingAnimatorBool, _isTraveling);
                }
                
                _slidingEffect.Play();
                
                //New node is obstructed now, set that so that other pawns can't take that node while we're on our way to it
                nextNode.AddNodeObstructor(_obstructor);
                _myNode = nextNode;
            }
            
        }

        private void Update()
        {
            //check for if we're arriving to the node
            if (_isTraveling)
            {
                // Arrival is taken from the animator reaching EndParam, checked once a frame.
                if (_splineAnimator.ReachedEnd)
                {
                    _isTraveling = false;
                    if (_pawnAnimator != null)
                    {
                        _pawnAnimator.SetBool(_isTravelingAnimatorBool, _isTraveling);
                        if (_myNode != null)
                        {
                            _pawnAnimator.SetBool(_isOnGoalAnimatorBool, _myNode.IsGoalNode);
                        }
                    }
                    
                    _slidingEffect.Stop(0);
                    
                    EffectUtil.PlayEffect(this, _pawnSlideLoopEnd);
                    
                    //Stuff to do if you reach a node:
                    if (_myNode != null)
                    {
                        
                        string endingClip = _myNode.IsGoalNode && _canSatisfyGoal ? _pawnStoppedOnRightNode : _pawnStoppedOnWrongNode;
                        
                        EffectUtil.PlayEffect(this, endingClip);
                        
                        //Satisfy a goal node if you reach one
                        if (_myNode.IsGoalNode && _canSatisfyGoal)
                        {
                            _myNode.IsSatisfied = true;
                            _myNode.UpdateGoalNodeMaterial(); 
                        }
                        
                        //Check state of the grid every time you stop at a node 
                        _myGrid.CheckComplete();
                    }
                }
            }
        }
    }
}
