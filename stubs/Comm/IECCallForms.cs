// Stand-in for the maker's communication framework: the calling forms of IECTypeConverter that
// differ from its members only in ref/out or in name (callers use both).
namespace CommUtils
{
    public static partial class IECTypeConverterCallForms
    {
        public static bool ConvertToType(this IECTypeConverter converter, byte[] value, int type, out string result)
        {
            result = string.Empty;
            return converter.ConvertToType(value, type, ref result);
        }

        public static bool ConvertToType(this IECTypeConverter converter, string value, int type, out byte[] result)
        {
            result = null;
            return converter.ConvertToType(value, type, ref result);
        }

        public static bool ConvertStringToType(this IECTypeConverter converter, string value, int type, ref byte[] result)
        {
            return converter.ConvertToType(value, type, ref result);
        }

        public static int GetSizeInfoOfIECType(this IECTypeConverter converter, int type)
        {
            return converter.GetIECSize(type);
        }

        public static bool ValidateValue(this IECTypeConverter converter, int type, string value, ref object parsedValue, ref string errorText)
        {
            string error;
            bool ok = converter.ValidateValue(type, value, ref parsedValue, out error);
            errorText = error;
            return ok;
        }
    }
}
