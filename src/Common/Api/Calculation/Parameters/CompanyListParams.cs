/*
 * Declares the "comp_list" call. It needs exactly two arguments, sent as the strings "industry"
 * and "region", and otherwise marks itself invalid with a message.
 */
using IxreLio.Common.Licensing.License;

namespace IxreLio.Common.Api.Calculation.Parameters
{
    class CompanyListParams : CalculationParameters
    {
        internal CompanyListParams(object[] parameters, LicenseData license) : base(license)
        {
            Endpoint = "comp_list";
            if (parameters == null || parameters.Length != 2) 
            { 
                IsValid = false;
                ValidationErrorMessage = "Please provide 2 parameters (industry & region) for this function";
                return; 
            }
            AddParam("industry", parameters[0], typeof(string));
            AddParam("region", parameters[1], typeof(string));
        }
    }
}
