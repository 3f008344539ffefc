// Stand-in for Unity's JsonUtility (UnityEngine): JSON of serialized fields. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Writes and reads the fields Unity serializes: public instance fields and non-public ones
    /// marked [SerializeField], never properties, static, readonly or [NonSerialized] fields.
    /// Only the field types the saves hold: bool, int, float, enums (written as ints), nested structs
    /// and classes (Vector2), and arrays and List&lt;T&gt; of those. A null array or list is written
    /// as [], a null nested class as its default instance, as Unity does. Invalid JSON throws
    /// ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            return WriteObject(obj, obj.GetType()).ToJsonString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        private static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            JsonNode node;
            try
            {
                node = JsonNode.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (node is not JsonObject jsonObject)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            object obj = CreateInstance(type);
            ReadObject(jsonObject, obj, type);
            return obj;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    yield return field;
                }
            }
        }

        private static bool IsPrimitive(Type type)
        {
            return type.IsEnum || type == typeof(bool) || type == typeof(int) || type == typeof(float);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type, true);
        }

        private static JsonObject WriteObject(object obj, Type type)
        {
            var jsonObject = new JsonObject();
            foreach (FieldInfo field in SerializedFields(type))
            {
                jsonObject[field.Name] = WriteValue(field.GetValue(obj), field.FieldType);
            }
            return jsonObject;
        }

        private static JsonNode WriteValue(object value, Type type)
        {
            // ElementType also matches when the element is itself an array or list, so a jagged
            // array or a list of lists is written as nested JSON arrays here, whereas Unity leaves
            // such fields out.
            Type element = ElementType(type);
            if (element != null)
            {
                var array = new JsonArray();
                if (value != null)
                {
                    foreach (object item in (IList)value)
                    {
                        array.Add(WriteValue(item, element));
                    }
                }
                return array;
            }
            if (type == typeof(bool))
            {
                return JsonValue.Create((bool)value);
            }
            if (type == typeof(float))
            {
                return JsonValue.Create((float)value);
            }
            if (IsPrimitive(type))
            {
                return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            // Every other field type comes out as a nested object of its own serialized fields,
            // whether or not the type is marked [Serializable]. Unity writes a string or a double
            // as a plain value and leaves out fields whose class or struct lacks that attribute.
            // Here a string or double field gives an object instead, because its fields are
            // non-public.
            return WriteObject(value ?? CreateInstance(type), type);
        }

        private static void ReadObject(JsonObject jsonObject, object obj, Type type)
        {
            foreach (FieldInfo field in SerializedFields(type))
            {
                if (jsonObject.TryGetPropertyValue(field.Name, out JsonNode node) && node != null)
                {
                    object current = field.GetValue(obj);
                    if (TryReadValue(node, field.FieldType, current, out object value))
                    {
                        field.SetValue(obj, value);
                    }
                }
            }
        }

        // A value of the wrong JSON kind leaves the field as it was.
        private static bool TryReadValue(JsonNode node, Type type, object current, out object value)
        {
            value = null;
            Type element = ElementType(type);
            if (element != null)
            {
                if (node is not JsonArray array)
                {
                    return false;
                }
                var items = new List<object>();
                foreach (JsonNode itemNode in array)
                {
                    object item = null;
                    if (itemNode == null || !TryReadValue(itemNode, element, null, out item))
                    {
                        item = CreateInstance(element);
                    }
                    items.Add(item);
                }
                if (type.IsArray)
                {
                    Array result = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        result.SetValue(items[i], i);
                    }
                    value = result;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (object item in items)
                    {
                        list.Add(item);
                    }
                    value = list;
                }
                return true;
            }
            if (!IsPrimitive(type))
            {
                if (node is not JsonObject nestedObject)
                {
                    return false;
                }
                object nested = current ?? CreateInstance(type);
                ReadObject(nestedObject, nested, type);
                value = nested;
                return true;
            }
            if (node is not JsonValue jsonValue)
            {
                return false;
            }
            JsonElement jsonElement = jsonValue.GetValue<JsonElement>();
            if (type == typeof(bool))
            {
                if (jsonElement.ValueKind != JsonValueKind.True && jsonElement.ValueKind != JsonValueKind.False)
                {
                    return false;
                }
                value = jsonElement.GetBoolean();
                return true;
            }
            if (jsonElement.ValueKind != JsonValueKind.Number)
            {
                return false;
            }
            if (type == typeof(float))
            {
                value = (float)jsonElement.GetDouble();
                return true;
            }
            long number = jsonElement.TryGetInt64(out long whole) ? whole : (long)jsonElement.GetDouble();
            if (type.IsEnum)
            {
                value = Enum.ToObject(type, number);
                return true;
            }
            value = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            return true;
        }
    }
}
