using System;
using System.Reflection;

namespace VALRABEX.Common
{
    /// <summary>
    /// A set of options kept in the public fields of the derived class, read and set by name.
    /// </summary>
    public abstract class Options
    {
        FieldInfo Field(string name)
        {
            return GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
        }

        public bool ContainsKey(string name)
        {
            return Field(name) != null;
        }

        /// <summary>
        /// The option's value; null for an unknown name.
        /// </summary>
        public object Get(string name)
        {
            FieldInfo f = Field(name);
            return f == null ? null : f.GetValue(this);
        }

        public bool B(string name)
        {
            object v = Get(name);
            return v is bool && (bool)v;
        }

        public string S(string name)
        {
            object v = Get(name);
            return v == null ? null : v.ToString();
        }

        /// <summary>
        /// The option's value as a value of enumType.
        /// </summary>
        public object E(Type enumType, string name)
        {
            return Enum.ToObject(enumType, Convert.ToInt64(Get(name)));
        }

        /// <summary>
        /// Sets the field of that name; false for an unknown name or a value of another type.
        /// </summary>
        public virtual bool Set(string name, object value)
        {
            FieldInfo f = Field(name);
            if (f == null)
                return false;
            if (value == null ? f.FieldType.IsValueType : !f.FieldType.IsInstanceOfType(value))
                return false;
            f.SetValue(this, value);
            return true;
        }
    }
}
