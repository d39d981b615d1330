/*
 * Outcomes of connecting to a server. Connected is an alias of Success, both with the value 0, and
 * UnknownError follows with the value 1.
 */
using System.ComponentModel;

namespace Core.Helpers.Network {
  public enum ServerConnectionState {
    Success,
    Connected = Success,

    /// <summary>
    /// Each Description string gives the text for one failure; Success and ConnectionCancelled have
    /// none.
    /// </summary>
    [Description("ConnectionServerError2")]
    UnknownError,

    [Description("AuthenticationError")]
    AuthenticationError,

    [Description("ServerNotConfigured")]
    ServerNotConfigured,

    [Description("ErrorPort")]
    ErrorPort,

    [Description("AccessDenied")]
    AccessDenied,

    [Description("NoRightsToConnect")]
    NoRightsToConnect,

    [Description("SessionLimitExcessErrorMsg")]
    SessionLimitExcess,

    [Description("SessionTimePeriodBanErrorMsg")]
    SessionTimePeriodBan,

    [Description("ConnectionRefusedError")]
    ConnectionRefused,

    [Description("MobileDevicesAreNotAllowedError")]
    MobileDevicesAreNotAllowed,


    ConnectionCancelled,

    /// <summary>
    /// ConfigurationUploadError has the same Description string as UnknownError, so both show the
    /// same text.
    /// </summary>
    [Description("ConnectionServerError2")]
    ConfigurationUploadError,

    [Description("RetreiveConfigurationError")]
    RetreiveConfigurationError,

    [Description("UserBlocked")]
    UserBlocked,

    [Description("HttpsNotSupported")]
    HttpsNotSupported
  }
}
