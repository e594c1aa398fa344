// Stand-in for the Windows-only Puma.Net library: hands recognition on to the tesseract command.
using System;
using System.Collections.Generic;

namespace Puma.Net.Utilities
{
    public static class LanguageStrings
    {
        /// <summary>
        /// The names of the languages whose tesseract data is installed.
        /// </summary>
        public static IEnumerable<string> GetSupportedLanguages(PumaPage page)
        {
            foreach (PumaLanguage language in Enum.GetValues<PumaLanguage>())
            {
                if (page.IsInstalled(language))
                {
                    yield return language.ToString();
                }
            }
        }

        /// <summary>
        /// The language of that name, the case of its letters aside; throws ArgumentException when
        /// it is unknown or its data is not installed.
        /// </summary>
        public static PumaLanguage GetSupportedLanguage(PumaPage page, string name)
        {
            foreach (string installed in GetSupportedLanguages(page))
            {
                if (string.Equals(installed, name, StringComparison.OrdinalIgnoreCase))
                {
                    return Enum.Parse<PumaLanguage>(installed);
                }
            }
            throw new ArgumentException("Language not supported or not installed: " + name);
        }
    }
}
