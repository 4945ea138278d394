/*
 * Wraps one entity PropertyInfo and passes reads and writes through to it, while HasSetMethod lets
 * CreateHint choose between two-way and read-only mapping.
 */
using System;
using System.Reflection;

namespace Act.SDK.Mapping
{
    /// <summary>
    /// The entity property that a model property maps to directly.
    /// </summary>
    public class PropertyResolver
    {
        private readonly PropertyInfo property;

        public PropertyResolver(PropertyInfo property)
        {
            this.property = property;
        }

        public string Name
        {
            get { return property.Name; }
        }

        public Type PropertyType
        {
            get { return property.PropertyType; }
        }

        public bool HasSetMethod
        {
            // GetSetMethod() without arguments returns only a public setter, so a private setter
            // such as Contact.ID's counts as none.
            get { return property.GetSetMethod() != null; }
        }

        public object GetValue(object entity)
        {
            return property.GetValue(entity);
        }

        public void SetValue(object entity, object value)
        {
            property.SetValue(entity, value);
        }

        /// <summary>
        /// No conversion happens here; PropertyInfo.SetValue throws ArgumentException when the
        /// value does not fit the property type.
        /// </summary>
        public void SetValue<T>(object entity, T value)
        {
            property.SetValue(entity, value);
        }
    }
}
