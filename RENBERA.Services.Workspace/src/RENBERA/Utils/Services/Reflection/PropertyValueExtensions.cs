using System;
using System.Collections.Generic;
using System.Reflection;

namespace RENBERA.Utils.Services.Reflection
{
    /// <summary>
    /// Reads and writes the public properties of an object by name.
    /// </summary>
    public static class PropertyValueExtensions
    {
        /// <summary>
        /// The values of the readable and writable properties that carry the attribute, by name.
        /// </summary>
        public static Dictionary<string, object> GetPropertyValuesWithAttribute<TAttribute>(this object obj) where TAttribute : Attribute
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.IsDefined(typeof(TAttribute), true))
                    values.Add(property.Name, property.GetValue(obj, null));
            }
            return values;
        }

        /// <summary>
        /// Sets the named properties; names the object does not have are skipped.
        /// </summary>
        public static void SetPropertyValues(this object obj, IDictionary<string, object> values)
        {
            if (values == null)
                return;
            foreach (KeyValuePair<string, object> value in values)
            {
                PropertyInfo property = obj.GetType().GetProperty(value.Key, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.CanWrite)
                    property.SetValue(obj, value.Value, null);
            }
        }
    }
}
