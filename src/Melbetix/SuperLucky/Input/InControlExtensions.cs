/*
 * Turns an InControl action's bindings into display entries for button prompts. Each entry carries
 * the icon UIInputManager returns for the binding, a target icon size and a localized key label.
 * Bindings come from a plain action or from every direction of a one- or two-axis action, and are
 * filtered to either gamepad or keyboard-and-mouse sources. GetUniqueId supplies the key used for
 * the icon lookup, the size choice and the label rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using I2.Loc;
using Playful.SuperLucky.Utilities;
using UnityEngine;

namespace Playful.SuperLucky.Input
{
	public static class InControlExtensions
	{
	    private static readonly Vector2 DefaultIconSize = new Vector2(60, 60);
        /// <summary>
        /// Used for ids in WideIconSet, giving 120 by 30 instead of the square 60 by 60.
        /// </summary>
        private static readonly Vector2 WideIconSize = new Vector2(120, 30);
	    private static readonly HashSet<string> WideIconSet = new HashSet<string>{"Space"};
	    /// <summary>
	    /// Ids whose label is left empty even for keyboard prompts.
	    /// </summary>
	    private static readonly HashSet<string> HideTermSet = new HashSet<string>{ "Left Arrow", "Right Arrow", "Up Arrow", "Down Arrow", "Space", "Pad Enter", "Return" };

        public struct InControlBindingMetaData
	    {
	        public InControlBindingMetaData(Texture2D icon, Vector2 desiredIconSize, string keyTerm) : this()
	        {
	            BindingImage = icon;
                DesiredIconSize = desiredIconSize;
	            // Compared ordinally by content, so only an exact "Escape" is replaced.
	            if (string.Compare(keyTerm, "Escape") == 0)
	            {
	                // Special override behavior.  The escape key humanization at the binding level is used in other lookups, keep this here.
	                keyTerm = "Esc";
	            }
	            KeyTerm = keyTerm;
	        }

	        public Texture2D BindingImage { get; private set; }
	        public Vector2 DesiredIconSize { get; private set; }
	        public string KeyTerm { get; private set; }
	    }
        
		/// <summary>
		/// Other IInputControl types yield no bindings. When nothing matches, it logs an error and
		/// returns an empty list.
		/// </summary>
		public static List<InControlBindingMetaData> GetActiveBindingMetaDatas(this IInputControl instance, bool gamePad)
		{
            PlayerAction asPlayerAction = instance as PlayerAction;
            PlayerOneAxisAction asPlayerOneAxis = instance as PlayerOneAxisAction;
            PlayerTwoAxisAction asPlayerTwoAxis = instance as PlayerTwoAxisAction;
            
            List<BindingSource> bindings = new List<BindingSource>();

            if (asPlayerAction != null)
            {
                bindings = asPlayerAction.Bindings.ToList();
            }
            else if(asPlayerOneAxis != null || asPlayerTwoAxis != null)
            {
                // Axis bindings are collected negative before positive, and for two axes X before
                // Y, which sets the display order of the entries.
                if (asPlayerOneAxis != null)
                {
                    bindings.AddRange(asPlayerOneAxis.negativeAction.Bindings);
                    bindings.AddRange(asPlayerOneAxis.positiveAction.Bindings);
                }
                else
                {
                    bindings.AddRange(asPlayerTwoAxis.negativeXAction.Bindings);
                    bindings.AddRange(asPlayerTwoAxis.positiveXAction.Bindings);
                    bindings.AddRange(asPlayerTwoAxis.negativeYAction.Bindings);
                    bindings.AddRange(asPlayerTwoAxis.positiveYAction.Bindings);
                }
            }

            var result = new List<InControlBindingMetaData>();

            // With gamePad true, every source that is not key or mouse is kept; with false, only
            // key and mouse bindings are kept.
            var filteredBindings = bindings.Where(x => x.IsKeyboardMouseSource() != gamePad);
            foreach (BindingSource binding in filteredBindings)
		    {
                var uniqueId = binding.GetUniqueId();

                // Gamepad entries never get a label, and keyboard ids in HideTermSet get an empty
                // one.
                var keyTerm = HideTermSet.Contains(uniqueId) || gamePad ? string.Empty : LocalizationManager.GetTranslationForMouseKeyboardBinding(binding);

                Vector2 desiredSize = WideIconSet.Contains(uniqueId) ? WideIconSize : DefaultIconSize;

                var metaData = new InControlBindingMetaData(UIInputManager.Instance.GetIconForBinding(uniqueId), desiredSize, keyTerm);

                result.Add(metaData);

                // Stop after an Enter or Return key binding.
                if (binding.BindingSourceType == BindingSourceType.KeyBindingSource)
                {
                    // Only the first included key of the combination is checked, so a combination
                    // starting with Enter also ends the list and any later bindings are not shown.
                    KeyBindingSource source = binding as KeyBindingSource;
                    
                    if (Key.PadEnter == source.Control.GetInclude(0) || Key.Return == source.Control.GetInclude(0))
                    {
                        break;
                    }
                }
            }

            if (result.Count == 0)
            {
                Playful.Unity.Debug.DebugPlayful.LogError("Failed to match binding meta data for " + instance + " and gamePad is " + gamePad);
            }

            return result;
        }
        
        public static bool IsKeyboardMouseSource(this BindingSource instance)
        {
            return instance.BindingSourceType == BindingSourceType.KeyBindingSource || instance.BindingSourceType == BindingSourceType.MouseBindingSource;
        }

        /// <summary>
        /// Device controls map to their InputControlType name, such as Action1, and other sources
        /// use their Name; the string sets above are matched against these ids.
        /// </summary>
        public static string GetUniqueId(this BindingSource instance)
        {
            DeviceBindingSource deviceBindingSource = instance as DeviceBindingSource;

            if (deviceBindingSource != null)
            {
                return deviceBindingSource.Control.ToString();
            }
            return instance.Name;
        }
    }
}
