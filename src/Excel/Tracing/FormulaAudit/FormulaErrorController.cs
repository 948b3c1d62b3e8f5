/*
 * Turns a cell value into display text: integers are matched against the error codes and replaced
 * by their message, other numbers get number formatting, arrays become a placeholder and anything
 * else uses its own ToString.
 */
using System;

namespace IxreLio.Excel.Tracing.FormulaAudit
{
    internal static class FormulaErrorController
    {
        private const long ERR_NULL = -2146826288L;
        private const long ERR_REF = -2146826265L;
        private const long ERR_DIV0 = -2146826281L;
        private const long ERR_VALUE = -2146826273L;
        private const long ERR_NAME = -2146826259L;
        private const long ERR_NUM = -2146826252L;
        private const long ERR_NA = -2146826246L;
        private const long ERR_GETTINGDATA = -2146826245L;

        private const string ERR_MSG_NULL = "#NULL!";
        private const string ERR_MSG_REF = "#REF!";
        private const string ERR_MSG_DIV0 = "#DIV/0!";
        private const string ERR_MSG_VALUE = "#VALUE!";
        private const string ERR_MSG_NAME = "#NAME?";
        private const string ERR_MSG_NUM = "#NUM!";
        private const string ERR_MSG_NA = "#N/A";
        private const string ERR_MSG_GETTINGDATA = "#GETTING_DATA";

        internal static string GetValue(object value)
        {
            // Parsing the string form sends any integral value here, so a double 5.0 (string "5")
            // returns "5" from the default case, not a formatted decimal.
            if (long.TryParse(Convert.ToString(value), out long longValue))
                switch (longValue)
                {
                    case ERR_NULL: return ERR_MSG_NULL;
                    case ERR_REF: return ERR_MSG_REF;
                    case ERR_DIV0: return ERR_MSG_DIV0;
                    case ERR_VALUE: return ERR_MSG_VALUE;
                    case ERR_NAME: return ERR_MSG_NAME;
                    case ERR_NUM: return ERR_MSG_NUM;
                    case ERR_NA: return ERR_MSG_NA;
                    case ERR_GETTINGDATA: return ERR_MSG_GETTINGDATA;
                    default: return string.Format("{0}", longValue);
                }
            // N formatting uses the current culture, e.g. 1234.5 gives "1,234.50" under en-US.
            if (double.TryParse(Convert.ToString(value), out double doubleValue))
                return string.Format("{0:N}", doubleValue);
            // An array's string form is its type name, which parses as neither number, so it
            // reaches this check.
            if (value.GetType().IsArray)
                return "[Array]";
            return value.ToString();
        }
    }
}
