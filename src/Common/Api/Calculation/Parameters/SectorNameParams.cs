/*
 * Declares the "sector_nm" call, shaped like the company-name call: one argument sent as the
 * string "searchby". When the count differs, the set is invalid with a message.
 */
using IxreLio.Common.Licensing.License;

namespace IxreLio.Common.Api.Calculation.Parameters
{
    class SectorNameParams : CalculationParameters
    {

        internal SectorNameParams(object[] parameters, LicenseData license) : base(license)
        {
            Endpoint = "sector_nm";
            if (parameters == null || parameters.Length != 1) 
            {
                IsValid = false;
                ValidationErrorMessage = "Please provide 1 parameter (search by) for this function";
                return; 
            }
            AddParam("searchby", parameters[0], typeof(string), 3);
        }
    }
}
