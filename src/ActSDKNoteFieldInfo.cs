/*
 * Adapts a note field descriptor to CustomFieldInfo by holding it in a typed field that Name and
 * UniqueName read from, with UniqueName giving the ColumnName.
 */
using System.ComponentModel;
using Act.Framework.ComponentModel;
using Act.Framework.Notes;

namespace Act.SDK.Mapping
{
    /// <summary>
    /// Implements the ICustomFieldInfo interface for the Act! Note entity type.
    /// </summary>
    public class ActSDKNoteFieldInfo : CustomFieldInfo
    {
        protected NoteFieldDescriptor noteFieldDescriptor;
        protected sealed override PropertyDescriptor FieldDescriptor
        {
            get { return noteFieldDescriptor; }
            set { noteFieldDescriptor = (NoteFieldDescriptor) value; }
        }

        public ActSDKNoteFieldInfo(NoteFieldDescriptor fieldDescriptor)
        {
            FieldDescriptor = fieldDescriptor;
        }
        /// <summary>
        /// The base constructor already assigns through the overridden FieldDescriptor, so the cast
        /// runs there first, and a descriptor of another type throws InvalidCastException before
        /// this body runs.
        /// </summary>
        public ActSDKNoteFieldInfo(PropertyDescriptor fieldDescriptor)
            : base(fieldDescriptor)
        {
            FieldDescriptor = (NoteFieldDescriptor)fieldDescriptor;
        }

        public override string Name
        {
            get { return noteFieldDescriptor.Name; }
        }

        public override string UniqueName
        {
            get
            {
                return noteFieldDescriptor.ColumnName;
            }
        }
    }
}
