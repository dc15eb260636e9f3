using System;

namespace PelvaTec.Service.Helper
{
    public static class Extensions
    {
        public static string GetEnumDescription(System.Enum value)
        {
            throw new NotImplementedException(); // GEN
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
