/*
 * A node in a four-way grid that holds links to its north, south, east and west neighbors, the
 * splines that run through it, a list of obstructors, and its goal state and look. Most neighbor
 * access goes through one shared selector: a caller sets NeighborDir and then reads or writes
 * NextNeighborInDirection, so every walk along a chain leaves NeighborDir changed on each node it
 * visits. Edge edits keep links two-way by also changing the neighbor's opposite link, which
 * FlipDirection finds. The editor methods add or remove nodes and update the grid's AllNodes and
 * Goals lists.
 */
using System.Collections.Generic;
using Playful.SuperLucky.Interactions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Minigames.Tesla
{
    public class TeslaGridNode : MonoBehaviour
    {
        public TeslaGrid MyGrid;
        
        [SerializeField][FormerlySerializedAs("NodePrefab")] 
        private GameObject _nodePrefab;

        //References to this node's neighbors
        public TeslaGridNode NorthNeighbor;
        public TeslaGridNode SouthNeighbor;
        public TeslaGridNode EastNeighbor;
        public TeslaGridNode WestNeighbor;
        
        //References to splines included in this node
        public Spline NorthSouthSpline;
        public Spline EastWestSpline;
        
        /// <summary>
        /// Selector for NextNeighborInDirection. Traversals overwrite it, so set it right before
        /// each read or write of that property.
        /// </summary>
        public TeslaGrid.CompassDirection NeighborDir;

        //These materials determine the node's look depending on its goal state
        [SerializeField]
        private Material _normalNodeMaterial;
        [SerializeField]
        private Material _goalNodeMaterial;
        [SerializeField]
        private Material _satisfiedGoalNodeMaterial;
        
        [HideInInspector]
        public bool IsGoalNode;
        [HideInInspector]
        public bool IsSatisfied;
        
        [SerializeField]
        private List<TeslaObstruction> _nodeObstructors = new List<TeslaObstruction>();
        /// <summary>
        /// World-space spacing between neighboring nodes. Only AddNewNodeAsNeighbor uses it, to
        /// place a new node.
        /// </summary>
        public float _neighborDistance = 5f;

        /// <summary>
        /// True while at least one obstructor is registered. TeslaGrid's swipe pathing stops on the
        /// node before an obstructed one.
        /// </summary>
        public bool Obstructed
        {
            get
            {
                if (_nodeObstructors.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }
        
        public void AddNodeObstructor(TeslaObstruction obstructor)
        {
            // Because duplicates are refused, one RemoveNodeObstructor call clears an obstructor
            // however many times it was added.
            if (!_nodeObstructors.Contains(obstructor))
            {
                _nodeObstructors.Add(obstructor); 
            }
        }
        
        public void RemoveNodeObstructor(TeslaObstruction obstructor)
        {
            _nodeObstructors.Remove(obstructor);
        }

        public void ToggleGoalNode()
        {
            Material currMaterial = HelperFunctions.FindComponentInChildren<MeshRenderer>(this).sharedMaterial;
            // If the child renderer has no material, the goal flag is left unchanged, but the
            // Goals list below is still updated from the current flag.
            if (currMaterial != null)
            {
                IsGoalNode = !IsGoalNode;
                //Set the material according to whether this is now a goal node
                currMaterial = IsGoalNode ? _goalNodeMaterial : _normalNodeMaterial;
                HelperFunctions.FindComponentInChildren<MeshRenderer>(this).sharedMaterial = currMaterial;
            }

            // Goals membership follows the flag after the toggle, and TeslaGrid.CheckComplete
            // reads this list.
            if (IsGoalNode)
            {
                MyGrid.Goals.Add(this);
            }
            else
            {
                MyGrid.Goals.Remove(this);
            }
        }

        public void UpdateGoalNodeMaterial()
        {
            // Only goal nodes change look here. A plain node keeps its material whatever
            // IsSatisfied holds.
            if (IsGoalNode)
            {
                HelperFunctions.FindComponentInChildren<MeshRenderer>(this).sharedMaterial =
                    IsSatisfied ? _satisfiedGoalNodeMaterial : _goalNodeMaterial;
            }
        }
        
        private TeslaGrid.CompassDirection FlipDirection(TeslaGrid.CompassDirection dir)
        {
            // This relies on the enum order North=0, South=1, East=2, West=3. Even values step up
            // and odd ones step down, which pairs North with South and East with West. Reordering
            // the enum breaks every two-way edge edit.
            if ((int) dir % 2 == 0)
            {
                dir += 1;
            }
            else
            {
                dir -= 1;
            }

            return dir;
        }
        
        //What is my neighbor in a certain direction?
        public TeslaGridNode NextNeighborInDirection
        {
            get
            {
                if (NeighborDir == TeslaGrid.CompassDirection.North)
                {
                    return NorthNeighbor;
                }
                if (NeighborDir == TeslaGrid.CompassDirection.South)
                {
                    return SouthNeighbor;
                }
                if (NeighborDir == TeslaGrid.CompassDirection.East)
                {
                    return EastNeighbor;
                }
                // Any value outside the four named directions gives null.
                return NeighborDir == TeslaGrid.CompassDirection.West ? WestNeighbor : null;
            }
            set
            {
                //Assigns the node being set for a certain direction to that ref
                if (NeighborDir == TeslaGrid.CompassDirection.North)
                {
                    NorthNeighbor = value;
                }
                else if (NeighborDir == TeslaGrid.CompassDirection.South)
                {
                    SouthNeighbor = value;
                }
                else if (NeighborDir == TeslaGrid.CompassDirection.East)
                {
                    EastNeighbor = value;
                }
                else if (NeighborDir == TeslaGrid.CompassDirection.West)
                {
                    WestNeighbor = value;
                }
            }
        }

        //Break the edge between self and your neighbor in a direction - set the edge in directly opposing direction to null too 
        private void BreakEdgeInDirection(TeslaGrid.CompassDirection dir)
        {
            //Get a ref to the right neighbor based on the direction
            NeighborDir = dir;
            
            TeslaGrid.CompassDirection flippedDir = FlipDirection(dir);

            //Break that edge in the flipped direction on the neighbor node, set it to null
            if (NextNeighborInDirection != null)
            {
                // Example: breaking North on node A with north neighbor B first sets B's selector
                // to South and clears B's South link, then clears A's North link. A's link has to
                // be cleared last because B is reached through it.
                NextNeighborInDirection.NeighborDir = flippedDir;
                NextNeighborInDirection.NextNeighborInDirection = null;
                NextNeighborInDirection = null;
            }
        }
        
        public void ChangeNeighborInDirection(TeslaGridNode newNeighbor, TeslaGrid.CompassDirection dir)
        {
            NeighborDir = dir;
            TeslaGrid.CompassDirection flippedDir = FlipDirection(dir);

            // Example A.ChangeNeighborInDirection(B, North): B drops its old south link and that
            // node's link back, A drops its old north link, then B.South becomes A and A.North
            // becomes B. Passing null only breaks A's edge.
            if (newNeighbor != null)
            {
                newNeighbor.BreakEdgeInDirection(flippedDir);
            }

            BreakEdgeInDirection(dir);

            if (newNeighbor != null)
            {
                // newNeighbor's selector still holds the flipped direction set by its own
                // BreakEdgeInDirection call, so this writes its back link.
                newNeighbor.NextNeighborInDirection = this;
            }
            NextNeighborInDirection = newNeighbor;
        }

        private void RemoveLinks()
        {
            // All four edges are broken, but the nodes on either side are not joined to each
            // other, so a chain that ran through this node is split in two.
            ChangeNeighborInDirection(null, TeslaGrid.CompassDirection.North);
            ChangeNeighborInDirection(null, TeslaGrid.CompassDirection.South);
            ChangeNeighborInDirection(null, TeslaGrid.CompassDirection.East);
            ChangeNeighborInDirection(null, TeslaGrid.CompassDirection.West);
        }
        
        //For assigning the name of the new object based on how many nodes are in that direction
        private int GetNumberOfNodesInDirection(TeslaGridNode curr, TeslaGrid.CompassDirection dir)
        {
            // Counts the nodes beyond curr, not curr itself: 0 when there is no neighbor, 2 for
            // curr, B, C. Recursion depth equals the chain length, and dir is left set on every
            // visited node.
            curr.NeighborDir = dir;
            TeslaGridNode next = curr.NextNeighborInDirection; 
            if (next != null)
            {
                return 1 + GetNumberOfNodesInDirection(next, dir);
            }

            return 0;
        }

        //The following functions are involved in node editing:
        
        //Called from Editor in button press
        public void RemoveMeFromGrid()
        {
            //Remove the links to all my neighbors
            MyGrid.AllNodes.Remove(this);
            MyGrid.Goals.Remove(this);
            
            // Unlinking comes after the list removals and before DestroyImmediate, which removes
            // the object at once, so nothing should use this node after the call.
            RemoveLinks();
            DestroyImmediate(gameObject);
        }

        //Given the original node instance, can find the end of the recursion in a given direction
        private TeslaGridNode GetLastNodeInDirection(TeslaGridNode curr, TeslaGrid.CompassDirection dir)
        {
            // Only this node's selector is set here, while the walk reads each curr's own
            // selector. It therefore depends on GetNumberOfNodesInDirection having just set dir
            // along the same chain, as AddNewNodeAsNeighbor does, so keep that call first.
            NeighborDir = dir;
            TeslaGridNode next = curr.NextNeighborInDirection; 
            if (next != null)
            {
                return GetLastNodeInDirection(next, dir);
            }

            return curr;
        }

        //Called from Editor in button press
        public void AddNewNodeAsNeighbor(TeslaGrid.CompassDirection dir)
        {
            Vector3 direction;
            //find the direction to point the node based on which button was pushed in the editor
            GameObject node = Instantiate(_nodePrefab, transform.parent);
            TeslaGridNode newNode = node.GetComponent<TeslaGridNode>();
            // These world vectors are the grid fields that TeslaGrid.Start derives from its
            // transform.
            if (dir == TeslaGrid.CompassDirection.North)
            {
                direction = MyGrid.North;
            }
            else if (dir == TeslaGrid.CompassDirection.South)
            {
                direction = MyGrid.South;
            }
            else if(dir == TeslaGrid.CompassDirection.East)
            {
                direction = MyGrid.East;
            }
            else
            {
                direction = MyGrid.West;
            }

            Vector3 currPos = transform.position;
            // Places the node one spacing past the current chain end. With two nodes already north
            // of this node and spacing 5, it lands 15 units north.
            Vector3 newPosition = currPos + direction * (_neighborDistance * 
                                                         (GetNumberOfNodesInDirection(this, dir) +
                                                          1));
            node.transform.position = newPosition;
            newNode.MyGrid = MyGrid; 
            // Copying the prefab reference lets the new node add neighbors of its own.
            newNode._nodePrefab = _nodePrefab;
            //Add to the AllNodes list
            MyGrid.AllNodes.Add(newNode);
        
            TeslaGridNode lastNode = 
                GetLastNodeInDirection(this, dir);
            // The new node is linked to the end of the chain, matching its position, not to this
            // node.
            lastNode.ChangeNeighborInDirection(newNode, dir);
            // The number is the AllNodes count after the add, not a unique id.
            newNode.name = "TeslaGridNode" + MyGrid.AllNodes.Count;
        }

        private void OnDrawGizmos()
        {
            // Each link is drawn 0.2 units above both node positions. A two-way link is drawn
            // twice, once from each end.
            float lineHeight = .2f;
            Vector3 position = transform.position;
            Vector3 spacing = new Vector3(0, lineHeight, 0);
            Gizmos.color = Color.blue;
            if (NorthNeighbor != null)
            {
                Gizmos.DrawLine(position + spacing, NorthNeighbor.transform.position + spacing);
            }
            if (SouthNeighbor != null)
            {
                Gizmos.DrawLine(position + spacing, SouthNeighbor.transform.position + spacing);
            }
            if (EastNeighbor != null)
            {
                Gizmos.DrawLine(position + spacing, EastNeighbor.transform.position + spacing);
            }
            if (WestNeighbor != null)
            {
                Gizmos.DrawLine(position + spacing, WestNeighbor.transform.position + spacing);
            }
        }

    }
}
