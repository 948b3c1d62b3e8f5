/*
 * Collects a request's parameters into a JObject, checking each one's type and bounds as
 * subclasses add it, and later writes them after the user's license fields as one JSON body.
 * Subclasses call AddParam in turn. The first failing check sets IsValid to false and records its
 * message, and every later AddParam call then does nothing, so ValidationErrorMessage always
 * describes the first bad parameter. GetParams writes member_nm, system_id and check_hash first,
 * then the parameters in the order they were added.
 */
using System;
using IxreLio.Common.Licensing.License;
using Newtonsoft.Json.Linq;

namespace IxreLio.Common.Api.Calculation.Parameters
{
    abstract class CalculationParameters
    {
        private readonly LicenseData _license;
        private readonly JObject _params = new JObject();

        internal string Endpoint { get; set; }
        internal bool IsValid { get; set; } = true;
        internal string ValidationErrorMessage { get; set; }

        protected CalculationParameters(LicenseData license)
        {
            _license = license;
        }

        /// <summary>
        /// Adds a parameter after checking its type; min/max are the length bounds of a string or the range of an int
        /// </summary>
        protected void AddParam(string key, object value, Type type, int min = int.MinValue, int max = int.MaxValue)
        {
            // Once a parameter has failed, the rest are skipped so the first error message is
            // kept.
            if (!IsValid) return;

            if (type == typeof(string))
            {
                if (!(value is string s))
                {
                    SetInvalid($"The parameter {key} must be a text.");
                    return;
                }
                // With min 1 and max 10, an empty string fails with "between 1 and 10". When only
                // min is given, max stays int.MaxValue and the "at least" wording is used.
                // Math.Max keeps the default int.MinValue out of the message.
                if (s.Length < min || s.Length > max)
                {
                    SetInvalid(max == int.MaxValue
                        ? $"The parameter {key} must be at least {min} characters long."
                        : $"The parameter {key} must be between {Math.Max(min, 0)} and {max} characters long.");
                    return;
                }
                // JObject.Add throws when the key is already present, so each key may be added
                // only once.
                _params.Add(key, s);
            }
            else if (type == typeof(int))
            {
                if (!TryGetInt(value, out int i))
                {
                    SetInvalid($"The parameter {key} must be a whole number.");
                    return;
                }
                if (i < min || i > max)
                {
                    // With min 1 and max 100, a value of 250 from a cell (250.0) converts, then
                    // fails here.
                    SetInvalid($"The parameter {key} must be between {min} and {max}.");
                    return;
                }
                _params.Add(key, i);
            }
            else
            {
                // For any other type, null always fails, and so does a value that is not an
                // instance of the type or a subclass of it.
                if (value == null || !type.IsInstanceOfType(value))
                {
                    SetInvalid($"The parameter {key} must be of type {type.Name}.");
                    return;
                }
                _params.Add(key, JToken.FromObject(value));
            }
        }

        /// <summary>
        /// The JSON request body: the user's license data followed by the parameters
        /// </summary>
        internal string GetParams()
        {
            // A null license still writes the three fields, each with a null value.
            var json = new JObject(
                new JProperty("member_nm", _license?.member_nm),
                new JProperty("system_id", _license?.system_id),
                new JProperty("check_hash", _license?.check_hash));
            // The parameters follow the license fields, so a parameter named like one of them
            // would make Add throw.
            foreach (var p in _params.Properties())
                json.Add(p.Name, p.Value);
            return json.ToString();
        }

        private void SetInvalid(string message)
        {
            IsValid = false;
            ValidationErrorMessage = message;
        }

        // numbers from VBA / Excel cells arrive as short, int, long or double
        private static bool TryGetInt(object value, out int i)
        {
            i = 0;
            switch (value)
            {
                case int v: i = v; return true;
                case short v: i = v; return true;
                case byte v: i = v; return true;
                case long v when v >= int.MinValue && v <= int.MaxValue: i = (int)v; return true;
                // 3.0 gives 3, while 3.5 and 1e10 return false. A long outside the int range also
                // falls through to false.
                case double d when d == Math.Floor(d) && d >= int.MinValue && d <= int.MaxValue: i = (int)d; return true;
                case float f when f == Math.Floor(f) && f >= int.MinValue && f <= int.MaxValue: i = (int)f; return true;
                case decimal m when m == Math.Floor(m) && m >= int.MinValue && m <= int.MaxValue: i = (int)m; return true;
                default: return false;
            }
        }
    }
}
