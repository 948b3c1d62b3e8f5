using IxreLio.Common.Licensing.License;
using IxreLio.Common.Licensing.Local;

namespace IxreLio.Common.Api.Calculation.Parameters
{
    static class CalculationParameterController
    {
        /// <summary>
        /// Builds the parameters of the API function named by formula (its endpoint); null if there is no such function
        /// </summary>
        internal static CalculationParameters GetParams(string formula, object[] parameters)
        {
            if (string.IsNullOrEmpty(formula)) return null;

            var license = LicenseController.CurrentLicense ?? LocalLicenseController.ReadLicense();

            switch (formula.Trim().ToLowerInvariant())
            {
                case "comp_list": return new CompanyListParams(parameters, license);
                case "comp_nm": return new CompanyNameParams(parameters, license);
                case "country_series": return new CountrySeriesParams(parameters, license);
                case "sector_nm": return new SectorNameParams(parameters, license);
                default: return null;
            }
        }
    }
}
