/*
 * Gives child renderers their own copies of their materials so color and alpha changes never touch
 * the shared assets. InitializeMaterials runs once, cloning each non-null material that passes
 * Filter and writing the clones back into the renderer; Start triggers it, and each setter
 * triggers it if called earlier. FadeAlpha drives SetAlpha through a tween, and Lock reports
 * locked while that tween is unfinished.
 */
using System.Collections.Generic;
using UnityEngine;

public class InstancedMaterials : MonoBehaviour
{
    public const string DefaultColorProperty = "_Color";
    protected GenericTween.TweenInstance _activeTween;
	
    public bool IsTweening
    {
        get
        {
            if (_activeTween != null)
            {
                return !_activeTween.IsComplete;
            }
            return false;
        }
    }
	
    private List<Material> _materialInstances;
    private IObjectLock _lock;

    public IObjectLock Lock => _lock;
    
    private bool IsTweeningLock()
    {
        return IsTweening;
    }
	
    public InstancedMaterials()
    {
        _lock = new ObjectLock.ConditionalLock(IsTweeningLock);
    }
	
    /// <summary>
    /// Override to choose which materials get cloned; materials rejected here stay shared and are
    /// never changed by this component.
    /// </summary>
    protected virtual bool Filter(Material material)
    {
        return material != null;
    }

    /// <summary>
    /// Skips entries that compare equal to null, which includes destroyed materials.
    /// </summary>
    public IEnumerable<Material> Materials
    {
        get
        {
            if (_materialInstances == null)
            {
                InitializeMaterials();
            }
            for (int i = 0; i < _materialInstances.Count; i++)
            {
                Material currentMaterial = _materialInstances[i];
                if (currentMaterial == null)
                {
                    continue;
                }
                yield return currentMaterial;
            }
        }
    }
	
    /// <summary>
    /// Sets colorProperty on every clone that has it; materials lacking the property are left
    /// alone.
    /// </summary>
    public void SetColor(string colorProperty, Color color, bool forceInitialize = false)
    {
        if (_materialInstances == null || forceInitialize)
        {
            InitializeMaterials();
        }
        for (int i = 0; i < _materialInstances.Count; i++)
        {
            Material material = _materialInstances[i];
            if (material == null)
            {
                continue;
            }
            if (material.HasProperty(colorProperty))
            {
                material.SetColor(colorProperty, color);
            }
        }
    }

    /// <summary>
    /// Keeps each clone's RGB and replaces only alpha.
    /// </summary>
    public void SetAlpha(string colorProperty, float alpha)
    {
        if (_materialInstances == null)
        {
            InitializeMaterials();
        }
        for (int i = 0; i < _materialInstances.Count; i++)
        {
            Material material = _materialInstances[i];
            if (material == null)
            {
                continue;
            }
            if (material.HasProperty(colorProperty))
            {
                Color color = material.GetColor(colorProperty);
                color.a = alpha;
                material.SetColor(colorProperty, color);
            }
        }
    }

    public void SetAlpha(float alpha)
    {
        SetAlpha("_Color", alpha);
    }
	
    public void SetColor(Color color)
    {
        SetColor("_Color", color);
    }

    /// <summary>
    /// Cancels any running fade so only one tween writes alpha; fading 1 to 0 gives alpha 0.75 at
    /// progress 0.25.
    /// </summary>
    public void FadeAlpha(string colorProperty, float from, float to, float duration, bool useSystemTime = true)
    {
        if (_activeTween != null)
        {
            _activeTween.IsCanceled = true;
        }
        _activeTween = GenericTween.Create(this, delegate(float t)
        {
            SetAlpha(colorProperty, Mathf.Lerp(from, to, t));
        }, duration, useSystemTime);
    }

    public void FadeAlpha(float from, float to, float duration, bool useSystemTime = true)
    {
        FadeAlpha("_Color", from, to, duration, useSystemTime);
    }

    protected void InitializeMaterials()
    {
        if (_materialInstances != null)
        {
            return;
        }
        _materialInstances = new List<Material>();
        Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>();
        Material mat;
        foreach (Renderer renderer in componentsInChildren)
        {
            // sharedMaterials returns a copy of the array, so the edited array must be assigned
            // back for the clones to take effect.
            Material[] materials = renderer.sharedMaterials;
            for (int materialIndex = 0; materialIndex < materials.Length; materialIndex++)
            {
                mat = materials[materialIndex];
                if (mat == null)
                {
                    continue;
                }
                if (!Filter(mat))
                {
                    continue;
                }
                // Rejected slots keep the original material; only accepted slots are replaced.
                mat = new Material(mat);
                materials[materialIndex] = mat;
                _materialInstances.Add(mat);
            }
            renderer.sharedMaterials = materials;
        }
    }
	
    /// <summary>
    /// Creates the clones at startup so the renderers use their own copies from the start.
    /// </summary>
    private void Start()
    {
        if (_materialInstances == null)
        {
            InitializeMaterials();
        }
    }
}
