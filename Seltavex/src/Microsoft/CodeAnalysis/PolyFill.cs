namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Declared locally so the compiler can emit its nullable attributes on a target framework that
    /// lacks them.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute { }
}
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Carries nullability per type position; the byte array form covers nested generic arguments.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
        AllowMultiple = false, Inherited = false)
    ]
    internal sealed class NullableAttribute : Attribute
    {
        // Stores the array of bytes that represent the nullability levels.
        public readonly byte[] NullableFlags;
        /// <summary>
        /// Initializes the attribute with a single non-negative value (such as on a field or parameter)
        /// </summary>
        public NullableAttribute(byte value) { NullableFlags = new byte[] { value }; }
        /// <summary>
        /// Initializes the attribute with the specified array of nullability flags.
        /// </summary>
        public NullableAttribute(byte[] transformFlags) { NullableFlags = transformFlags; }
    }

    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate,
        AllowMultiple = false, Inherited = false)
    ]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Default nullability for members inside the annotated scope, so they need no
        /// NullableAttribute of their own.
        /// </summary>
        public readonly byte Flag;
        /// <summary>
        /// Used to specify the nullability context for a method, constructor, or delegate.
        /// </summary>
        public NullableContextAttribute(byte flag) { Flag = flag; }
    }
}
