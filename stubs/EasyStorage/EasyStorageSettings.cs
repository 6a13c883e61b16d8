// Stand-in for the EasyStorage library (XNA storage devices), written from the game's calls: a save
// device on the file system. This file holds the library-wide settings.

using System;

namespace EasyStorage
{
    /// <summary>
    /// The languages the library's prompts may be shown in.
    /// </summary>
    public enum Language
    {
        English
    }

    /// <summary>
    /// Library-wide settings.
    /// </summary>
    public static class EasyStorageSettings
    {
        /// <summary>
        /// Names the languages the library's prompts may use. This device selects its folder
        /// without any prompt, so nothing is shown in them; the list is only checked.
        /// </summary>
        public static void SetSupportedLanguages(params Language[] languages)
        {
            if (languages == null || languages.Length == 0)
            {
                throw new ArgumentException("At least one language must be supported.", nameof(languages));
            }
        }
    }
}
