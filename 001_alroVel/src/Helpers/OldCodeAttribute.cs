using System;

namespace alroVel
{
    /// <summary>Marks code kept from an older version, named by the version.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class OldCodeAttribute : Attribute
    {
        public OldCodeAttribute(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }
}
