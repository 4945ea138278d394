// Stand-in for the host CRM framework: the descriptor base that every entity field descriptor
// shares. It reads and writes the entity's value for its column.
using System;
using System.ComponentModel;
using Act.Framework.MutableEntities;

namespace Act.Framework.ComponentModel
{
    public abstract class EntityFieldDescriptor : PropertyDescriptor
    {
        private readonly Type propertyType;
        private readonly bool isReadOnly;

        protected EntityFieldDescriptor(string name, string columnName, Type propertyType, bool isReadOnly, Attribute[] attributes)
            : base(name, attributes)
        {
            ColumnName = columnName;
            this.propertyType = propertyType;
            this.isReadOnly = isReadOnly;
        }

        public string ColumnName { get; private set; }

        public override Type ComponentType
        {
            get { return typeof(MutableEntity); }
        }

        public override bool IsReadOnly
        {
            get { return isReadOnly; }
        }

        public override Type PropertyType
        {
            get { return propertyType; }
        }

        public override object GetValue(object component)
        {
            return ((MutableEntity)component).GetFieldValue(ColumnName);
        }

        /// <summary>
        /// Null clears the field; any other value must already be of the field's type.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            if (isReadOnly)
                throw new InvalidOperationException(string.Format("Field '{0}' is read-only", Name));
            Type type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (value != null && !type.IsInstanceOfType(value))
                throw new ArgumentException(string.Format("Field '{0}' takes a value of type {1}, not {2}", Name, type.Name, value.GetType().Name));
            ((MutableEntity)component).SetFieldValue(ColumnName, value);
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
