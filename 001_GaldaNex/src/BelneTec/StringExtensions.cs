/*
 * Adds a string extension that capitalises the first character and leaves the rest unchanged.
 */
using System;
using System.Linq;

namespace BelneTec
{
    public static class StringExtensions
    {
        /// <summary>
        /// Throws on null or empty input. "abc" becomes "Abc", using the current culture's upper
        /// case.
        /// </summary>
        public static string FirstCharToUpper(this string input)
        {
            switch (input)
            {
                case null: throw new ArgumentNullException(nameof(input));
                case "" : throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));
                default: return input.First().ToString().ToUpper() + input.Substring(1);
            }
        }
    }
}
