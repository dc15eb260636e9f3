namespace PelvaTec.Service.Helper
{
    public static class Extensions
    {
        /// <summary>
        /// The value's description (see Extension.GetEnumDescription); empty for null, which
        /// AtomModel.LastConnectedTo is before the first connection.
        /// </summary>
        public static string GetEnumDescription(System.Enum value)
        {
            return value == null ? string.Empty : PelvaTec.App.Extension.Extension.GetEnumDescription(value);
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
