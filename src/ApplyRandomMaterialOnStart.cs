/*
 * On start, picks one source material at random and copies its "_Color" onto every per-object
 * material instance of this object's renderer, which MaterialInstanceController supplies. It does
 * nothing if no source materials are set or the object has no renderer.
 */
using Playful.SuperLucky.Utilities;
using UnityEngine;

/// <summary>
/// On start, sets the query's material's color to one of the given colors at random.
/// </summary>
public class ApplyRandomMaterialOnStart : MonoBehaviour
{
    [SerializeField]
    private Material[] materials;

    private Renderer _renderer;

    private MaterialInstanceController _controller;

    void Start()
    {
        if (materials.Length == 0)
        {
            return;
        }

        _renderer = GetComponent<Renderer>();
        if (_renderer == null)
        {
            return;
        }


        _controller = MaterialInstanceController.EnsureController(_renderer);

        Material[] instances = _controller.RequestInstancedMaterials(this);
        
        // The integer overload of Random.Range excludes its maximum, so with 3 materials the index
        // is 0, 1 or 2.
        int randomIndex = Random.Range(0, materials.Length);
        for (int i = 0; i < instances.Length; i++)
        {
            instances[i].SetColor("_Color", materials[randomIndex].GetColor("_Color"));
        }
    }
}
