/*
 * xUnit checks for how ActSdkCustomFieldInfo patches custom-field aliases into names,
 * CustomFieldInfo's default values, both forms of Mapper.ChangeType, and ActFrameworkWrapper's
 * criteria columns. Field builds a writable, string-typed descriptor.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.Framework.MutableEntities;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.SDK.Mapping.Exceptions;
using Xunit;

namespace Act.SDK.Mapping.Tests
{
    public class FieldInfoTests
    {
        private static MutableEntityFieldDescriptor Field(string column, string alias, bool isCustom)
        {
            return new MutableEntityFieldDescriptor(column, alias, typeof(string), isCustom, false);
        }

        [Fact]
        public void CustomAliasesWithSpacesOrHyphensArePatched()
        {
            var aliases = new List<string>();
            var spaced = Field("CUST_1", "Shoe Size", true);
            // The space becomes an underscore and the name is upper-cased.
            Assert.Equal("SHOE_SIZE", new ActSdkCustomFieldInfo(spaced, aliases, 22.0).Name);
            // The patched name is written back into the descriptor, so its Alias changes too.
            Assert.Equal("SHOE_SIZE", spaced.Alias);
            // The hyphen is dropped rather than replaced.
            Assert.Equal("DUEDATE", new ActSdkCustomFieldInfo(Field("CUST_2", "Due-Date", true), aliases, 22.0).Name);
            // Each patched name is appended to the shared list in order.
            Assert.Equal(new[] { "SHOE_SIZE", "DUEDATE" }, aliases);
        }

        [Fact]
        public void ClashingAliasTakesTheColumnSuffix()
        {
            var aliases = new List<string> { "Shoe_Size" };
            // "Shoe_Size" in the list clashes with SHOE_SIZE despite the different case, so the
            // name takes the column's suffix, 12 from CUST_12.
            Assert.Equal("SHOE_SIZE_12", new ActSdkCustomFieldInfo(Field("CUST_12", "Shoe Size", true), aliases, 22.0).Name);
            // "shoe size" also patches to SHOE_SIZE and clashes, so it takes 13 from CUST_13.
            Assert.Equal("SHOE_SIZE_13", new ActSdkCustomFieldInfo(Field("CUST_13", "shoe size", true), aliases, 22.0).Name);
        }

        [Fact]
        public void SystemFieldsAndOldVersionsKeepTheirAlias()
        {
            var aliases = new List<string>();
            // A system field keeps its alias, space included.
            Assert.Equal("First Name", new ActSdkCustomFieldInfo(Field("FIRSTNAME", "First Name", false), aliases, 22.0).Name);
            // With 19.1 instead of 22.0, even a custom alias is left unpatched.
            Assert.Equal("Shoe Size", new ActSdkCustomFieldInfo(Field("CUST_1", "Shoe Size", true), aliases, 19.1).Name);
            // A null alias yields the column name.
            Assert.Equal("CUST_2", new ActSdkCustomFieldInfo(Field("CUST_2", null, true), aliases, 22.0).Name);
        }

        [Fact]
        public void DefaultValues()
        {
            // An int field defaults to 0, but a DateTime field defaults to null rather than
            // DateTime.MinValue.
            Assert.Equal(0, new CustomFieldInfo(new MutableEntityFieldDescriptor("A", "A", typeof(int), true, false)).GetDefault);
            Assert.Null(new CustomFieldInfo(new MutableEntityFieldDescriptor("B", "B", typeof(DateTime), true, false)).GetDefault);

            var withDefault = new MutableEntityFieldDescriptor("C", "C", typeof(int), true, false, new DefaultFieldValueAttribute(7));
            Assert.Equal(7, new CustomFieldInfo(withDefault).GetDefault);
            // With AcceptsNull set, the attribute's 7 is no longer used and the default is 0.
            Assert.Equal(0, new CustomFieldInfo(withDefault) { AcceptsNull = true }.GetDefault);
        }

        [Fact]
        public void ChangeTypeConversions()
        {
            // The Type overload turns null into null, parses "5" for int? and parses enum names;
            // an unknown name throws ArgumentException.
            Assert.Null(Mapper.ChangeType(null, typeof(int?)));
            Assert.Equal(5, Mapper.ChangeType("5", typeof(int?)));
            Assert.Equal(OpportunityStatus.ClosedWon, Mapper.ChangeType("ClosedWon", typeof(OpportunityStatus)));
            Assert.Throws<ArgumentException>(() => Mapper.ChangeType("Unknown", typeof(OpportunityStatus)));
            // A string that does not fit int is returned unchanged instead of throwing.
            Assert.Equal("abc", Mapper.ChangeType("abc", typeof(int)));

            Assert.Null(Mapper.ChangeType<int?>(null));
            Assert.Equal(7, Mapper.ChangeType<int?>("7"));
            // Unlike the Type overload, the generic form throws FormatException.
            Assert.Throws<FormatException>(() => Mapper.ChangeType<int>("abc"));
        }

        [Fact]
        public void CriteriaColumns()
        {
            var wrapper = new ActFrameworkWrapper(new ActFramework());
            var region = new ActSdkCustomFieldInfo(Field("CUST_2", "Region", true), new List<string>(), 22.0);
            // The column comes from the descriptor's column name, not its alias Region.
            Assert.Equal("CUST_2", wrapper.GetCriteriaColumn(region, "Region").ColumnName);

            // A null field info gives a message naming the second argument.
            Assert.Equal("Act! does not support filtering on Region",
                Assert.Throws<InvalidColumnException>(() => wrapper.GetCriteriaColumn(null, "Region")).Message);
            // A field info whose descriptor is not a MutableEntityFieldDescriptor also fails, but
            // its message names the field's own Name, Text, not the Body passed in.
            var note = new CustomFieldInfo(new NoteFieldDescriptor("Text", "NOTETEXT", typeof(string)));
            Assert.Equal("Act! does not support filtering on Text",
                Assert.Throws<InvalidColumnException>(() => wrapper.GetCriteriaColumn(note, "Body")).Message);
        }
    }
}
