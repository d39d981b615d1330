using System;
namespace Core.Helpers.Annotations {
  [Flags]
  public enum ImplicitUseKindFlags {
    /// <summary>
    /// Default combines Access, Assign and InstantiatedWithFixedConstructorSignature, so it equals
    /// 7; each member is its own bit so they can be ORed.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8
  }

  [Flags]
  public enum ImplicitUseTargetFlags {
    /// <summary>
    /// Default equals Itself (1), so it is not the same as WithMembers (3).
    /// </summary>
    Default = Itself,
    Itself = 1,
    Members = 2,
    WithMembers = Itself | Members,
    WithInheritors = 4
  }

  /// <summary>
  /// UpdatedContent includes the ModifyExistingContent bit: 2 | 4 = 6, so a test for
  /// ModifyExistingContent also matches it.
  /// </summary>
  [Flags]
  public enum CollectionAccessType {
    /// <summary>Method does not use or modify content of the collection.</summary>
    None = 0,
    /// <summary>Method only reads content of the collection but does not modify it.</summary>
    Read = 1,
    /// <summary>Method can change content of the collection but does not add new elements.</summary>
    ModifyExistingContent = 2,
    /// <summary>Method can add new elements to the collection.</summary>
    UpdatedContent = ModifyExistingContent | 4
  }
}
