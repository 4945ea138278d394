/*
 * Runs one mapping round trip over a contact. It fills a contact with system and custom field
 * values, wraps each field descriptor in an ActSdkCustomFieldInfo, and builds a Mapper from the
 * ContactModel hint that NeededMapProvider finds. It then reads the contact into a model and
 * prints it as JSON. Next it applies a JSON body as a partial update and prints each field back
 * from the contact. Last, it sends a custom value that is not a number and prints every entry of
 * the ModelStateException it catches. The same mapper and entity wrapper serve all three calls, so
 * each call sees the contact as the previous one left it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.MutableEntities;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Attributes;
using Act.SDK.Mapping.Exceptions;
using Newtonsoft.Json;

namespace Example
{
    /// <summary>
    /// NeededMapProvider finds this attribute and builds the model's hint from its entity type, its
    /// manager property name and its record type.
    /// </summary>
    [FromSDKEntity(typeof(Contact), "Contacts", RecordType.Contact)]
    public class ContactModel : ModelWithCustomFields<ContactModel>
    {
        private string fullName;

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; NotifyPropertyChanged(m => m.FullName); }
        }

        /// <summary>
        /// Contact.ID has only a private setter, which GetSetMethod does not return, so CreateHint
        /// maps this property from the entity only and an update never writes it.
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Contact has no Employer property, so the direct branch of CreateHint never picks this
        /// up; it maps only as a child model whose hint is built against Contact itself, so its
        /// Company meets Contact.Company.
        /// </summary>
        public EmployerModel Employer { get; set; }
    }

    /// <summary>
    /// Without its own FromSDKEntity attribute, CreateHint gives this child a new attribute made
    /// from the parent's entity type.
    /// </summary>
    public class EmployerModel : DeltaBase<EmployerModel>
    {
        public string Company { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            // The host hands the mapper its contact and the descriptors of the contact's fields.
            var contact = new Contact { FullName = "Ada Lovelace", Company = "Analytical Engines" };
            // Contact has no property for this column, so it is set by column name; its descriptor
            // below is read-only and has a null alias.
            contact.SetFieldValue("CREATE_DATE", new DateTime(2024, 5, 1, 9, 30, 0));
            contact.SetFieldValue("CUST_1", 38);
            contact.SetFieldValue("CUST_2", "North");

            // Every ActSdkCustomFieldInfo below shares this list; FieldInfoTests show that each
            // patched custom alias is added to it, and a later alias already in it takes the
            // column's suffix.
            var aliases = new List<string>();
            // Arguments are column, alias, type, custom flag and read-only flag; with 22.0, the
            // custom alias "Shoe Size" becomes the name SHOE_SIZE, which the bodies below send as
            // shoe_size.
            var fields = new[]
            {
                new MutableEntityFieldDescriptor("FULLNAME", "Contact", typeof(string), false, false),
                new MutableEntityFieldDescriptor("COMPANY", "Company", typeof(string), false, false),
                new MutableEntityFieldDescriptor("CREATE_DATE", null, typeof(DateTime), false, true),
                new MutableEntityFieldDescriptor("CUST_1", "Shoe Size", typeof(int), true, false),
                new MutableEntityFieldDescriptor("CUST_2", "Region", typeof(string), true, false),
            }.Select(d => (ICustomFieldInfo)new ActSdkCustomFieldInfo(d, aliases, 22.0)).ToList();

            // The lookup works because this assembly references the mapping library; the
            // dictionary indexer throws KeyNotFoundException for a type without the attribute.
            var hint = new NeededMapProvider().Types[typeof(ContactModel)];
            var mapper = new Mapper(hint, fields, fields.Select(f => f.UniqueName).ToList(), 22.0);
            var entity = new FrameworkMutableEntity<Contact>(contact);

            // The type arguments must match the hint CreateHint made: Contact derives from
            // MutableEntity, so its wrapper is FrameworkMutableEntity<Contact>.
            var model = mapper.MapFromEntity<ContactModel, FrameworkMutableEntity<Contact>, Contact>(entity);
            Console.WriteLine("Model read from the contact:");
            Console.WriteLine(JsonConvert.SerializeObject(model, Formatting.Indented));

            // With the partial flag set, only the sent FullName and shoe_size should change, so
            // COMPANY and REGION keep the values set above.
            const string body = "{\"FullName\":\"Ada King\",\"CustomFields\":{\"shoe_size\":\"39\"}}";
            mapper.MapToEntity<ContactModel, FrameworkMutableEntity<Contact>, Contact>(JsonConvert.DeserializeObject<ContactModel>(body), entity, true);
            Console.WriteLine();
            Console.WriteLine("Contact after the partial update " + body + ":");
            foreach (var field in fields)
            {
                Console.WriteLine("  {0} = {1}", field.Name, field.GetValue(contact));
            }

            // "large" cannot become the int that CUST_1 holds, unlike "39" above.
            const string badBody = "{\"CustomFields\":{\"shoe_size\":\"large\"}}";
            Console.WriteLine();
            Console.WriteLine("Partial update " + badBody + ":");
            try
            {
                mapper.MapToEntity<ContactModel, FrameworkMutableEntity<Contact>, Contact>(JsonConvert.DeserializeObject<ContactModel>(badBody), entity, true);
            }
            catch (ModelStateException ex)
            {
                // MapperTests show one entry per failing field, keyed by the field's name
                // (SHOE_SIZE here), not by the JSON key.
                foreach (var entry in ex.ModelState)
                {
                    Console.WriteLine("  {0}: {1}", entry.Key, entry.Value.Errors.First().ErrorMessage);
                }
            }
        }
    }
}
