/*
 * xUnit checks for the mapping path against stub contacts. They cover the hints NeededMapProvider
 * builds, FromSDKEntityAttribute's argument checks, reading a contact into a model, full and
 * partial writes, gathering of bad values into one ModelStateException, and lookup of fields by
 * name. NewContact gives each test a fresh contact, and Read and Write wrap it in a new
 * FrameworkMutableEntity for every call. ContactFields.Mapper supplies the mapper for a given
 * number, and 21.5 and 22.0 are expected to give different Transform values.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Lookups;
using Act.SDK.Mapping.Attributes;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;
using Newtonsoft.Json;
using Xunit;

namespace Act.SDK.Mapping.Tests
{
    public class MapperTests
    {
        private static Contact NewContact()
        {
            var contact = new Contact { FullName = "Ada Lovelace", Company = "Engines Ltd" };
            contact.SetFieldValue("CREATE_DATE", new DateTime(2020, 3, 1, 9, 0, 0));
            // MinValue here is expected to read back as a null Edited in MapsEntityIntoModel.
            contact.SetFieldValue("EDIT_DATE", DateTime.MinValue);
            contact.SetFieldValue("CUST_1", 42);
            contact.SetFieldValue("CUST_2", "North");
            contact.SetFieldValue("CUST_3", 5);
            contact.SetFieldValue("CUST_4", 3);
            return contact;
        }

        private static ContactModel Read(Mapper mapper, Contact contact)
        {
            return mapper.MapFromEntity<ContactModel, FrameworkMutableEntity<Contact>, Contact>(new FrameworkMutableEntity<Contact>(contact));
        }

        private static void Write(Mapper mapper, ContactModel model, Contact contact, bool partial)
        {
            mapper.MapToEntity<ContactModel, FrameworkMutableEntity<Contact>, Contact>(model, new FrameworkMutableEntity<Contact>(contact), partial);
        }

        [Fact]
        public void ProviderBuildsHintsFromAnnotatedModels()
        {
            var types = new NeededMapProvider().Types;
            var hint = types[typeof(ContactModel)];

            // FullName has a public setter and appears in both direct sets, while ID's private
            // setter keeps it in the from-entity set only; Created and Visits map through
            // CustomFieldMap instead.
            Assert.Equal(typeof(FrameworkMutableEntity<Contact>), hint.TypeMappedFrom);
            Assert.Equal(typeof(ContactModel), hint.TypeMappedTo);
            Assert.Equal(RecordType.Contact, hint.RecordType);
            Assert.Equal("Contacts", hint.FrameworkCollectionProperty.Name);
            Assert.Equal("CREATE_DATE", hint.CustomFieldMaps.Single(p => p.Key.Name == "Created").Value.CustomFieldName);
            Assert.Contains(hint.CustomFieldMaps.Keys, p => p.Name == "Visits");
            Assert.Equal(new[] { "FullName", "ID" }, hint.DirectFromEntityProperties.Keys.Select(p => p.Name).OrderBy(n => n));
            Assert.Equal(new[] { "FullName" }, hint.DirectToEntityProperties.Keys.Select(p => p.Name));
            Assert.Equal("Employer", hint.ChildProperties.Keys.Single().Name);

            // The child hint reads the same Contact wrapper as its parent, and its Company is
            // writable, so it maps to the entity.
            var child = hint.ChildProperties.Values.Single();
            Assert.Equal(typeof(FrameworkMutableEntity<Contact>), child.TypeMappedFrom);
            Assert.Equal("Company", child.DirectToEntityProperties.Keys.Single().Name);

            // The (type, record type) overload keeps both.
            Assert.Equal(RecordType.Company, types[typeof(CompanyInfo)].RecordType);
            // No manager name was given, so FrameworkCollectionProperty stays null.
            Assert.Null(types[typeof(CompanyInfo)].FrameworkCollectionProperty);

            // A type that is not a mutable entity is wrapped as a plain framework entity.
            var column = types[typeof(ColumnModel)];
            Assert.Equal(typeof(FrameworkEntity<CriteriaColumn>), column.TypeMappedFrom);
            // CriteriaColumn.ColumnName has a private setter, so nothing maps back to the entity.
            Assert.Equal("ColumnName", column.DirectFromEntityProperties.Keys.Single().Name);
            Assert.Empty(column.DirectToEntityProperties);
        }

        [Fact]
        public void EntityAttributeRefusesBadTypesAndManagers()
        {
            // string does not derive from MutableEntity.
            Assert.Throws<MutableEntityNotFoundException>(() => new FromSDKEntityAttribute(typeof(string), "Contacts"));
            // Lookups exists on ActFramework but is a LookupManager, not a MutableEntityManager;
            // Nobody does not exist at all.
            Assert.Throws<FrameworkPropertyNotFound>(() => new FromSDKEntityAttribute(typeof(Contact), "Lookups"));
            Assert.Throws<FrameworkPropertyNotFound>(() => new FromSDKEntityAttribute(typeof(Contact), "Nobody"));
        }

        [Fact]
        public void MapsEntityIntoModel()
        {
            var contact = NewContact();
            var model = Read(ContactFields.Mapper(21.5), contact);

            Assert.Equal("Ada Lovelace", model.FullName);
            Assert.Equal(contact.ID, model.ID);
            Assert.Equal(new DateTime(2020, 3, 1, 9, 0, 0), model.Created);
            // EDIT_DATE holds DateTime.MinValue, which is expected to read as null.
            Assert.Null(model.Edited);
            // CUST_4's int 3 arrives in the string property Visits as "3".
            Assert.Equal("3", model.Visits);
            Assert.Equal("Engines Ltd", model.Employer.Company);
            Assert.Null(model.Ignored);
            // Only custom fields not claimed by a model property appear, under lower-case keys, so
            // CUST_4 is absent; values keep their type, so shoe_size stays the int 42.
            Assert.Equal(new[] { "region", "score", "shoe_size" }, model.CustomFields.Keys.OrderBy(k => k));
            Assert.Equal(42, model.CustomFields["shoe_size"]);
            Assert.Equal(DetailFormats.minimal, model.Transform);

            Assert.Equal(DetailFormats.full, Read(ContactFields.Mapper(22.0), contact).Transform);
        }

        [Fact]
        public void FullUpdateWritesEveryWritableField()
        {
            var contact = NewContact();
            // Visits "8" is expected in CUST_4 as the int 8.
            var model = new ContactModel { FullName = "Grace Hopper", Visits = "8", Employer = new CompanyInfo { Company = "Navy" } };
            model.CustomFields["shoe_size"] = 38;
            model.CustomFields["score"] = 99;

            Write(ContactFields.Mapper(22.0), model, contact, false);

            Assert.Equal("Grace Hopper", contact.FullName);
            Assert.Equal("Navy", contact.Company);
            Assert.Equal(8, contact.GetFieldValue("CUST_4"));
            Assert.Equal(38, contact.GetFieldValue("CUST_1"));
            // Although score is set to 99, CUST_2 and CUST_3 are expected to keep North and 5
            // after this full update.
            Assert.Equal("North", contact.GetFieldValue("CUST_2"));
            Assert.Equal(5, contact.GetFieldValue("CUST_3"));
        }

        [Fact]
        public void PartialUpdateWritesOnlyWhatWasSent()
        {
            var contact = NewContact();
            var model = JsonConvert.DeserializeObject<ContactModel>("{\"FullName\":\"Grace Hopper\",\"CustomFields\":{\"region\":\"South\",\"score\":1}}");

            Write(ContactFields.Mapper(22.0), model, contact, true);

            Assert.Equal("Grace Hopper", contact.FullName);
            // Company was not sent, so it keeps its value; region becomes South, while CUST_1,
            // CUST_3 and CUST_4 keep 42, 5 and 3.
            Assert.Equal("Engines Ltd", contact.Company);
            Assert.Equal("South", contact.GetFieldValue("CUST_2"));
            Assert.Equal(42, contact.GetFieldValue("CUST_1"));
            Assert.Equal(5, contact.GetFieldValue("CUST_3"));
            Assert.Equal(3, contact.GetFieldValue("CUST_4"));

            // Keys as MapFromEntity writes them, in a plain dictionary.
            var read = new ContactModel();
            // This model was built in code rather than deserialized, yet the partial write still
            // applies it: CUST_1 goes from 42 to 40.
            read.CustomFields["shoe_size"] = 40;
            Write(ContactFields.Mapper(22.0), read, contact, true);
            Assert.Equal(40, contact.GetFieldValue("CUST_1"));
        }

        [Fact]
        public void BadValuesAreGatheredIntoOneException()
        {
            var model = new ContactModel { FullName = "Grace Hopper", Visits = "many" };
            model.CustomFields["shoe_size"] = "big";

            // Both bad values end up in one exception instead of failing at the first.
            var error = Assert.Throws<ModelStateException>(() => Write(ContactFields.Mapper(22.0), model, NewContact(), false));

            // A custom field's error is keyed by its field name in upper case, and a model
            // property's error by the property name.
            Assert.Equal(new[] { "SHOE_SIZE", "Visits" }, error.ModelState.Keys.OrderBy(k => k));
            Assert.Contains("'big'", error.ModelState["SHOE_SIZE"].Errors.Single().ErrorMessage);
            Assert.Contains("'many'", error.ModelState["Visits"].Errors.Single().ErrorMessage);

            // A null CustomFields is expected to add no error of its own, leaving only Visits.
            model.CustomFields = null;
            error = Assert.Throws<ModelStateException>(() => Write(ContactFields.Mapper(22.0), model, NewContact(), false));
            Assert.Equal("Visits", error.ModelState.Keys.Single());
        }

        [Fact]
        public void LooksFieldsUpByName()
        {
            var mapper = ContactFields.Mapper(22.0);

            // Lookup ignores case and matches aliases and model property names, as REGION gives
            // CUST_2 and visits gives CUST_4.
            Assert.Equal("FULLNAME", mapper.Get("fullname").UniqueName);
            Assert.Equal("CUST_2", mapper.Get("REGION").UniqueName);
            Assert.Equal("CUST_4", mapper.Get("visits").UniqueName);
            Assert.Equal("ID", mapper.Get("id").Name);
            // An unknown name gives null, not an exception.
            Assert.Null(mapper.Get("nothing"));
            // With a property, the lookup searches that child's fields, so Employer's Company
            // gives COMPANY.
            Assert.Equal("COMPANY", mapper.Get(typeof(ContactModel).GetProperty("Employer"), "Company").UniqueName);

            var other = new CustomFieldInfo(mapper.Get("region").Descriptor);
            mapper.AddFieldMap("FullName", other);
            mapper.AddFieldMap("Extra", other);
            // Adding under an existing name keeps the first entry, so FullName still gives
            // FULLNAME.
            Assert.Equal("FULLNAME", mapper.Get("FullName").UniqueName);
            // A new name is added and then found case-insensitively as the same instance.
            Assert.Same(other, mapper.Get("extra"));
        }
    }
}
