using System.Diagnostics.CodeAnalysis;

// ReSharper disable CheckNamespace
namespace System.Runtime.CompilerServices
{
  /// <summary>
  /// https://github.com/dotnet/runtime/blob/v6.0.3/src/libraries/System.Private.CoreLib/src/System/Runtime/CompilerServices/AsyncMethodBuilderAttribute.cs
  /// </summary>
  [AttributeUsage( AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Enum | AttributeTargets.Delegate | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = false, AllowMultiple = false )]
  [ExcludeFromCodeCoverage]
  internal sealed class AsyncMethodBuilderAttribute : Attribute
  {
    public AsyncMethodBuilderAttribute( Type builderType ) => BuilderType = builderType;

    public Type BuilderType
    {
      get;
    }
  }

  /// <summary>
  /// https://github.com/dotnet/runtime/blob/v6.0.3/src/libraries/System.Private.CoreLib/src/System/Runtime/CompilerServices/InterpolatedStringHandlerAttribute.cs
  /// </summary>
  [AttributeUsage( AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false )]
  [ExcludeFromCodeCoverage]
  internal sealed class InterpolatedStringHandlerAttribute : Attribute
  {
    public InterpolatedStringHandlerAttribute() { }
  }

  /// <summary>
  /// https://github.com/dotnet/runtime/blob/v6.0.3/src/libraries/System.Private.CoreLib/src/System/Runtime/CompilerServices/ModuleInitializerAttribute.cs
  /// </summary>
  [AttributeUsage( AttributeTargets.Method, Inherited = false )]
  [ExcludeFromCodeCoverage]
  internal sealed class ModuleInitializerAttribute : Attribute
  {
    public ModuleInitializerAttribute() { }
  }

  /// <summary>
  /// https://github.com/dotnet/runtime/blob/v6.0.3/src/libraries/System.Private.CoreLib/src/System/Runtime/CompilerServices/RequiredMemberAttribute.cs
  /// </summary>
  [AttributeUsage( AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false )]
  [ExcludeFromCodeCoverage]
  internal sealed class RequiredMemberAttribute : Attribute
  {
    public RequiredMemberAttribute() { }
  }
}

// ReSharper restore CheckNamespace

// ReSharper disable CheckNamespace
namespace System.Diagnostics.CodeAnalysis
{
  /// <summary>
  /// https://github.com/dotnet/runtime/blob/v6.0.3/src/libraries/System.Private.CoreLib/src/System/Diagnostics/CodeAnalysis/DoesNotReturnAttribute.cs
  /// </summary>
  [AttributeUsage( AttributeTargets.Method, Inherited = false )]
  [ExcludeFromCodeCoverage]
  internal sealed class DoesNotReturnAttribute : Attribute
  {
  }

  /// <summary>
  /// https://github.com/dotnet/runtime/blob/v6.0.3/src/libraries/System.Private.CoreLib/src/System/Diagnostics/CodeAnalysis/MaybeNullWhenAttribute.cs
  /// </summary>
  [ExcludeFromCodeCoverage]
  [AttributeUsage( AttributeTargets.Parameter, Inherited = false )]
  internal sealed class MaybeNullWhenAttribute : Attribute
  {
    /// <summary>Initializes the attribute with the specified return value condition.</summary>
    /// <param name="returnValue">
    /// The return value condition. If the method returns this value, the associated parameter may be null.
    /// </param>
    public MaybeNullWhenAttribute( bool returnValue ) => ReturnValue = returnValue;

    /// <summary>Gets the return value condition.</summary>
    public bool ReturnValue
    {
      get;
    }
  }

  /// <summary>
  /// https://github.com/dotnet/runtime/blob/v6.0.3/src/libraries/System.Private.CoreLib/src/System/Diagnostics/CodeAnalysis/NotNullWhenAttribute.cs
  /// </summary>
  [AttributeUsage( AttributeTargets.Parameter, Inherited = false )]
  [ExcludeFromCodeCoverage]
  internal sealed class NotNullWhenAttribute : Attribute
  {
    /// <summary>Initializes the attribute with the specified return value condition.</summary>
    /// <param name="returnValue">
    /// The return value condition. If the method returns this value, the associated parameter will not be null.
    /// </param>
    public NotNullWhenAttribute( bool returnValue ) => ReturnValue = returnValue;

    /// <summary>Gets the return value condition.</summary>
    public bool ReturnValue
    {
      get;
    }
  }

  /// <summary>
  /// https://github.com/dotnet/runtime/blob/v6.0.3/src/libraries/System.Private.CoreLib/src/System/Diagnostics/CodeAnalysis/SetsRequiredMembersAttribute.cs
  /// </summary>
  [AttributeUsage( AttributeTargets.Constructor, AllowMultiple = false, Inherited = false )]
  [ExcludeFromCodeCoverage]
  internal sealed class SetsRequiredMembersAttribute : Attribute
  {
    public SetsRequiredMembersAttribute() { }
  }

  /// <summary>
  /// https://github.com/dotnet/runtime/blob/v6.0.3/src/libraries/System.Private.CoreLib/src/System/Diagnostics/CodeAnalysis/UnscopeRefAttribute.cs
  /// </summary>
  [AttributeUsage( AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false, Inherited = false )]
  [ExcludeFromCodeCoverage]
  internal sealed class UnscopedRefAttribute : Attribute
  {
    public UnscopedRefAttribute() { }
  }
}

// ReSharper restore CheckNamespace
