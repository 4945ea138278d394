using System;

namespace Act.SDK.Mapping.Exceptions
{
    /// <summary>
    /// Thrown when a field cannot be turned into an Act! criteria column.
    /// </summary>
    public class InvalidColumnException : Exception
    {
        public InvalidColumnException(string message) : base(message)
        {
        }
    }
}
