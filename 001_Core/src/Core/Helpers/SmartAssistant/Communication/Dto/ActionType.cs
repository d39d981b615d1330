/*
 * Smart assistant action kinds. Each EnumMember Value equals its member name, and serializers that
 * honour EnumMember read and write these strings. Renaming a member keeps its serialized string
 * only as long as its Value stays the same.
 */
using System.Runtime.Serialization;

namespace Core.Helpers.SmartAssistant.Communication.Dto {
  public enum ActionType {
    [EnumMember(Value = "ImBack")]
    ImBack,

    [EnumMember(Value = "ShowCamera")]
    ShowCamera,

    [EnumMember(Value = "ShowView")]
    ShowView,

    [EnumMember(Value = "ShowHelp")]
    ShowHelp,

    [EnumMember(Value = "ChangeSystem")]
    ChangeSystem,

    [EnumMember(Value = "OpenPhoto")]
    OpenPhoto,

    [EnumMember(Value = "ClearContext")]
    ClearContext,

    [EnumMember(Value = "EnableMicrophone")]
    EnableMicrophone,

    [EnumMember(Value = "ShowAllCommands")]
    ShowAllCommands
  }
}
