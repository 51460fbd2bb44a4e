/*
 * Shows a CrmItem's display fields in a PropertyGrid by giving the grid one string-typed
 * descriptor per field, keyed by field name. The adapter passes itself as each property's owner,
 * and every descriptor reads and writes the item's hashtable entry of that name. The item's module
 * must not be null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VALRABEX.Common.Model.PropertyGrid
{
    /// <summary>
    /// Shows a CrmItem's display fields in a PropertyGrid as text properties named by their
    /// labels; edits go straight into the item.
    /// </summary>
    public class CrmItemPropertyGridAdapter : CustomTypeDescriptor
    {
        CrmItem item;

        public CrmItemPropertyGridAdapter(CrmItem item)
        {
            this.item = item;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            List<PropertyDescriptor> l = new List<PropertyDescriptor>();
            // The fields appear in the order of the module's Display list. The attributes filter
            // is not applied.
            foreach (CrmDisplayField f in item.module.displayFields)
                l.Add(new FieldDescriptor(f));
            return new PropertyDescriptorCollection(l.ToArray());
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            // The grid then passes the adapter as the component to GetValue and SetValue, and both
            // cast it back.
            return this;
        }

        class FieldDescriptor : PropertyDescriptor
        {
            CrmDisplayField df;

            public FieldDescriptor(CrmDisplayField df) : base(df.name, null)
            {
                this.df = df;
            }

            /// <summary>
            /// A required field is marked with a trailing star, so the label "Name" shows as "Name
            /// *".
            /// </summary>
            public override string DisplayName { get { return df.label + (df.required ? " *" : ""); } }
            public override string Category { get { return df.category ?? ""; } }
            public override Type ComponentType { get { return typeof(CrmItemPropertyGridAdapter); } }
            public override bool IsReadOnly { get { return false; } }
            public override Type PropertyType { get { return typeof(string); } }
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) { return false; }

            public override object GetValue(object component)
            {
                // String.Concat turns a missing or null value into an empty string, not null.
                return String.Concat(((CrmItemPropertyGridAdapter)component).item[df.name]);
            }

            public override void SetValue(object component, object value)
            {
                ((CrmItemPropertyGridAdapter)component).item[df.name] = value;
                // This raises the value-changed handlers added to this descriptor after the item
                // holds the new value.
                OnValueChanged(component, EventArgs.Empty);
            }
        }
    }
}
