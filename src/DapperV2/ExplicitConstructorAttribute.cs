using System;
namespace DapperV2
{
    /// <summary>
    /// The dim constructor attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false)]
    public sealed class ExplicitConstructorAttribute : Attribute
    {
    }
}
