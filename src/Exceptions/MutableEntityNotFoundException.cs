using System;

namespace Act.SDK.Mapping.Exceptions
{
    /// <summary>
    /// Thrown when a type given as an Act! entity does not derive from MutableEntity.
    /// </summary>
    public class MutableEntityNotFoundException : Exception
    {
        public MutableEntityNotFoundException(string message) : base(message)
        {
        }
    }
}
