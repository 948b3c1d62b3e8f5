/*
 * Holds the details of a failed method call: the method name, the source name, the add-in's
 * OfficeAppInformation and a list of exception entries, each with its text and a hard-error flag.
 */
using System;
using System.Collections.Generic;
using IxreLio.Common.Errors;

namespace IxreLio.Common.Usage
{
    public class ErrorInformation
    {
        public string name { get; set; }
        public string source { get; set; }
        public OfficeAppInformation app_info { get; set; }
        public List<ErrorItem> items { get; set; }

        public ErrorInformation() { }

        public ErrorInformation(string methodName, MethodSource methodSource, Exception e, bool isHardError)
        {
            // Enum.GetName returns null when methodSource is not a defined MethodSource value.
            source = Enum.GetName(typeof(MethodSource), methodSource);
            name = methodName;
            app_info = ThisAddIn.Instance.OfficeAppInformation;
            Add(e, isHardError);
        }

        public void Add(Exception e, bool hardError)
        {
            // Filled in lazily so that instances created with the parameterless constructor still
            // pick up app_info on their first Add.
            if (app_info == null)
            {
                app_info = ThisAddIn.Instance.OfficeAppInformation;
            }

            // A null exception adds no item, and items stays null if no item was ever added.
            if (e == null) { return; }

            if (items == null)
            {
                items = new List<ErrorItem>();
            }

            items.Add(new ErrorItem(e, hardError));
        }
    }

    public class ErrorItem
    {
        public string message { get; set; }
        public bool is_hard_error { get; set; }

        public ErrorItem(Exception e, bool hardError)
        {
            if (e == null) { return; }

            // Exception.ToString includes the type, the message, the stack trace and any inner
            // exceptions, not only Message.
            message = e.ToString();
            is_hard_error = hardError;
        }
    }
}
