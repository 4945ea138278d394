/*
 * Test models and a field set for the SDK mapper: ContactModel and CompanyInfo map from Contact as
 * the contact and company record types, and ColumnModel maps from CriteriaColumn. Setters on
 * ContactModel and CompanyInfo store the value and then raise a change notification through the
 * base class. ContactFields builds the contact field list and a Mapper for ContactModel from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.SDK.Mapping.Attributes;
using Act.SDK.Mapping.Converters;

namespace Act.SDK.Mapping.Tests
{
    [FromSDKEntity(typeof(Contact), "Contacts", RecordType.Contact)]
    public class ContactModel : ModelWithCustomFields<ContactModel>
    {
        private string fullName;
        private string visits;
        private CompanyInfo employer;

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; NotifyPropertyChanged(m => m.FullName); }
        }

        public Guid ID { get; set; }

        /// <summary>
        /// Two-way map to the field whose display name is "Visits"; ContactFields declares that
        /// field (CUST_4) as int, while this property is a string.
        /// </summary>
        [CustomFieldMap("Visits", PropertyMode.TwoWay, true)]
        public string Visits
        {
            get { return visits; }
            set { visits = value; NotifyPropertyChanged(m => m.Visits); }
        }

        public CompanyInfo Employer
        {
            get { return employer; }
            set { employer = value; NotifyPropertyChanged(m => m.Employer); }
        }

        /// <summary>
        /// Unlike Employer, this CompanyInfo property is marked to skip child mapping and raises no
        /// change notification.
        /// </summary>
        [MappingIgnoreChild]
        public CompanyInfo Ignored { get; set; }

        internal DetailFormats Transform { get; set; }
    }

    /// <summary>
    /// Takes its data from the same Contact entity as ContactModel, but as the company record type.
    /// </summary>
    [FromSDKEntity(typeof(Contact), RecordType.Company)]
    public class CompanyInfo : DeltaBase<CompanyInfo>
    {
        private string company;

        public string Company
        {
            get { return company; }
            set { company = value; NotifyPropertyChanged(m => m.Company); }
        }
    }

    [FromSDKEntity(typeof(CriteriaColumn))]
    public class ColumnModel : DeltaBase<ColumnModel>
    {
        public string ColumnName { get; set; }
    }

    /// <summary>The fields of a contact, as the host hands them to the mapper.</summary>
    internal static class ContactFields
    {
        public static List<ICustomFieldInfo> Create()
        {
            // One empty alias list is shared by every field info built below.
            var aliases = new List<string>();
            // CREATE_DATE and EDIT_DATE have no display name; each descriptor is wrapped with 22.0
            // passed as the last argument.
            return new[]
            {
                new MutableEntityFieldDescriptor("FULLNAME", "Contact", typeof(string), false, false),
                new MutableEntityFieldDescriptor("COMPANY", "Company", typeof(string), false, false),
                new MutableEntityFieldDescriptor("CREATE_DATE", null, typeof(DateTime), false, true),
                new MutableEntityFieldDescriptor("EDIT_DATE", null, typeof(DateTime), false, true),
                new MutableEntityFieldDescriptor("CUST_1", "Shoe Size", typeof(int), true, false),
                new MutableEntityFieldDescriptor("CUST_2", "Region", typeof(string), true, false),
                new MutableEntityFieldDescriptor("CUST_3", "Score", typeof(int), true, true),
                new MutableEntityFieldDescriptor("CUST_4", "Visits", typeof(int), true, false),
            }.Select(d => (ICustomFieldInfo)new ActSdkCustomFieldInfo(d, aliases, 22.0)).ToList();
        }

        public static Mapper Mapper(double version)
        {
            var fields = Create();
            // The same field list supplies both the field infos and the unique names passed next,
            // so the Mapper gets every field.
            return new Mapper(new NeededMapProvider().Types[typeof(ContactModel)], fields, fields.Select(f => f.UniqueName).ToList(), version);
        }
    }
}
