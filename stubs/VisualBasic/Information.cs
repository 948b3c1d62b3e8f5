// Stand-in for Microsoft.VisualBasic (Information.TypeName), which mono here lacks.
using System;

namespace Microsoft.VisualBasic
{
    public static class Information
    {
        /// <summary>The name of the object's type as Visual Basic names it: "Nothing" for null, VB names for
        /// the primitive types, "X()" for arrays, else the class name (e.g. "Range").</summary>
        public static string TypeName(object VarName)
        {
            if (VarName == null) return "Nothing";
            var type = VarName.GetType();
            var suffix = "";
            while (type.IsArray)
            {
                suffix += "(" + new string(',', type.GetArrayRank() - 1) + ")";
                type = type.GetElementType();
            }
            return VbName(type) + suffix;
        }

        private static string VbName(Type type)
        {
            switch (type.IsEnum ? TypeCode.Object : Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return "Boolean";
                case TypeCode.Byte: return "Byte";
                case TypeCode.SByte: return "SByte";
                case TypeCode.Int16: return "Short";
                case TypeCode.UInt16: return "UShort";
                case TypeCode.Int32: return "Integer";
                case TypeCode.UInt32: return "UInteger";
                case TypeCode.Int64: return "Long";
                case TypeCode.UInt64: return "ULong";
                case TypeCode.Single: return "Single";
                case TypeCode.Double: return "Double";
                case TypeCode.Decimal: return "Decimal";
                case TypeCode.DateTime: return "Date";
                case TypeCode.Char: return "Char";
                case TypeCode.String: return "String";
            }
            if (type == typeof(object)) return "Object";
            var name = type.Name;
            var tick = name.IndexOf('`');
            return tick < 0 ? name : name.Substring(0, tick);
        }
    }
}
