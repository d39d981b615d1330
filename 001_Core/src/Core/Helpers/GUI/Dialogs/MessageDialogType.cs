/*
 * Kinds of dialog message. Information is an alias of Info and shares its value.
 */
using System.ComponentModel;

namespace Core.Helpers.GUI.Dialogs {
  public enum MessageDialogType {
    [Description("InformationDialogTitle")]
    Info,
    Information = Info,

    [Description("Error")]
    Error
  }
}
