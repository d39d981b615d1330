/*
 * Holds the parameter key under which a dialog reports a failure exception.
 */
using Prism.Services.Dialogs;

namespace Core.Helpers.Services
{
    public class CustomDialogParameters : DialogParameters
    {
        public const string ExceptionParametersName = "Exception";
    }
}
