using System;
using System.ComponentModel;
using System.Linq;

namespace PelvaTec.Service.Helper
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the value's [Description] text, or its name when it has none. ToString() names
        /// one of the fields holding the value, so aliases of a value carry the same description.
        /// </summary>
        public static string GetEnumDescription(System.Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();

            return attribute?.Description ?? value.ToString();
        }

        public static bool IsStringNotNullorEmptyorWhitespace(this string value)
        {
            throw new NotImplementedException(); // GEN
        }

        public static bool IsStringNullorEmptyorWhitespace(this string value)
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
