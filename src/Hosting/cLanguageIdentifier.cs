/*
 * Maps between Windows LANGID numbers, the enum names the launcher uses for its languages, and
 * ISO-style locale codes. ConvertLanguage goes both ways between a LANGID and its enum name, and
 * Convert turns a language into its locale code. All three rest on etPrimeLang, so a new language
 * needs a member there and a case in Convert.
 */
using System;

namespace Hosting
{
    /// <summary>
    /// The launcher's languages and their Windows LANGIDs, as the registry keeps them.
    /// </summary>
    internal static class cLanguageIdentifier
    {
        public enum etPrimeLang
        {
            English = 1033,
            German = 1031,
            French = 1036,
            Italian = 1040,
            Spanish = 1034,
            Russian = 1049,
            Korean = 1042,
            Japanese = 1041,
        }

        public enum etPrimeLangISO
        {
            en_US,
            de_DE,
            fr_FR,
            it_IT,
            es_ES,
            ru_RU,
            ko_KR,
            ja_JP,
        }

        /// <summary>
        /// "" for an unknown LANGID.
        /// </summary>
        public static string ConvertLanguage(UInt16 nLangId)
        {
            // The cast to int matches the enum's underlying type, which Enum.IsDefined requires;
            // for example 1031 gives "German", while 2057 gives the empty string.
            return Enum.IsDefined(typeof(etPrimeLang), (int)nLangId) ? ((etPrimeLang)nLangId).ToString() : "";
        }

        /// <summary>
        /// 0 for an unknown name; case is ignored.
        /// </summary>
        public static UInt16 ConvertLanguage(string sName)
        {
            // Each member's name is compared, so "GERMAN" gives 1031; a null or unmatched name
            // falls through to 0, which no member uses.
            foreach (etPrimeLang eLang in Enum.GetValues(typeof(etPrimeLang)))
            {
                if (string.Equals(eLang.ToString(), sName, StringComparison.OrdinalIgnoreCase))
                {
                    return (UInt16)eLang;
                }
            }
            return 0;
        }

        public static etPrimeLangISO Convert(etPrimeLang eLang)
        {
            // English and any value outside the enum both take the default branch and come out as
            // en_US.
            switch (eLang)
            {
                case etPrimeLang.German: return etPrimeLangISO.de_DE;
                case etPrimeLang.French: return etPrimeLangISO.fr_FR;
                case etPrimeLang.Italian: return etPrimeLangISO.it_IT;
                case etPrimeLang.Spanish: return etPrimeLangISO.es_ES;
                case etPrimeLang.Russian: return etPrimeLangISO.ru_RU;
                case etPrimeLang.Korean: return etPrimeLangISO.ko_KR;
                case etPrimeLang.Japanese: return etPrimeLangISO.ja_JP;
                default: return etPrimeLangISO.en_US;
            }
        }
    }
}
