// Stand-in for the host CRM framework, which no package registry serves: the framework's
// entry object and its record types, with only the members that the mapping library uses.
using Act.Framework.Contacts;
using Act.Framework.Lookups;

namespace Act.Framework
{
    public class ActFramework
    {
        public ActFramework()
        {
            Lookups = new LookupManager();
            Contacts = new ContactManager();
        }

        public LookupManager Lookups { get; private set; }

        public ContactManager Contacts { get; private set; }
    }

    public enum RecordType
    {
        Contact,
        Company,
        Group,
        Opportunity
    }
}
