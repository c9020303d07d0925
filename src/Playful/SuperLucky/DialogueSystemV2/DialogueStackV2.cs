/*
 * Holds an ordered list of conditional dialogue lines and hands them out one at a time.
 * EvaluateStack must run before Pop, HasTop or HasAnyValid, because it builds the validity flags
 * they read and resets the cursor. Pop then skips entries flagged invalid, applies the static term
 * replacement and translates the result through DialogueLineManager.
 */
using System.Collections.Generic;
using System.Linq;

using Playful.Unity.Debug;
using Playful.SuperLucky.Gameplay.GameProgress;
using Playful.Unity.Events;

using UnityEngine;

namespace Playful.SuperLucky.DialogueSystemV2 {
	[System.Serializable]
	public class DialogueStackV2 {
		public ConditionalDialogueLine[] Lines = new ConditionalDialogueLine[0];
		/// <summary>
		/// Parallel to Lines by index; stays null until EvaluateStack runs.
		/// </summary>
		private bool[] _linesValid;
		
		/// <summary>
		/// Cursor into Lines for the next Pop, counting skipped and returned entries.
		/// </summary>
		private int _topIndex;

		/// <summary>
		/// Maps one line key to another before translation, filled once by the static constructor.
		/// </summary>
		private static Dictionary<string, string> _hackNsp2LocTermReplacement;

		static DialogueStackV2() {
			_hackNsp2LocTermReplacement = new Dictionary<string, string>();
			_hackNsp2LocTermReplacement.Add("Chapter06/FT_FoxHub_CompleteA_07_LyraIdleB1", "Chapter06/FT_FoxHub_CompleteA_09_LyraIdleC1");
			_hackNsp2LocTermReplacement.Add("Chapter06/FT_FoxHub_CompleteA_08_LyraIdleB2", "Chapter06/FT_FoxHub_CompleteA_10_LyraIdleC2");
			_hackNsp2LocTermReplacement.Add("Chapter06/FT_FoxHub_CompleteFull_11_CH1PIdleB", "Chapter06/FT_FoxHub_CompleteFull_12_CH1PIdleC");
			_hackNsp2LocTermReplacement.Add("Chapter06/FT_CH1PEXTRA_04_CH1PIdleC", "Chapter06/FT_CH1PEXTRA_02_CH1PIdleB");
		}

		public DialogueStackV2() {
		}

		public DialogueStackV2(IList<string> lines) {
			Lines = new ConditionalDialogueLine[lines.Count];
			for (int i = 0; i < lines.Count; i++) {
				Lines[i] = new ConditionalDialogueLine();
				Lines[i].Line = lines[i];
			}
		}

		/// <summary>
		/// Passes the same parent to every OnLineStart reaction of every line.
		/// </summary>
		public void Initialize(GameObject parent) {
			for (int i = 0; i < Lines.Length; i++) {
				for (int j = 0; j < Lines[i].OnLineStart.Length; j++) {
					Lines[i].OnLineStart[j].Initialize(parent);
				}
			}
		}

		public void EvaluateStack() {
			_linesValid = new bool[Lines.Length];
			for (int i = 0; i < Lines.Length; i++) {
				// Empty or null keys stay flagged false, so Pop never returns them, even when
				// their requirements are met.
				if (string.IsNullOrEmpty(Lines[i].Line)) {
					// skip it
				}
				else if (GameProgressRequirement.AreAllPrerequisitesComplete(Lines[i].Requirements)){
					_linesValid[i] = true;
				}
			}

			_topIndex = 0;
		}

		/// <summary>
		/// When no valid line remains, the fallback string is sent for translation, audioEventName
		/// is null and onLineStartReactions is left as passed in.
		/// </summary>
		public string Pop(out string oEmotion, ref SharedTriggerableReaction[] onLineStartReactions, out string audioEventName) {
			ConditionalDialogueLine line = null;
			string result = "INVALID DIALOGUE INDEX";
			while (_topIndex < _linesValid.Length && !_linesValid[_topIndex]) {
				_topIndex++;
			}
			if (_topIndex < _linesValid.Length) {
				line = Lines[_topIndex];
				result = line.Line;

				onLineStartReactions = line.OnLineStart;

				// Advancing here lets the next Pop resume after the returned line.
				_topIndex++;

				string replacementResult = string.Empty;
				if (_hackNsp2LocTermReplacement.TryGetValue(result, out replacementResult)) {
					result = replacementResult;
				}
			}

			audioEventName = line != null ? line.AudioEventName : null;

			string translatedLine;
			bool translationWasSuccessful = DialogueLineManager.TryGetTranslatedLine(result, out translatedLine, out oEmotion);
			if (!translationWasSuccessful) {
				DebugPlayful.LogErrorFormat("Failed to translate term \"{0}\"", result);
			}
			return translatedLine;
		}

		public bool HasTop() {
			bool result = false;
			if (_topIndex < _linesValid.Length && _linesValid[_topIndex]) {
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Counts lines that passed evaluation even if the cursor has already moved past them.
		/// </summary>
		public bool HasAnyValid() {
			return _linesValid.Contains(true);
		}
	}
}
