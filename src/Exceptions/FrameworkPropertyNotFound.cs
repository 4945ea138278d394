using System;

namespace Act.SDK.Mapping.Exceptions
{
    /// <summary>
    /// Thrown when ActFramework has no MutableEntityManager property of the given name.
    /// </summary>
    public class FrameworkPropertyNotFound : Exception
    {
        public FrameworkPropertyNotFound(string message) : base(message)
        {
        }
    }
}
