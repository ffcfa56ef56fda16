// Stand-in for the maker's MilaLia.Core library, which no registry serves: only what src uses.
using System;
using System.Globalization;

namespace MilaLia.Core.Shared
{
    /// <summary>
    /// Application ids; the code only casts numeric ids to it.
    /// </summary>
    public enum AppItem
    {
    }
}

namespace MilaLia.Core.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts a value with the invariant culture; null, blank or unconvertible values give
        /// defaultValue.
        /// </summary>
        public static T As<T>(this object value, T defaultValue = default(T))
        {
            if (value == null || (value is String && String.IsNullOrWhiteSpace((String)value)))
            {
                return defaultValue;
            }

            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
