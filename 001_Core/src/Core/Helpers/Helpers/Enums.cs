using System.ComponentModel;

namespace Core.Helpers.Helpers {
  /// <summary>
  /// Numeric values are fixed explicitly, so keep them stable when adding members.
  /// </summary>
  public enum ProportionMode {
    [Description("Auto")]
    Auto = 0,

    [Description("NotSave")]
    NotSave = 1,

    [Description("Save")]
    Save = 2,

    // The frame fills its view whatever the proportions: what NotSave gives.
    Stretch = NotSave, Stretched = NotSave
  }

  /// <summary>
  /// Разметка окна
  /// </summary>
  public enum GridType {
    /// <summary>
    /// Except for the custom layouts and List, a value equals its cell count. The custom layouts
    /// add 100 to the count (6 becomes 106) so they do not clash with the plain layouts.
    /// </summary>
    None = 0,

    /// <summary>
    /// Одна картинка
    /// </summary>
    One = 1,

    /// <summary>
    /// Две картинки
    /// </summary>
    Two = 2,

    /// <summary>
    /// 4 картинки
    /// </summary>
    Four = 4,

    /// <summary>
    /// 6 картинок.
    /// 2 ряда: 3 сверху, 3 снизу
    /// </summary>
    Six = 6,

    /// <summary>
    /// Custom 6 ячеек.
    /// 2 большие 4 маленькие: 2 большие слева, 4 маленькие справа.
    /// </summary>
    SixCustom = 106,

    /// <summary>
    /// 8 картинок.
    /// Две строки: 4 сверху, 4 снизу
    /// </summary>
    Eight = 8,

    /// <summary>
    /// Custom 8 ячеек.
    /// 2 большие 6 маленьких: 2 большие слева, 6 маленькие справа.
    /// </summary>
    EightCustom = 108,

    /// <summary>
    /// 15 картинок.
    /// Три строки: 5 сверху, 5 по центру, 5 снизу.
    /// </summary>
    Fifteen = 15,

    /// <summary>
    /// 16 и больше картинок.
    /// Список.
    /// </summary>
    List = int.MaxValue
  }

  /// <summary>
  /// Description text names the language; the values 0 and 1 are fixed.
  /// </summary>
  public enum Language {
    [Description("Russian")]
    Ru = 0,

    [Description("English")]
    En = 1
  }
}
