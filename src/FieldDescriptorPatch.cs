using System;
using Act.Framework.ComponentModel;
using Act.Framework.MutableEntities;

namespace Act.SDK.Mapping
{
    public class FieldDescriptorPatch
    {
        /// <summary>
        /// Patches an alias name to ensure there are no invalid characters.
        /// </summary>
        /// <param name="aliasName">alias name to check and correct</param>
        /// <returns>returns a corrected alias name</returns>
        public static string PatchAlias(string aliasName)
        {
            // Spaces become underscores and hyphens are dropped, e.g. "Due-Date 2" becomes
            // "DueDate_2".
            return aliasName.Replace(" ", "_").Replace("-", string.Empty);
        }
    }
}
