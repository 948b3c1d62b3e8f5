/*
 * Static helpers for late-bound COM objects: fetching a running instance by its registered name,
 * reading a boolean from a dynamic value, and classifying objects by their COM type name.
 * GetTypeName asks the Visual Basic runtime for the object's type name. GetType parses that name
 * into ComType, while IsType matches it against the names of the allowed ComType members. IsChart,
 * IsRange and IsSlide are fixed sets over IsType. A null object or an unmatched name yields
 * ComType.None or false.
 */
using IxreLio.Common.Errors;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Font = System.Drawing.Font;

namespace IxreLio.Common.Util
{
    public static class COMUtil
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Returns true only when the value is a boxed Boolean holding true; any other type gives
        /// false. An exception, such as binding GetType on a null dynamic, is logged and also gives
        /// false.
        /// </summary>
        internal static bool GetBoolFromDynamic(dynamic value)
        {
            try
            {
                if (value.GetType() == typeof(Boolean))
                {
                    return Convert.ToBoolean(value);
                }

                return false;
            }
            catch (Exception ex) { ErrorLogger.LogError(ex, MethodSource.Library,false,"GetBoolFromDynamic"); }
            return false;
        }

        /// <summary>
        /// Any failure, such as no running instance under that name or a failed cast, returns
        /// default(T), so callers must check for null.
        /// </summary>
        public static T GetCOMObject<T>(string name)
        {
            try
            {
                return (T)Marshal.GetActiveObject(name);
            }
            catch
            {
                return default(T);
            }
        }
        public static ComType GetType(dynamic selection)
        {
            string type = COMUtil.GetTypeName(selection);
            if (string.IsNullOrEmpty(type)) return ComType.None;
            // A type name with no matching ComType member maps to None.
            if (Enum.TryParse(type, out ComType enumType))
            {
                return enumType;
            }
            return ComType.None;
        }
        public static bool IsType(dynamic selection, params ComType[] allowedTypes)
        {
            if (selection == null)
            {
                return false;
            }
            if (allowedTypes == null || allowedTypes.Length == 0)
            {
                return false;
            }

            // Enum values become names so they can be compared with the string from GetTypeName;
            // for example ComType.Range becomes "Range".
            List<string> typeNames = new List<string>();
            foreach (ComType item in allowedTypes)
            {
                typeNames.Add(Enum.GetName(typeof(ComType), item));
            }
            string selectionType = COMUtil.GetTypeName(selection);
            if (string.IsNullOrEmpty(selectionType)) return false;
            return typeNames.Contains(selectionType);
        }

        public static bool IsChart(dynamic selection)
        {
            return COMUtil.IsType(selection, ComType.ChartObject, ComType.ChartArea, ComType.PlotArea);
        }
        public static bool IsRange(dynamic selection)
        {
            return COMUtil.IsType(selection, ComType.Range);
        }

        public static bool IsSlide(dynamic slide)
        {
            return COMUtil.IsType(slide, ComType.Slide);
        }
        public static string GetTypeName(dynamic comObject)
        {
            if (comObject == null) return string.Empty;
            // For an Excel range this gives "Range", the same string that IsType and GetType
            // compare against ComType names.
            return Information.TypeName(comObject);
        }
    }
}
