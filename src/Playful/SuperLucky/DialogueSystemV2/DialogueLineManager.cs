using System.Collections.Generic;
using I2.Loc;

namespace Playful.SuperLucky.DialogueSystemV2
{
	/// <summary>
	/// Translates dialogue line terms. A translated line may start with a label in brackets, such
	/// as "[Happy] Hello!": the label (an emotion for dialogue, a speaker for subtitles) is handed
	/// out apart from the line. Lines are kept per term until the language changes.
	/// </summary>
	public static class DialogueLineManager
	{
		private static readonly Dictionary<string, KeyValuePair<string, string>> _lines = new Dictionary<string, KeyValuePair<string, string>>();

		public static void Initialize()
		{
			LocalizationManager.OnLocalizeEvent -= _lines.Clear;
			LocalizationManager.OnLocalizeEvent += _lines.Clear;
			_lines.Clear();
		}

		/// <summary>
		/// False when no source translates the term; the line is then the term itself and the label
		/// is empty.
		/// </summary>
		public static bool TryGetTranslatedLine(string term, out string line, out string label)
		{
			KeyValuePair<string, string> cached;
			if (term != null && _lines.TryGetValue(term, out cached))
			{
				line = cached.Key;
				label = cached.Value;
				return true;
			}

			label = string.Empty;
			if (!LocalizationManager.TryGetTermTranslation(term, out line))
			{
				line = term;
				return false;
			}

			if (line.StartsWith("["))
			{
				int close = line.IndexOf(']');
				if (close > 0)
				{
					label = line.Substring(1, close - 1).Trim();
					line = line.Substring(close + 1).TrimStart();
				}
			}

			_lines[term] = new KeyValuePair<string, string>(line, label);
			return true;
		}
	}
}
