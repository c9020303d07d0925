/*
 * Holds a toast's title, body and sprite, with factory methods that take raw strings or
 * localization terms and helpers that translate a term.
 */
using Playful.Unity.Debug;
using I2.Loc;
using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    public struct ToastContent
    {
        public string Title;

        public string Content;

        public Sprite Sprite;

        public static string LocalizeTermFormatted(string term, params object[] args)
        {
            string contents;
            // A term with no translation comes back as is and unformatted, so args are dropped.
            if (LocalizationManager.TryGetTermTranslation(term, out contents))
                return string.Format(contents, args);
            else
                return term;
        }
        public static string LocalizeTerm(string term)
        {
            string contents;
            if (LocalizationManager.TryGetTermTranslation(term, out contents))
                return contents;
            else
                return term;
        }

        /// <summary>
        /// The sprite is looked up by id in the UI sprite table.
        /// </summary>
        public static ToastContent CreateRaw(string title, string content, string spriteId)
        {
            return new ToastContent
            {
                Title = title,
                Content = content,
                Sprite = UiSpriteLookupTable.GetSprite(spriteId),
            };
        }

        public static ToastContent CreateRaw(string title, string content, Sprite sprite)
        {
            return new ToastContent
            {
                Title = title,
                Content = content,
                Sprite = sprite,
            };
        }
        
        /// <summary>
        /// Example: a contentTerm with no translation shows the term text itself.
        /// </summary>
        public static ToastContent CreateLocalized(string titleTerm, string contentTerm, string spriteId)
        {
            return CreateRaw(LocalizeTerm(titleTerm), LocalizeTerm(contentTerm), spriteId);
        }
    }
}
