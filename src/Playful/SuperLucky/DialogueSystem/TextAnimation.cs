using UnityEngine;

namespace Playful.SuperLucky.DialogueSystem
{
	/// <summary>
	/// A text animation asset: components that each move the letters of a tagged range along one
	/// axis by a curve over time, blended onto the text mesh.
	/// </summary>
	[CreateAssetMenu(menuName = "Playful/TextAnimation")]
	public class TextAnimation : ScriptableObject
	{
		public enum TextAnimationType
		{
			None,
			Wave,
			Random
		}

		public enum AnimationAxis
		{
			X,
			Y,
			Z
		}

		public enum TextAnimationBlendMode
		{
			Add
		}

		[System.Serializable]
		public class TextAnimationComponent
		{
			public TextAnimationType AnimationType = TextAnimationType.Wave;
			public AnimationAxis Axis = AnimationAxis.Y;
			public AnimationCurve DisplacementOverTime = new AnimationCurve();
			public float LetterTimeOffset;
		}

		public TextAnimationBlendMode BlendMode = TextAnimationBlendMode.Add;
		public TextAnimationComponent[] AnimationComponents = new TextAnimationComponent[0];
	}
}
