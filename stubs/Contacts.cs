// Stand-in for the host CRM framework: a contact, whose plain properties are kept in its
// fields, and its manager.
using System;
using Act.Framework.MutableEntities;

namespace Act.Framework.Contacts
{
    public class Contact : MutableEntity
    {
        public Contact()
        {
            ID = Guid.NewGuid();
        }

        public Guid ID { get; private set; }

        public string FullName
        {
            get { return (string)GetFieldValue("FULLNAME"); }
            set { SetFieldValue("FULLNAME", value); }
        }

        public string Company
        {
            get { return (string)GetFieldValue("COMPANY"); }
            set { SetFieldValue("COMPANY", value); }
        }
    }

    public class ContactManager : MutableEntityManager
    {
    }
}
