using System;

namespace alroVel
{
    /// <summary>Marks a member that is wider visible than needed only for tests.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class VisibleForTestOnlyAttribute : Attribute
    {
    }
}
