using System;
using System.Globalization;

namespace Hosting
{
    public static class cConvertType
    {
        /// <summary>
        /// Converts text in the invariant culture; a TimeSpan is read with TimeSpan.Parse, so "0"
        /// is zero. Bad text throws.
        /// </summary>
        public static T Value<T>(string sValue)
        {
            if (typeof(T) == typeof(TimeSpan))
            {
                return (T)(object)TimeSpan.Parse(sValue, CultureInfo.InvariantCulture);
            }
            return (T)Convert.ChangeType(sValue, typeof(T), CultureInfo.InvariantCulture);
        }

        public static bool TryParseEnum<T>(string sValue, out T eValue) where T : struct
        {
            return Enum.TryParse<T>(sValue, true, out eValue);
        }
    }
}
