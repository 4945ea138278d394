// Stand-in for the host CRM framework: mutable entities, which keep their field values by
// column name, their managers and field descriptors.
using System;
using System.Collections.Generic;
using Act.Framework.ComponentModel;

namespace Act.Framework.MutableEntities
{
    public abstract class MutableEntity
    {
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object GetFieldValue(string columnName)
        {
            object value;
            return fields.TryGetValue(columnName, out value) ? value : null;
        }

        public void SetFieldValue(string columnName, object value)
        {
            fields[columnName] = value;
        }
    }

    public abstract class MutableEntityManager
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DefaultFieldValueAttribute : Attribute
    {
        public DefaultFieldValueAttribute(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; private set; }
    }

    public class MutableEntityFieldDescriptor : EntityFieldDescriptor
    {
        // The alias lives on the column object, which has no public setter for it.
        private FieldColumn column;

        public MutableEntityFieldDescriptor(string columnName, string alias, Type propertyType, bool isCustom, bool isReadOnly, params Attribute[] attributes)
            : base(alias ?? columnName, columnName, propertyType, isReadOnly, attributes)
        {
            column = new FieldColumn(alias);
            IsCustom = isCustom;
        }

        public string Alias
        {
            get { return column.Alias; }
        }

        public bool IsCustom { get; private set; }
    }

    internal class FieldColumn
    {
        private string alias;

        public FieldColumn(string alias)
        {
            this.alias = alias;
        }

        public string Alias
        {
            get { return alias; }
        }
    }
}
