/*
 * Annotation enums for assertion conditions, collection access kinds and implicit-use flags, where
 * the flags enums combine by bitwise OR.
 */
using System;

namespace BelveTra.Revit.FramingExtensions4D.Annotations;

public enum AssertionConditionType
{
    IS_TRUE = 0,
    IS_FALSE = 1,
    IS_NULL = 2,
    IS_NOT_NULL = 3
}

[Flags]
public enum CollectionAccessType
{
    None = 0,
    Read = 1,
    ModifyExistingContent = 2,
    /// <summary>
    /// The value 6 is ModifyExistingContent (2) plus bit 4, so it includes modifying existing
    /// content.
    /// </summary>
    UpdatedContent = 6
}

[Flags]
public enum ImplicitUseKindFlags
{
    /// <summary>
    /// The value 7 is Access (1) plus Assign (2) plus InstantiatedWithFixedConstructorSignature
    /// (4), without InstantiatedNoFixedConstructorSignature (8).
    /// </summary>
    Default = 7,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8
}
