using System;
using System.Web.Http.ModelBinding;

namespace Act.SDK.Mapping.Exceptions
{
    /// <summary>
    /// Carries every validation error of one mapping call, keyed by field name.
    /// </summary>
    public class ModelStateException : Exception
    {
        public ModelStateException(string message) : base(message)
        {
        }

        public ModelStateDictionary ModelState { get; set; }
    }
}
