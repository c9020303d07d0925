using System;
using System.Collections.Generic;
using UnityEngine;

// Used to replace strings, like sfx names, at runtime for patching.
public class StringReplacements : MonoBehaviour
{
    [Serializable]
    public class StringReplacement
    {
        public string ToReplace;
        public string Replacement;
    }
    [Tooltip("List of string replacements - currently used by AnimationEffects to replace audio event names")]
    public List<StringReplacement> StringReplacementList = new List<StringReplacement>();
    /// <summary>
    /// Keys match case-insensitively, so entries differing only in case collapse to the last one
    /// listed.
    /// </summary>
    Dictionary<string, string> _stringReplacementDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    void Awake()
    {
        // Traverse the list, and create a dictionary out of it.
        for (int i = 0; i < StringReplacementList.Count; ++i)
        {
            StringReplacement replacement = StringReplacementList[i];
            // Entries with empty ToReplace are skipped because they could never be looked up.
            if(string.IsNullOrEmpty(replacement.ToReplace))
                continue;

            // Later duplicates overwrite earlier ones.
            _stringReplacementDictionary[replacement.ToReplace] = replacement.Replacement;
        }
    }

    public bool TryReplaceString(string originalString, out string replacementString)
    {
        // If there's an entry available, then return that.
        if(_stringReplacementDictionary != null && originalString != null)
        {
            if(_stringReplacementDictionary.TryGetValue(originalString, out replacementString) == true)
            {
                return true;
            }
        }

        // Default to just the original string, and return false.
        replacementString = originalString;
        return false;
    }

    // For convenience, this handles the default case where the replacement doesn't exist.
    // However, if they original string is "" or null then it will return that.
    public string TryReplaceString(string originalString)
    {
        string replacementString;
        TryReplaceString(originalString, out replacementString);
        return replacementString;
    }
}
