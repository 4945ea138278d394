using Act.Framework;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.SDK.Mapping.Exceptions;

namespace Act.SDK.Mapping
{
    /// <summary>
    /// Wraps Act.Framework's <see cref="ActFramework" /> class and provides the services required to create an instance of an IActInterface.
    /// </summary>
    public class ActFrameworkWrapper : IActFrameworkWrapper
    {
        public ActFramework ActFramework { get; set; }


        /// <summary>
        /// Initializes an instance of the <see cref="ActFrameworkWrapper" /> class.
        /// </summary>
        /// <param name="framework">The object implementing the service for the <see cref="IActFrameworkWrapper" /> instance being created.</param>
        public ActFrameworkWrapper(ActFramework framework)
        {
            ActFramework = framework;
        }

        /// <summary>
        /// Gets an instance of the <see cref="CriteriaColumn" /> type for the specified property.
        /// </summary>
        /// <param name="propertyFieldDescriptor">An instance of an <see cref="ICustomFieldInfo" /> representing the specified field.</param>
        /// <param name="name">The entity property being mapped.</param>
        /// <returns>An instance of the <see cref="CriteriaColumn" /> type for the specified <see cref="ICustomFieldInfo" />, if it is supported on the Act! side.</returns>
        public CriteriaColumn GetCriteriaColumn(ICustomFieldInfo propertyFieldDescriptor, string name)
        {
            // Only mutable entity field descriptors can be turned into criteria columns; a null
            // field info or any other descriptor type ends in the exception below.
            var descriptor = propertyFieldDescriptor?.Descriptor as MutableEntityFieldDescriptor;

            if (descriptor != null)
            {
                return ActFramework.Lookups.GetCriteriaColumn(descriptor);
            }

            // The error names the descriptor when one exists and otherwise uses the mapped
            // property name. A non-null field info whose Descriptor is null throws
            // NullReferenceException here instead.
            throw new InvalidColumnException(string.Format("Act! does not support filtering on {0}", (propertyFieldDescriptor != null ? propertyFieldDescriptor.Descriptor.Name : null) ?? name));
        }

    }
}
