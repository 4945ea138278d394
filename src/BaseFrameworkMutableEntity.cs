/*
 * Base wrapper around a framework object of reference type U; EntityType reports the static type
 * U, not the runtime type of Value.
 */
using System;

namespace Act.SDK.Mapping
{
    public abstract class BaseFrameworkMutableEntity<U> where U : class
    {
        public virtual U Value { get; protected set; }

        public Type EntityType
        {
            get { return typeof(U); }
        }

        public BaseFrameworkMutableEntity(U value)
        {
            Value = value;
        }
    }
}
