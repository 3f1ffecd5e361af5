using System;

namespace Ralmetra.Core.AudioPlayer.Annotations
{
    /// <summary>
    /// Flag values combine bitwise, so each named member keeps its own bit.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Equals 7, covering access, assignment and instantiation with a fixed constructor
        /// signature.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>
        /// Only entity marked with attribute considered used
        /// </summary>
        Access = 1,
        /// <summary>
        /// Indicates implicit assignment to a member
        /// </summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// Indicates implicit instantiation of a type
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    /// <summary>
    /// Specify what is considered to be used implicitly
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        /// <summary>
        /// Entity marked with attribute itself.
        /// </summary>
        Itself = 1,
        /// <summary>Members of entity marked with attribute</summary>
        Members = 2,
        /// <summary>Entity marked with attribute and all its members</summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Kind of access made to a collection
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// No access to the collection.
        /// </summary>
        None = 0,
        /// <summary>
        /// The collection is only read.
        /// </summary>
        Read = 1,
        /// <summary>
        /// Existing items are modified without adding or removing any.
        /// </summary>
        ModifyExistingContent = 2,
        /// <summary>
        /// Equals 6: includes modifying existing content plus the separate bit 4 for added content.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }

    /// <summary>
    /// Not a flags type; the values are exclusive choices.
    /// </summary>
    public enum AssertionConditionType {
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to true
        /// </summary>
        IS_TRUE,
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to false
        /// </summary>
        IS_FALSE,
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to null value
        /// </summary>
        IS_NULL,
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to not null value
        /// </summary>
        IS_NOT_NULL,
    }
}
