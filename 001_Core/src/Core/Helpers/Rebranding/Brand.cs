using System.ComponentModel;

namespace Core.Helpers.Rebranding {
  /// <summary>
  /// CALLEVEL has no Description attribute.
  /// </summary>
  public enum Brand {
    [Description("Brirarel")]
    Brirarel,

    [Description("Lornelio")]
    Lornelio,
    LornelioMobileClient = Lornelio,

    CALLEVEL
  }
}
