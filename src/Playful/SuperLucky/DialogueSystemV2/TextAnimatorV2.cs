/*
 * Moves TextMesh Pro characters by adding per-character offsets to a copy of the mesh vertices.
 * Calls must come in order: BeginAnimations rebuilds the mesh and copies its vertices, then any
 * number of ApplyAnimation calls add displacements for character ranges, then FinalizeAnimations
 * writes the copy back to the mesh. Animations are found by name in NpcSpeakerRegistry and kept in
 * a local dictionary.
 */
using System.Collections.Generic;
using Playful.SuperLucky.DialogueSystem;
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.DialogueSystemV2
{
    /// <summary>
    /// This class is used to animate text when used in a TMProText component.
    /// </summary>
    public class TextAnimatorV2 : MonoBehaviour
    {
        // Cached vertices for applying multiple animations
        private Vector3[] _finalVertices;

        /// <summary>
        /// Only names that were found are cached. A missing name repeats the registry lookup and
        /// the error log on every call.
        /// </summary>
        private Dictionary<string, TextAnimation> _cachedTextAnimations = new Dictionary<string, TextAnimation>();

        public void BeginAnimations(TMP_Text textMesh)
        {
            if (textMesh.mesh == null)
            {
                return;
            }

            textMesh.ForceMeshUpdate(true);
            // The clone starts from the unanimated vertex positions, so offsets from several
            // ApplyAnimation calls add up on it, not on the live mesh.
            _finalVertices = (Vector3[])textMesh.mesh.vertices.Clone();
        }

        public void FinalizeAnimations(TMP_Text textMesh)
        {
            if (textMesh.mesh == null)
            {
                return;
            }

            textMesh.mesh.vertices = _finalVertices;
            // The buffer from BeginAnimations is written back and geometry index 0 is refreshed.
            // Without a prior BeginAnimations there is no buffer to write.
            textMesh.UpdateGeometry(textMesh.mesh, 0);
        }
        
        public void ApplyAnimation(TMP_Text textMesh, string animationName, int startIndex, int endIndex)
        {
            if (textMesh.mesh == null)
            {
                return;
            }

            TextAnimation anim = null;
            if (!_cachedTextAnimations.ContainsKey(animationName))
            {
                anim = NpcSpeakerRegistry.GetTextAnimation(animationName);
                if (anim == null)
                {
                    DebugPlayful.LogErrorFormat("Could not find animation named {0} in the text formatting registry", animationName);
                    return;
                }
                
                _cachedTextAnimations.Add(animationName, anim);
            }
            else
            {
                anim = _cachedTextAnimations[animationName];
            }

            if (anim.AnimationComponents != null)
            {
                foreach (TextAnimation.TextAnimationComponent component in anim.AnimationComponents)
                {
                    if (component == null)
                    {
                        continue;
                    }

                    // endIndex is exclusive. For example, startIndex 2 and endIndex 4 animate
                    // characters 2 and 3 of textInfo.characterInfo.
                    for (int i = startIndex; i < endIndex; i++)
                    {
                        EvaluateAnimation(component, anim.BlendMode, textMesh.textInfo.characterInfo[i]);
                    }
                }
            }
        }

        private void EvaluateAnimation(TextAnimation.TextAnimationComponent animComponent,
            TextAnimation.TextAnimationBlendMode blendMode, TMP_CharacterInfo charInfo)
        {
            // Invisible characters such as spaces are skipped.
            if (!charInfo.isVisible)
            {
                return;
            }

            // Starts as four zero vectors. If the animation type is unknown, zeros are added and
            // the vertices do not change.
            Vector3[] charDisplacements = new Vector3[4];

            int vertexIndex = charInfo.vertexIndex;

            // Each character samples the curve earlier by its index times LetterTimeOffset. With
            // an offset of 0.1, character 5 lags character 0 by 0.5 seconds, which makes a ripple
            // along the text.
            float time = Time.time - animComponent.LetterTimeOffset * charInfo.index;

            switch (animComponent.AnimationType)
            {
                case TextAnimation.TextAnimationType.None:
                    return;
                case TextAnimation.TextAnimationType.Wave:
                    charDisplacements = EvaluateWaveAnimation(animComponent, time);
                    break;
                case TextAnimation.TextAnimationType.Random:
                    charDisplacements = EvaluateRandomAnimation(animComponent, time);
                    break;
                default:
                    DebugPlayful.LogError("Invalid Text Animation Type on TextAnimation asset");
                    break;
            }
        
            switch(blendMode)
            {
                case TextAnimation.TextAnimationBlendMode.Add:
                    // A visible character's quad takes four consecutive vertices starting at
                    // vertexIndex. Add mode shifts all four.
                    _finalVertices[vertexIndex + 0] += charDisplacements[0];
                    _finalVertices[vertexIndex + 1] += charDisplacements[1];
                    _finalVertices[vertexIndex + 2] += charDisplacements[2];
                    _finalVertices[vertexIndex + 3] += charDisplacements[3];
                    break;
                default:
                    DebugPlayful.LogError("Invalid Blend Mode on TextAnimation asset");
                    break;
            }
        }

        private Vector3[] EvaluateWaveAnimation(TextAnimation.TextAnimationComponent animComponent, float time)
        {
            // All four corners get the same curve value on one axis, so the glyph moves without
            // changing shape.
            Vector3[] charDisplacements = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
            switch (animComponent.Axis)
            {
                case TextAnimation.AnimationAxis.X:
                    charDisplacements[0].x = charDisplacements[1].x = charDisplacements[2].x = charDisplacements[3].x = animComponent.DisplacementOverTime.Evaluate(time);
                    break;
                case TextAnimation.AnimationAxis.Y:
                    charDisplacements[0].y = charDisplacements[1].y = charDisplacements[2].y = charDisplacements[3].y = animComponent.DisplacementOverTime.Evaluate(time);
                    break;
                case TextAnimation.AnimationAxis.Z:
                    charDisplacements[0].z = charDisplacements[1].z = charDisplacements[2].z = charDisplacements[3].z = animComponent.DisplacementOverTime.Evaluate(time);
                    break;
                default:
                    DebugPlayful.LogError("Invalid Text Animation Type on TextAnimation asset");
                    break;
            }
            
            return charDisplacements;
        }

        private Vector3[] EvaluateRandomAnimation(TextAnimation.TextAnimationComponent animComponent, float time)
        {
            Vector3[] charDisplacements = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
            
            // The curve sets the spread. A new random offset in the range from -amount to amount
            // is drawn on each call and applied to all four corners, so the glyph jitters without
            // distorting.
            float amount = animComponent.DisplacementOverTime.Evaluate(time);
            switch (animComponent.Axis)
            {
                case TextAnimation.AnimationAxis.X:
                    charDisplacements[0].x = charDisplacements[1].x = charDisplacements[2].x = charDisplacements[3].x = Random.Range(-amount, amount);
                    break;
                case TextAnimation.AnimationAxis.Y:
                    charDisplacements[0].y = charDisplacements[1].y = charDisplacements[2].y = charDisplacements[3].y = Random.Range(-amount, amount);
                    break;
                case TextAnimation.AnimationAxis.Z:
                    charDisplacements[0].z = charDisplacements[1].z = charDisplacements[2].z = charDisplacements[3].z = Random.Range(-amount, amount);
                    break;
                default:
                    DebugPlayful.LogError("Invalid Text Animation Type on TextAnimation asset");
                    break;
            }
            
            return charDisplacements;
        }
    }
}
