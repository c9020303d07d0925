/*
 * After Delay seconds, sets this object's layer, and optionally its direct children's layers, to
 * the layer named by _layer. Start always runs the change once, and OnEnable runs it again when
 * ChangeOnEnable is set. With a zero delay the coroutine finishes at once, so an OnEnable run
 * before the first Start finds the child list still empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allows an object's layer to change after an designated delay
/// </summary>
public class ChangeLayerAfterDelay : MonoBehaviour
{
    public float Delay = 0f;
    public bool ChangeOnEnable = false;
    public bool ChangeChildren = false;

    public string _layer = string.Empty;
    private int layerInt = -1;
    private List<GameObject> _children = new List<GameObject>();

    private void Start()
    {
        foreach (Transform child in transform) // Preparing a list because layer getters can cause problems in-loop
        {
            // Only direct children are gathered, and only once, so deeper descendants and children
            // added later keep their layers.
            _children.Add(child.gameObject);
        }
        StartCoroutine(ChangeLayer());
    }

    private void OnEnable()
    {
        if (ChangeOnEnable)
        {
            StartCoroutine(ChangeLayer());
        }
    }

    IEnumerator ChangeLayer()
    {
        if (Delay > 0f)
        {
            yield return new WaitForSeconds(Delay);
        }
        // NameToLayer returns -1 for a name that is not a defined layer, and then nothing is
        // changed.
        layerInt = LayerMask.NameToLayer(_layer);
        if (layerInt != -1)
        {
            gameObject.layer = layerInt;
            if (ChangeChildren)
            {
                for (int i = 0; i < _children.Count; i++)
                {
                    // Children destroyed since Start are skipped.
                    if (_children[i] != null)
                    {
                        _children[i].layer = layerInt;
                    }
                }
            }
        }
    }
}
