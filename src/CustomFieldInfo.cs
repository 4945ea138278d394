/*
 * Implements ICustomFieldInfo by forwarding reads, writes and type queries to a PropertyDescriptor
 * held in the virtual FieldDescriptor property, which subclasses override with typed storage.
 * GetDefault combines a type-based fallback with an optional DefaultFieldValueAttribute.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Act.Framework.MutableEntities;

namespace Act.SDK.Mapping
{
    /// <summary>
    /// Wraps a System.ComponentModel.PropertyDescriptor to provide the properties required by the ICustomFieldInfo interface
    /// </summary>
    public class CustomFieldInfo : ICustomFieldInfo
    {
        public CustomFieldInfo() { }
        /// <summary>
        /// Assigns through the virtual property, so in a subclass the override's setter runs during
        /// this base constructor.
        /// </summary>
        public CustomFieldInfo(PropertyDescriptor fieldDescriptor)
        {
            FieldDescriptor = fieldDescriptor;
        }
        public bool AcceptsNull { get; set; }

        public PropertyDescriptor Descriptor { get { return FieldDescriptor; } }

        protected virtual PropertyDescriptor FieldDescriptor { get; set; }

        public object GetDefault
        {
            get
            {
                object defaultVal = null;
                // Only non-nullable value types other than DateTime and TimeSpan get a
                // zero-initialised fallback, for example 0 for int or false for bool; every other
                // type falls back to null.
                if (FieldDescriptor.PropertyType.IsValueType && Nullable.GetUnderlyingType(FieldDescriptor.PropertyType) == null && FieldDescriptor.PropertyType != typeof(DateTime) && FieldDescriptor.PropertyType != typeof(TimeSpan))
                {
                    defaultVal = Activator.CreateInstance(FieldDescriptor.PropertyType);
                }
                try
                {
                    // The match uses the exact attribute type, so subclasses of
                    // DefaultFieldValueAttribute are not found; when AcceptsNull is true the
                    // attribute is ignored, and any exception while reading it returns the
                    // fallback.
                    var defaultAttribute = FieldDescriptor.Attributes.Cast<Attribute>().FirstOrDefault(a => a.GetType() == typeof (DefaultFieldValueAttribute));
                    return defaultAttribute != null && !AcceptsNull ? ((DefaultFieldValueAttribute) defaultAttribute).DefaultValue : defaultVal;
                }
                catch
                {

                    return defaultVal;
                }
            }
        }

        public object GetValue(object entity)
        {
            return FieldDescriptor.GetValue(entity);
        }
        public virtual string Name
        {
            get { return FieldDescriptor.Name; }
        }
        public Type PropertyType
        {
            get { return FieldDescriptor.PropertyType; }
        }

        public void SetValue(object entity, object value)
        {
            FieldDescriptor.SetValue(entity, value);
        }
        public virtual string UniqueName
        {
            get { return FieldDescriptor.DisplayName; }
        }
    }
}
