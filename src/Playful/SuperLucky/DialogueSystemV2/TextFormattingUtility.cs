using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System;
using Playful.Unity.Debug;

namespace Playful.SuperLucky.DialogueSystemV2
{
    /// <summary>
    /// This static class is used  by trigger dialogue and dialogue game objects to strip out 
    /// and process formatting tags from their source dialogue strings.
    /// For more info on what kinds of tags exist, peek at the RegExes and tag sets defined here.
    /// </summary>
    public static class TextFormattingUtility
    {
        /// <summary>
        /// This figures out the "correct" value and stores it here.
        /// Encapsulating tags are added based on StartIndex and EndIndex, non-encapsulating based only on StartIndex.
        /// StartIndex and EndIndex are set based on where the text would be without our tags and without the unity tags (the shown characters).
        /// </summary>
        [Serializable]
        public class TagMetadata
        {
            /// <summary>
            /// Tag is the name without brackets. Value is the text after '=' and stays null when
            /// there is none.
            /// </summary>
            public string Tag;
            public string Value;
            public int StartIndex;
            public int EndIndex;

            public float FloatValue
            {
                get
                {
                    float value;
                    if (float.TryParse(this.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                    {
                        return value;
                    }

                    DebugPlayful.LogErrorFormat("Tryed to get float value of tag {0}, but could not interpret {1} as a float", this.Tag, this.Value); 
                    // Callers get NaN when the value is missing or not a number, so they should
                    // check it with float.IsNaN.
                    return float.NaN;
                }
            }

            public bool IsEncapsulatingTag
            {
                get
                {
                    return TextFormattingUtility.IsEncapsulatingTag(this.Tag);
                }
            }

            public bool IsValidTag
            {
                get
                {
                    return TextFormattingUtility.IsValidTag(this.Tag);
                }
            }
        }
        
        private static readonly Regex _beginTagRegex;
        private static readonly Regex _discardEndTagsRegex;
        /// <summary>
        /// Format for string.Format, where {0} is the tag name. It matches only the exact closing
        /// tag.
        /// </summary>
        private static readonly string _endTagRegexFormat;

        private static readonly HashSet<string> _encapsulatingTags;
        private static readonly HashSet<string> _nonencapsulatingTags;
        private static readonly HashSet<string> _unityInternalTags;
            
        #region Tag Interpretation
        private static bool IsUnityTag(string tag)
        {
            if (_unityInternalTags.Contains(tag))
            {
                return true;
            }

            return false;
        }

        private static bool IsEncapsulatingTag(string tag)
        {
            if (_encapsulatingTags.Contains(tag))
            {
                return true;
            }

            return false;
        }
        
        private static bool IsValidTag(string tag)
        {
            if (IsEncapsulatingTag(tag) || _nonencapsulatingTags.Contains(tag))
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Looks through the passed in string for special tags defined in the _encapsulatingTags and _nonencapsulatingTags sets.
        /// Tags need to match across the string - e.g. if the string contains an <animation> tag, it must also contain
        /// an </animation> tag.
        /// 
        /// The source string will be sanitized of the special tags and the passed in data is created
        /// </summary>
        /// <param name="toStrip">The source string passed by the client</param>
        /// <param name="tagData">Output list (passed by reference) containing created metadata</param>
        /// <returns>The sanitized source string with special tags removed which are used to populate the tagData param</returns>
        public static string ProcessAndStripMarkup(string toStrip, out List<TagMetadata> tagData)
        {
            tagData = new List<TagMetadata>();
            int srcIndex = 0;
            int ignoredCharacters = 0;
            List<Match> matchesToStrip = new List<Match>();
            // The string is edited separately from toStrip, so the match indices, which refer to
            // toStrip, stay valid while the loop works from the end.
            StringBuilder newStrBuilder = new StringBuilder(toStrip);
                
            // Innermost tags are matched first as match is based on a begin tag followed by anything but a rangle bracket
            while (RecursiveProcessAndStripMarkup(toStrip, ref matchesToStrip, ref tagData, ref srcIndex, ref ignoredCharacters));

            Match toStripMatch;
            // Inner tags are recorded before the tag around them, so the matches are put in string
            // order and removed from the rightmost back, which leaves the ones still to go in place.
            matchesToStrip.Sort((a, b) => a.Index.CompareTo(b.Index));
            for (int index = matchesToStrip.Count - 1; index >= 0; index--)
            {
                toStripMatch = matchesToStrip[index];
                newStrBuilder.Remove(toStripMatch.Index, toStripMatch.Length);
            }
            
            return newStrBuilder.ToString();
        }

        /// <summary>
        /// The way it works is by finding begin tags, recurring to process their inner content (and prevent interior content from being matched),
        /// then finding the end tag and storing the metadata for tags that are valid.
        /// Tags that are not valid will produce an error but not be added to metadata.
        /// 
        /// This returns false once there are no more begin tag matches on it's direct string input, and is designed
        /// to recur to completeness.
        /// </summary>
        /// <param name="srcString">The input string. </param>
        private static bool RecursiveProcessAndStripMarkup(string srcString, ref List<Match> matchesToStrip, ref List<TagMetadata> tagData, ref int srcIndex, ref int ignoredCharacters)
        {
            // Locals let the nested call share ignored-character counts without changing the
            // caller's counts until a tag is accepted.
            int internalSrcIndex = srcIndex;
            int internalIgnoredCharacters = ignoredCharacters;
            Match beginTagMatch = _beginTagRegex.Match(srcString, internalSrcIndex);
            if (!beginTagMatch.Success)
            {
                return false;
            }
            
            var tagGroup = beginTagMatch.Groups["tag"];
            if (tagGroup == null)
            {
                DebugPlayful.LogErrorFormat("TextFormattingUtility:RecursiveProcessAndStripMarkup - UNDEFINED BEHAVIOR AHEAD - found a beginTagMatch, but no 'tag' group found in source string:\n'{0}'", srcString);
            }
            string beginTag = tagGroup.Value;

            // Counts tag characters that come before this tag's content, so content positions can
            // be turned into stripped-text indices.
            internalIgnoredCharacters += beginTagMatch.Length;
            internalSrcIndex = beginTagMatch.Index + beginTagMatch.Length;

            // there might be tags inside this, process those first
            int internalSearchSrcIndex = internalSrcIndex;
            // Each begin tag that comes before the next closing tag is nested, whether it follows
            // this begin tag directly, some content, or another nested tag.
            Match nestedTagMatch = _beginTagRegex.Match(srcString, internalSearchSrcIndex);
            Match nextEndTagMatch = _discardEndTagsRegex.Match(srcString, internalSearchSrcIndex);
            while (nestedTagMatch.Success && nextEndTagMatch.Success && nestedTagMatch.Index < nextEndTagMatch.Index
                && RecursiveProcessAndStripMarkup(srcString, ref matchesToStrip, ref tagData, ref internalSearchSrcIndex, ref internalIgnoredCharacters))
            {
                nestedTagMatch = _beginTagRegex.Match(srcString, internalSearchSrcIndex);
                nextEndTagMatch = _discardEndTagsRegex.Match(srcString, internalSearchSrcIndex);
            }

            Match endTagMatch = null;
            // This finds the first matching close after the nested tags, so the same tag nested
            // inside itself closes at its own end tag.
            var endTagRegex = new Regex(string.Format(_endTagRegexFormat, beginTag));
            endTagMatch = endTagRegex.Match(srcString, internalSearchSrcIndex);
            if (!endTagMatch.Success)
            {
                DebugPlayful.LogErrorFormat("TextFormattingUtility:RecursiveProcessAndStripMarkup - UNDEFINED BEHAVIOR AHEAD - no endTagMatch for tag '{0}' in source string:\n'{1}'", beginTag, srcString);
                // An unclosed tag ends the whole scan, and all later tags remain in the text.
                return false;
            }

            internalSrcIndex = endTagMatch.Index + endTagMatch.Length;
            srcIndex = internalSrcIndex; // gotta copy into provided param here

            if (IsValidTag(beginTag))
            {
                TagMetadata tagMetadata = new TagMetadata();
                tagMetadata.Tag = beginTag;
                var tagValueGroup = beginTagMatch.Groups["tagValue"];
                if (tagValueGroup.Success)
                {
                    tagMetadata.Value = tagValueGroup.Value;
                }
                // StartIndex uses only the caller's ignored count and EndIndex the count including
                // this begin tag and nested tags. For example, in "ab<speed=2>cd</speed>" the start
                // is 2 and the end is 13-9=4. TextMesh Pro tags stay in the text but are counted
                // out too, so the numbers are positions among the shown characters.
                tagMetadata.StartIndex = beginTagMatch.Index - ignoredCharacters;
                tagMetadata.EndIndex = endTagMatch.Index - internalIgnoredCharacters;

                tagData.Add(tagMetadata);
                // important to process this after getting our two magic numbers above; the caller
                // counts the whole tag with its nested tags, as for a unity tag below
                internalIgnoredCharacters += endTagMatch.Length;
                ignoredCharacters = internalIgnoredCharacters;
                // mark and process the matches found
                matchesToStrip.Add(beginTagMatch);	// inner tags come first; the strip puts them in string order
                matchesToStrip.Add(endTagMatch);
            }
            else if(IsUnityTag(beginTag))
            {
                internalIgnoredCharacters += endTagMatch.Length;
                // a unity tag might appear first before a ours tag, so the early marked ignore flag needs to carry over
                ignoredCharacters = internalIgnoredCharacters; 
            }
            else
            {
                DebugPlayful.LogErrorFormat("TextFormattingUtility:RecursiveProcessAndStripMarkup - UNDEFINED BEHAVIOR AHEAD - tag '{0}' is neither our tag nor a unity tag in source string:\n'{1}'", beginTag, srcString);
            }
            
            return true;
        }

        static TextFormattingUtility()
        {
            // A begin tag is '<', a name without '=' or '>', then an optional '=value', then '>'.
            // For example, "<speed=2>" gives tag "speed" and value "2".
            _beginTagRegex = new Regex(@"\<(?!\/)(?<tag>[^=\>]+)(=(?<tagValue>[^\>]+))?\>");
            _discardEndTagsRegex = new Regex(@"\<\/[^\>]+\>");
            _endTagRegexFormat = @"\<\/{0}\>";

            _encapsulatingTags = new HashSet<string>();
            _encapsulatingTags.Add("animation");
            _encapsulatingTags.Add("speed");

            // non-encapsulating tags - these are not wrapped with left and right tags
            _nonencapsulatingTags = new HashSet<string>();

            // unity tags
            _unityInternalTags = new HashSet<string>();
            _unityInternalTags.Add("i");
            _unityInternalTags.Add("b");
            _unityInternalTags.Add("color");
            _unityInternalTags.Add("bold");
            _unityInternalTags.Add("material");
            _unityInternalTags.Add("quad");
            _unityInternalTags.Add("page");
            _unityInternalTags.Add("size");
        }

    }
}
