using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Act.Framework.ComponentModel;
using Act.Framework.MutableEntities;

namespace Act.SDK.Mapping
{
    /// <summary>
    /// Implements the ICustomFieldInfo interface for the Act! database entity type.
    /// </summary>
    public class ActSdkCustomFieldInfo : CustomFieldInfo
    {
        private MutableEntityFieldDescriptor fieldDescriptor;

        /// <summary>
        /// Custom aliases that contain spaces or hyphens are rewritten in place on the descriptor
        /// so that every alias in the table stays unique and usable.
        /// </summary>
        public ActSdkCustomFieldInfo(MutableEntityFieldDescriptor fieldDescriptor, List<string> tableAliasNames, double version)
        {
            var isCustom = false;
            // Before version 19.2 IsCustom is non-public, so the lookup has to include non-public
            // members; a missing property reads as false.
            if(version < 19.2) {
                isCustom = Convert.ToBoolean(fieldDescriptor.GetType().GetProperty("IsCustom", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(fieldDescriptor));
            } else {
                isCustom = Convert.ToBoolean(fieldDescriptor.GetType().GetProperty("IsCustom")?.GetValue(fieldDescriptor));
            }

            if (isCustom && fieldDescriptor.Alias != null)
            {
                if (fieldDescriptor.Alias.Contains(" ") || fieldDescriptor.Alias.Contains("-"))
                {
                    string newAlias = FieldDescriptorPatch.PatchAlias(fieldDescriptor.Alias);
                    // On a clash, the text after the last underscore of the column name is
                    // appended. For example, alias "My Field" becomes "My_Field", and column
                    // "CUST_12" turns it into "My_Field_12". Each further clash appends the suffix
                    // again. The check ignores case, as aliases are stored in upper case.
                    while (tableAliasNames.Contains(newAlias, StringComparer.OrdinalIgnoreCase))
                    {
                        string columnName = fieldDescriptor.ColumnName.Substring(fieldDescriptor.ColumnName.LastIndexOf('_') + 1);
                        newAlias = string.Format("{0}_{1}", newAlias, columnName);
                    }

                    // Alias has no public setter, so the private alias field on the inner column
                    // object is written directly, and the result is stored in upper case.
                    FieldInfo columnfield = fieldDescriptor.GetType().GetField("column", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (columnfield != null)
                    {
                        Object col = columnfield.GetValue(fieldDescriptor);
                        col = SetFieldDescriptorDelegate<Object>(col.GetType().GetField("alias", BindingFlags.NonPublic | BindingFlags.Instance))(col, newAlias.ToUpper());
                        columnfield.SetValue(fieldDescriptor, col);
                    }
                }
            }
            // Every alias is recorded, including untouched ones, so that later fields on the same
            // table see it. After a rewrite this value is the patched alias.
            tableAliasNames.Add(fieldDescriptor.Alias);
            FieldDescriptor = fieldDescriptor;
        }
        /// <summary>
        /// Throws InvalidCastException unless the descriptor is a MutableEntityFieldDescriptor.
        /// </summary>
        public ActSdkCustomFieldInfo(PropertyDescriptor fieldDescriptor, List<string> tableAliasNames, double version) : this((MutableEntityFieldDescriptor)fieldDescriptor, tableAliasNames, version) { }

        protected sealed override PropertyDescriptor FieldDescriptor
        {
            get { return fieldDescriptor; }
            set { fieldDescriptor = (MutableEntityFieldDescriptor) value; }
        }

        #region ActSdkCustomFieldInfo

        /// <summary>
        /// Method to get around the way descriptors are build and ensure that we can correctly set values on object instances without guessing.
        /// </summary>
        /// <typeparam name="T">Object instance type being modified.</typeparam>
        /// <param name="fieldInfo">field being modified.</param>
        /// <returns>returns a delegate to handle execution of this method</returns>
        private static SettingHandler<T> SetFieldDescriptorDelegate<T>(FieldInfo fieldInfo)
        {
            // The value is boxed once and written through reflection, then the same box is
            // returned, so the change also survives when T is a struct.
            return (field, value) => 
            {
                var dyn = (object)field;
                fieldInfo.SetValue(dyn, value);
                return (T)dyn;
            };
        }

        /// <summary>
        /// SettingHandler delegate definition
        /// </summary>
        /// <typeparam name="T">variable type</typeparam>
        /// <param name="source">variable to update</param>
        /// <param name="value">new value to set into the varialbe</param>
        /// <returns>updated variable containing the new value</returns>
        public delegate T SettingHandler<T>(T source, Object value);

        #endregion ActSdkCustomFieldInfo

        public override string Name
        {
            // A field without an alias is named by its column name.
            get { return fieldDescriptor.Alias ?? fieldDescriptor.ColumnName; }
        }

        public override string UniqueName
        {
            get
            {
                return fieldDescriptor.ColumnName;
            } 
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
