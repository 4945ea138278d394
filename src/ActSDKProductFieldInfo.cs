/*
 * Adapts a product field descriptor to CustomFieldInfo in the same way as the history and note
 * variants: a typed backing field set through the sealed FieldDescriptor override, Name from the
 * descriptor's Name and UniqueName from its ColumnName.
 */
using System.ComponentModel;
using Act.Framework.ComponentModel;
using Act.Framework.Opportunities;

namespace Act.SDK.Mapping
{
    public class ActSDKProductFieldInfo : CustomFieldInfo
    {
        protected ProductFieldDescriptor productFieldDescriptor;
        protected sealed override PropertyDescriptor FieldDescriptor
        {
            get { return productFieldDescriptor; }
            // The cast throws InvalidCastException for a descriptor of any other type, including
            // during the base constructor's assignment.
            set { productFieldDescriptor = (ProductFieldDescriptor) value; }
        }

        public ActSDKProductFieldInfo(ProductFieldDescriptor fieldDescriptor)
        {
            FieldDescriptor = fieldDescriptor;
        }
        public ActSDKProductFieldInfo(PropertyDescriptor fieldDescriptor)
            : base(fieldDescriptor)
        {
            FieldDescriptor = (ProductFieldDescriptor)fieldDescriptor;
        }

        public override string Name
        {
            get { return productFieldDescriptor.Name; }
        }

        public override string UniqueName
        {
            get
            {
                return productFieldDescriptor.ColumnName;
            }
        }
    }
}
