/*
 * Attachment kinds whose EnumMember strings are MIME-like type names.
 */
using System.Runtime.Serialization;

namespace Core.Helpers.SmartAssistant.Communication.Dto {
  public enum AttachmentType {
    [EnumMember(Value = "None")]
    None,

    [EnumMember(Value = "image/jpeg")]
    JpegBase64,

    [EnumMember(Value = "application/herocard")]
    HeroCard,

    [EnumMember(Value = "application/facecontext")]
    FaceContext,
    /// <summary>
    /// JpegBytes has no EnumMember value, unlike the other members.
    /// </summary>
    JpegBytes
  }
}
