/*
 * At Start, gives each listed parent one object drawn from a pool through RandomSample, reparents
 * it and centres it on the parent. Each pick is removed from the pool, so no object goes to two
 * parents.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay
{
  public class AssignChildrenRandomly : MonoBehaviour
  {
    [SerializeField]
    private List<GameObject> _childrenToAssign = new List<GameObject>();
    [SerializeField]
    private List<GameObject> _parents = new List<GameObject>();

    private void Start()
    {
      for (int index = 0; index < this._parents.Count; ++index)
      {
        GameObject child = HelperFunctions.RandomSample<GameObject>(this._childrenToAssign);
        this._childrenToAssign.Remove(child);
        child.transform.parent = this._parents[index].transform;
        child.transform.localPosition = Vector3.zero;
      }
    }
  }
}
