/*
 * Adapts a history field descriptor to the CustomFieldInfo base by keeping it in a typed field, so
 * Name returns the descriptor's Name and UniqueName its ColumnName rather than the base's
 * DisplayName. Both constructors store the descriptor through the sealed FieldDescriptor override.
 */
using System.ComponentModel;
using Act.Framework.ComponentModel;
using Act.Framework.Histories;

namespace Act.SDK.Mapping
{
    /// <summary>
    /// Implements the ICustomFieldInfo interface for the Act! History entity type.
    /// </summary>
    public class ActSDKHistoryFieldInfo : CustomFieldInfo
    {
        protected HistoryFieldDescriptor historyFieldDescriptor;
        protected sealed override PropertyDescriptor FieldDescriptor
        {
            get { return historyFieldDescriptor; }
            // A descriptor that is not a HistoryFieldDescriptor throws InvalidCastException here;
            // null passes the cast, and Name then throws.
            set { historyFieldDescriptor = (HistoryFieldDescriptor) value; }
        }

        public ActSDKHistoryFieldInfo(HistoryFieldDescriptor fieldDescriptor)
        {
            FieldDescriptor = fieldDescriptor;
        }
        public ActSDKHistoryFieldInfo(PropertyDescriptor fieldDescriptor)
            : base(fieldDescriptor)
        {
            FieldDescriptor = (HistoryFieldDescriptor)fieldDescriptor;
        }

        public override string Name
        {
            get { return historyFieldDescriptor.Name; }
        }

        public override string UniqueName
        {
            get
            {
                return historyFieldDescriptor.ColumnName;
            }
        }
    }
}
