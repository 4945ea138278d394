/*
 * Concrete wrappers over BaseFrameworkMutableEntity: one for any reference type, and one
 * restricted to MutableEntity subclasses.
 */
using Act.Framework.MutableEntities;

namespace Act.SDK.Mapping
{
    public class FrameworkEntity<U> : BaseFrameworkMutableEntity<U> where U : class
    {
        public FrameworkEntity(U value) : base(value)
        {
        }
    }

    public class FrameworkMutableEntity<U> : BaseFrameworkMutableEntity<U>  where U : MutableEntity
    {
        public FrameworkMutableEntity(U value) : base(value)
        {
        }
    }
}
