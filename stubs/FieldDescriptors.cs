// Stand-in for the host CRM framework: the field descriptors of histories, notes and products,
// and the opportunity status.
using System;
using Act.Framework.ComponentModel;

namespace Act.Framework.Histories
{
    public class HistoryFieldDescriptor : EntityFieldDescriptor
    {
        public HistoryFieldDescriptor(string name, string columnName, Type propertyType)
            : base(name, columnName, propertyType, false, new Attribute[0])
        {
        }
    }
}

namespace Act.Framework.Notes
{
    public class NoteFieldDescriptor : EntityFieldDescriptor
    {
        public NoteFieldDescriptor(string name, string columnName, Type propertyType)
            : base(name, columnName, propertyType, false, new Attribute[0])
        {
        }
    }
}

namespace Act.Framework.Opportunities
{
    public class ProductFieldDescriptor : EntityFieldDescriptor
    {
        public ProductFieldDescriptor(string name, string columnName, Type propertyType)
            : base(name, columnName, propertyType, false, new Attribute[0])
        {
        }
    }

    public enum OpportunityStatus
    {
        Open,
        ClosedWon,
        ClosedLost,
        Inactive
    }
}
