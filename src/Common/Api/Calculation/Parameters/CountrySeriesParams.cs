/*
 * Declares the "country_series" call with exactly four arguments, mapped in order to
 * "country_iso", "day", "period_m" and "data". "period_m" is an int passed with the extra values 0
 * and 100, and any other count marks the set invalid.
 */
using IxreLio.Common.Licensing.License;

namespace IxreLio.Common.Api.Calculation.Parameters
{
    class CountrySeriesParams : CalculationParameters
    {
        internal CountrySeriesParams(object[] parameters, LicenseData license) : base(license)
        {
            Endpoint = "country_series";
            if (parameters == null || parameters.Length != 4)
            {
                IsValid = false;
                ValidationErrorMessage = "Please provide 4 parameters (country, day, period & data) for this function";
                return;
            }
            AddParam("country_iso", parameters[0], typeof(string));
            AddParam("day", parameters[1], typeof(string));
            AddParam("period_m", parameters[2], typeof(int), 0, 100);
            AddParam("data", parameters[3], typeof(string));
        }
    }
}
