/*
 * Caches a type's public fields and properties once per T in static fields, and lists an object's
 * values by name, fields first and then properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RalteRo.Util
{
    public static class TypeInfo<T>
    {
        //  Caching the reflection retrieval into readonly.
        public static readonly PropertyInfo[] Properties = typeof(T).GetProperties();
        public static readonly FieldInfo[] Fields = typeof(T).GetFields();

        public static IEnumerable<KeyValuePair<string, object>> FieldsAndProperties(T obj)
        {
            // The values are read lazily, each time the sequence is enumerated.
            return
                Fields.Select((fieldInfo) => new KeyValuePair<string, object>(fieldInfo.Name, fieldInfo.GetValue(obj)))
                    .Concat(Properties.Select((propInfo) => new KeyValuePair<string, object>(propInfo.Name, propInfo.GetValue(obj))));
        }
    }
}
