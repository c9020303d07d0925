using System.Collections.Generic;
using Playful.SuperLucky.Interactions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Minigames.Tesla
{
    /// <summary>
    /// Owns the grid's nodes, goals and the shared splines that pieces slide along, maps swipes
    /// onto compass directions and reports completion once.
    /// </summary>
    public class TeslaGrid : MonoBehaviour
    {
        /// <summary>
        /// The order matters: FlipDirection in TeslaGridNode pairs North with South and East with
        /// West by toggling the lowest bit of the value.
        /// </summary>
        public enum CompassDirection
        {
            North,
            South,
            East,
            West
        }

        [SerializeField][FormerlySerializedAs("SplinePrefab")] 
        private GameObject _splinePrefab;
        
        //Contains a list of references to all the nodes in the Grid
        public List<TeslaGridNode> AllNodes;

        //you can't extend unity vectors, so to be able to calculate distance in the right direction, we're assigning
        //them in world space to these
        public Vector3 North;
        /// <summary>
        /// These world-space axes are set in Start, so swipe mapping and new-node placement read
        /// zero vectors before Start runs.
        /// </summary>
        public Vector3 South;
        public Vector3 East;
        public Vector3 West;

        [HideInInspector]
        public List<TeslaGridNode> Goals = new List<TeslaGridNode>();
        
        /// <summary>
        /// Latches true once every goal is met, so the completion trigger fires only once even
        /// though CheckComplete runs after every stop.
        /// </summary>
        private bool _hasCompletedGoal;
        
        [SerializeField]
        private string _completionTrigger; 

	    // Use this for initialization
        public void Start()
        {
            // Splines are generated before the direction vectors are assigned; spline building
            // walks neighbor links only, so it does not need them.
            GenerateSplinesForGrid();
            
            // Grid North is local -X and East is local +Z, so rotating the grid transform rotates
            // every compass direction with it.
            North = transform.right * -1;
            South = transform.right;
            East = transform.forward; 
            West = transform.forward * -1;
        }

        public bool IsComplete()
        {
            return _hasCompletedGoal;
        }
        
        /// <summary>
        /// A goal list that is empty, or holds only null or non-goal entries, counts as complete on
        /// the first call.
        /// </summary>
        public bool CheckComplete()
        {
            //Returns TRUE if ALL goal nodes are satisfied
            for (int i = 0; i < Goals.Count; i++)
            {
                if (Goals[i] != null && Goals[i].IsGoalNode && !Goals[i].IsSatisfied)
                {
                    return false;
                }
            }
            // Checked before the latch is set so the trigger is sent exactly once, on the first
            // call that finds every goal satisfied.
            if (!_hasCompletedGoal)
            {
                Playful.Unity.Events.SharedTrigger.Send(this, _completionTrigger, gameObject);
            }
            _hasCompletedGoal = true;
            return true;
        }

        private void GenerateSplinesForGrid()
        {
            UnityEngine.Debug.Log(gameObject.name);
            
            //For each node:
            for (int i = 0; i < AllNodes.Count; i++)
            {
                TeslaGridNode node = AllNodes[i];
                
                // Each node gets a north/south and an east/west spline; nodes already covered by
                // an earlier row or column return early, so each line of nodes gets a single
                // spline.
                CreateDirectionalSplineFromNode(node, true);
                CreateDirectionalSplineFromNode(node, false);
            }
        }
        //Take one node and attempt to make a spline. Node knows which neighbor is north south or east west, so you
        //find out which direction you want, and you provide it.
        private void CreateDirectionalSplineFromNode(TeslaGridNode node, bool isNorthSouth)
        {
            Spline attemptedSpline;
            TeslaGridNode deadEndConnection;
            TeslaGridNode headOfSpline;
            
            //Set the spline from the node we're on in that direction. If the node doesn't already have a spline, instantiate it and set it as that.
            attemptedSpline = isNorthSouth ? node.NorthSouthSpline : node.EastWestSpline;
            //Start at dead end 
            deadEndConnection = isNorthSouth ? node.SouthNeighbor : node.WestNeighbor;
            // A node with no neighbor on either side of an axis gets no spline on that axis, and a
            // pawn there cannot travel that way.
            headOfSpline = isNorthSouth ? node.NorthNeighbor : node.EastNeighbor;
            
            //If you're looking at a valid and existing node in this direction
            if ((deadEndConnection != null||headOfSpline != null))
            {
                //set the attempted spline if the node has one - if it doesn't then make it
                if (attemptedSpline == null)
                {
                    // The spline mesh has to reference the new spline, or the track has nothing to
                    // build its mesh from.
                    attemptedSpline = Instantiate(_splinePrefab, transform).GetComponent<Spline>();
                    attemptedSpline.GetComponent<SplineMesh>().spline = attemptedSpline;
                    //set the node's spline in the created spline to this new spline
                    if (isNorthSouth)
                    {
                        node.NorthSouthSpline = attemptedSpline;
                    }
                    else
                    {
                        node.EastWestSpline = attemptedSpline;
                    }
                }
                else
                {
                    // A spline here means an earlier node in the same line already built the whole
                    // line, so building it again would add duplicates.
                    return;
                }
                
                //check for all nodes in that direction
                CompassDirection directionToCheck = isNorthSouth ? CompassDirection.South
                    : CompassDirection.West;
                // Nodes are added in order from the far south/west end, then this node, then
                // toward north/east. With A-B-C north of S: S, this, A, B, C.
                RecursiveAddToSpline(deadEndConnection,attemptedSpline, directionToCheck);
                
                //once you reach the dead end, add this node as the first node 
                attemptedSpline.AddSplineNode(node.gameObject);
                //add all the nodes in the opposite direction 
                CompassDirection opposingDirectionToCheck = isNorthSouth ? CompassDirection.North
                    : CompassDirection.East;
                RecursiveAddToSpline(headOfSpline,attemptedSpline, opposingDirectionToCheck);

                attemptedSpline.UpdateSpline();
            } 
        }

        /// <summary>
        /// Claims every node it reaches for the spline. South/West adds nodes after recursing so
        /// the far end comes first; North/East adds before recursing so nodes keep their
        /// near-to-far order.
        /// </summary>
        private void RecursiveAddToSpline(TeslaGridNode curr, Spline spline, CompassDirection dir)
        {
            if (curr != null)
            {
                //If the direction is going to recursively check down the spline in the correct direction
                if (dir == CompassDirection.North || dir == CompassDirection.South)
                {
                    curr.NorthSouthSpline = spline;
                }
                else
                {
                    curr.EastWestSpline = spline;
                }

                //if we're checking along south/west directions
                if (dir == CompassDirection.South || dir == CompassDirection.West)
                {
                    //mark that we're going down the neighbor dictionary, then recursively go through the nodes
                    curr.NeighborDir = dir;
                    TeslaGridNode nextNeighbor = curr.NextNeighborInDirection;
                    if (nextNeighbor != null)
                    {
                        RecursiveAddToSpline(nextNeighbor, spline, dir);
                    }
                    //when you hit the end of the recursion, add the nodes to the spline
                    
                    spline.AddSplineNode(curr.gameObject);
                }
                //if we're checking along north/east directions
                else
                {
                    //when you hit the first node of the spline, come back up through the nodes and add them
                    spline.AddSplineNode(curr.gameObject);
                    //mark that we're going down the neighbor dictionary, then recursively go through the nodes
                    curr.NeighborDir = dir;
                    TeslaGridNode nextNeighbor = curr.NextNeighborInDirection;
                    if (nextNeighbor != null)
                    {
                        RecursiveAddToSpline(nextNeighbor, spline, dir);
                    }
                }

            }
        }
        
        public TeslaGridNode FindDestinationOfSwipe(SwipeInteractionEvent swipe, TeslaGridNode pawnNode)
        {
            //find the direction of the input to match it to our node's neighbor directions
            CompassDirection closestDir = FindClosestDirection(swipe.Direction);
            //find where the pawn should go when we're swiping in that direction
            TeslaGridNode destination = FindDestinationNodeInDirection(pawnNode, closestDir);
            return destination;
        }

        //Given the current node and a direction, checks the next nodes in that direction recursively until
        //you run into an obstruction or hit the end
        private TeslaGridNode FindDestinationNodeInDirection(TeslaGridNode curr, CompassDirection dir)
        {
            // NeighborDir is shared state on the node, so it must be set right before
            // NextNeighborInDirection is read.
            curr.NeighborDir = dir;
            TeslaGridNode next = curr.NextNeighborInDirection; 
            // The pawn stops on the last free node; when the first neighbor is blocked or missing
            // it returns the start node itself, so the result is never null for a non-null start.
            if (next != null && !next.Obstructed)
            {
                return FindDestinationNodeInDirection(next, dir);
            }

            return curr;
        }

        /// <summary>
        /// Picks the axis with the largest positive dot product. A zero or perpendicular input
        /// leaves the default North, and ties go to the earlier check.
        /// </summary>
        public CompassDirection FindClosestDirection(Vector3 dir)
        {
            CompassDirection closest = CompassDirection.North;

            float d = 0;
            float dirNorth = Vector3.Dot(dir, North);
            float dirSouth = Vector3.Dot(dir, South);
            float dirEast = Vector3.Dot(dir, East);
            float dirWest = Vector3.Dot(dir, West);
            
            if (dirNorth > d)
            {
                closest = CompassDirection.North;
                d = dirNorth;
            }
            if (dirSouth > d)
            {
                closest = CompassDirection.South;
                d = dirSouth;
            }
            if (dirEast > d)
            {
                closest = CompassDirection.East;
                d = dirEast;
            }
            if (dirWest > d)
            {
                closest = CompassDirection.West;
                d = dirWest;
            }

            return closest;
        }

        private void OnDrawGizmos()
        {
            //draw lines for the grid directions when you're editing the grid
            //-------------------------------------------
            float gizmoRange = 15f;
            Vector3 position = transform.position;
            Gizmos.color = Color.red;
            // The gizmo lines use world X/Z, not the rotated compass vectors, so they only line up
            // with the grid while it is unrotated.
            Gizmos.DrawLine(position, position + new Vector3(-1f*gizmoRange, 0, 0));
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(position, position+new Vector3(gizmoRange, 0, 0));
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(position, position+(new Vector3(0,0,gizmoRange)));
            Gizmos.color = Color.green;
            Gizmos.DrawLine(position, position+ new Vector3(0,0,-1f*gizmoRange));
        }
    }
}
