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
    /// Enums are written as ints; nested [Serializable] classes and structs, arrays and List&lt;T&gt;
    /// of those are written out. A null string is written as "", a null array or list as [], a null
    /// nested class as its default instance, as Unity does. Invalid JSON throws ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            JsonNode node = WriteObject(obj, obj.GetType());
            return node.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint, IndentSize = 4 });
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
                    if (!IsSupported(field.FieldType))
                    {
                        continue;
                    }
                    yield return field;
                }
            }
        }

        private static bool IsPrimitive(Type type)
        {
            return type.IsEnum || type == typeof(string) || type == typeof(bool) || type == typeof(char)
                || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong)
                || type == typeof(float) || type == typeof(double);
        }

        // Unity's own structs (Vector2, Color, ...) serialize like [Serializable] ones.
        private static bool IsNested(Type type)
        {
            if (IsPrimitive(type) || type.IsPrimitive || type.IsArray || type.IsInterface || type.IsAbstract || type.IsPointer)
            {
                return false;
            }
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.IsGenericType)
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Assembly == typeof(JsonUtility).Assembly);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static bool IsSupported(Type type)
        {
            Type element = ElementType(type);
            if (element != null)
            {
                return ElementType(element) == null && (IsPrimitive(element) || IsNested(element));
            }
            return IsPrimitive(type) || IsNested(type);
        }

        private static object CreateInstance(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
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
            if (type.IsEnum)
            {
                return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(string))
            {
                return JsonValue.Create((string)value ?? "");
            }
            if (type == typeof(bool))
            {
                return JsonValue.Create((bool)value);
            }
            if (type == typeof(char))
            {
                return JsonValue.Create((int)(char)value);
            }
            if (type == typeof(float))
            {
                return JsonValue.Create((float)value);
            }
            if (type == typeof(double))
            {
                return JsonValue.Create((double)value);
            }
            if (type == typeof(ulong))
            {
                return JsonValue.Create((ulong)value);
            }
            if (IsPrimitive(type))
            {
                return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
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
            if (IsNested(type))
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
            if (type == typeof(string))
            {
                if (jsonElement.ValueKind != JsonValueKind.String)
                {
                    return false;
                }
                value = jsonElement.GetString();
                return true;
            }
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
            if (type == typeof(float) || type == typeof(double))
            {
                value = Convert.ChangeType(jsonElement.GetDouble(), type, CultureInfo.InvariantCulture);
                return true;
            }
            if (type == typeof(ulong) && jsonElement.TryGetUInt64(out ulong unsignedLong))
            {
                value = unsignedLong;
                return true;
            }
            long number = jsonElement.TryGetInt64(out long whole) ? whole : (long)jsonElement.GetDouble();
            if (type.IsEnum)
            {
                value = Enum.ToObject(type, number);
                return true;
            }
            if (type == typeof(char))
            {
                value = (char)number;
                return true;
            }
            value = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            return true;
        }
    }
}
