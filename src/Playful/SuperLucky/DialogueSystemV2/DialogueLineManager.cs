using System.Collections.Generic;
using I2.Loc;

namespace Playful.SuperLucky.DialogueSystemV2
{
	/// <summary>
	/// Translates dialogue line terms. Beside the languages, the localization sources hold an
	/// "Emotion" column: a line's entry there names the emotion (or speaker) it is said with.
	/// </summary>
	public static class DialogueLineManager
	{
		private const string EmotionColumn = "Emotion";

		/// <summary>
		/// The index of the Emotion column in each source, -1 where a source has none.
		/// </summary>
		private static readonly Dictionary<LanguageSourceData, int> _emotionColumns = new Dictionary<LanguageSourceData, int>();

		public static void Initialize()
		{
			_emotionColumns.Clear();
		}

		/// <summary>
		/// False when no source translates the term into the current language; the line is then the
		/// term itself. The emotion is empty where the line has none.
		/// </summary>
		public static bool TryGetTranslatedLine(string term, out string line, out string emotion)
		{
			emotion = string.Empty;
			if (!LocalizationManager.TryGetTermTranslation(term, out line))
			{
				line = term;
				return false;
			}

			LanguageSourceData source = LocalizationManager.GetSourceContaining(term, false);
			if (source != null)
			{
				int column;
				if (!_emotionColumns.TryGetValue(source, out column))
				{
					column = source.GetLanguageIndex(EmotionColumn, false);
					_emotionColumns[source] = column;
				}

				emotion = source.GetTermData(term).GetTranslation(column) ?? string.Empty;
			}

			return true;
		}
	}
}
