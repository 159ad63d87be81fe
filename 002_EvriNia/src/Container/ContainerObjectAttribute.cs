/*
 * Class-only marker attribute that carries no data.
 */
using System;

namespace EvriNia.Container
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContainerObjectAttribute : Attribute
    {
    }
}
