using System;
using System.ComponentModel;
using System.Linq;

namespace PelvaTec.Service.Helper
{
    public static class Extensions
    {
        /// <summary>
        /// The text of the value's [Description] attribute, or the member name when it has none
        /// (also for a value outside the enum); empty for null.
        /// </summary>
        public static string GetEnumDescription(System.Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// True when the text has at least one character that is not white space.
        /// </summary>
        public static bool IsStringNotNullorEmptyorWhitespace(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// True when the text is null, empty or only white space.
        /// </summary>
        public static bool IsStringNullorEmptyorWhitespace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
