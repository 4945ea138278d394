// Stand-in for the host CRM framework: turns entity fields into filter columns.
using Act.Framework.MutableEntities;

namespace Act.Framework.Lookups
{
    public class LookupManager
    {
        public CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor descriptor)
        {
            return new CriteriaColumn(descriptor.ColumnName);
        }
    }

    public class CriteriaColumn
    {
        public CriteriaColumn(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; private set; }
    }
}
