// Stand-in for React Native for Windows' value readers and writers (IJSValueReader,
// IJSValueWriter, JSValueReader, JSValueWriter, JSValueReaderOf<T>, JSValueWriterOf<T>). Types
// without an assigned reader or writer are read and written by their public fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.ReactNative.Managed;
using Newtonsoft.Json.Linq;

namespace Microsoft.ReactNative
{
    public interface IJSValueReader
    {
        JSValueType ValueType { get; }
        bool GetNextObjectProperty(out string propertyName);
        bool GetNextArrayItem();
        string GetString();
        bool GetBoolean();
        long GetInt64();
        double GetDouble();
    }

    public interface IJSValueWriter
    {
        void WriteNull();
        void WriteBoolean(bool value);
        void WriteInt64(long value);
        void WriteDouble(double value);
        void WriteString(string value);
        void WriteObjectBegin();
        void WritePropertyName(string name);
        void WriteObjectEnd();
        void WriteArrayBegin();
        void WriteArrayEnd();
    }
}

namespace Microsoft.ReactNative.Managed
{
    public delegate void ReadValueDelegate<T>(IJSValueReader reader, out T value);
    public delegate void WriteValueDelegate<T>(IJSValueWriter writer, T value);

    public static class JSValueReaderOf<T>
    {
        public static ReadValueDelegate<T> ReadValue;
    }

    public static class JSValueWriterOf<T>
    {
        public static WriteValueDelegate<T> WriteValue;
    }

    /// <summary>
    /// Reads one value; when it is an object or array, GetNextObjectProperty and GetNextArrayItem
    /// walk its own members, and a member is read with JSValueReader.ReadValue.
    /// </summary>
    internal sealed class JSValueTreeReader : IJSValueReader
    {
        private readonly JSValue root;
        private IEnumerator<KeyValuePair<string, JSValue>> properties;
        private IEnumerator<JSValue> items;

        public JSValueTreeReader(JSValue root)
        {
            this.root = root;
            Current = root;
        }

        public JSValue Current { get; private set; }

        public JSValueType ValueType => Current.Type;

        public bool GetNextObjectProperty(out string propertyName)
        {
            properties ??= root.AsObject().GetEnumerator();
            var next = properties.MoveNext();
            propertyName = next ? properties.Current.Key : null;
            Current = next ? properties.Current.Value : root;
            return next;
        }

        public bool GetNextArrayItem()
        {
            items ??= root.AsArray().GetEnumerator();
            var next = items.MoveNext();
            Current = next ? items.Current : root;
            return next;
        }

        public string GetString() => Current.AsString();
        public bool GetBoolean() => Current.AsBoolean();
        public long GetInt64() => Current.AsInt64();
        public double GetDouble() => Current.AsDouble();
    }

    /// <summary>
    /// Builds a JSON tree from the calls made on it.
    /// </summary>
    internal sealed class JSValueTreeWriter : IJSValueWriter
    {
        private readonly JTokenWriter writer = new JTokenWriter();

        public JToken Result => writer.Token;

        public void WriteNull() => writer.WriteNull();
        public void WriteBoolean(bool value) => writer.WriteValue(value);
        public void WriteInt64(long value) => writer.WriteValue(value);
        public void WriteDouble(double value) => writer.WriteValue(value);
        public void WriteString(string value) => writer.WriteValue(value);
        public void WriteObjectBegin() => writer.WriteStartObject();
        public void WritePropertyName(string name) => writer.WritePropertyName(name);
        public void WriteObjectEnd() => writer.WriteEndObject();
        public void WriteArrayBegin() => writer.WriteStartArray();
        public void WriteArrayEnd() => writer.WriteEndArray();
    }

    public static class JSValueReader
    {
        /// <summary>
        /// The reader is cast to this stub's tree reader, so any other IJSValueReader fails with an
        /// InvalidCastException, unlike the library's extension, which reads from any reader
        /// implementation.
        /// </summary>
        public static T ReadValue<T>(this IJSValueReader reader) => (T)Read(((JSValueTreeReader)reader).Current, typeof(T));

        public static void ReadArgs<T1>(this IJSValueReader reader, out T1 arg1)
        {
            var args = Args(reader, 1);
            arg1 = (T1)Read(args[0], typeof(T1));
        }

        public static void ReadArgs<T1, T2>(this IJSValueReader reader, out T1 arg1, out T2 arg2)
        {
            var args = Args(reader, 2);
            arg1 = (T1)Read(args[0], typeof(T1));
            arg2 = (T2)Read(args[1], typeof(T2));
        }

        public static void ReadArgs<T1, T2, T3, T4>(this IJSValueReader reader, out T1 arg1, out T2 arg2, out T3 arg3, out T4 arg4)
        {
            var args = Args(reader, 4);
            arg1 = (T1)Read(args[0], typeof(T1));
            arg2 = (T2)Read(args[1], typeof(T2));
            arg3 = (T3)Read(args[2], typeof(T3));
            arg4 = (T4)Read(args[3], typeof(T4));
        }

        /// <summary>
        /// The call's arguments, missing ones as Null.
        /// </summary>
        private static JSValue[] Args(IJSValueReader reader, int count)
        {
            // The same cast applies here, and the reader must sit on an array value, since AsArray
            // is read from its current value.
            var given = ((JSValueTreeReader)reader).Current.AsArray();
            return Enumerable.Range(0, count).Select(i => i < given.Count ? given[i] : JSValue.Null).ToArray();
        }

        internal static object Read(JSValue value, Type type)
        {
            var custom = typeof(JSValueReaderOf<>).MakeGenericType(type).GetField("ReadValue").GetValue(null) as Delegate;
            if (custom != null)
            {
                var args = new object[] { new JSValueTreeReader(value), null };
                custom.DynamicInvoke(args);
                return args[1];
            }
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return value.IsNull ? null : Read(value, underlying);
            }
            if (type == typeof(JSValue) || type == typeof(object))
            {
                return type == typeof(object) ? Plain(value) : value;
            }
            if (type == typeof(string))
            {
                return value.IsNull ? null : value.AsString();
            }
            if (type == typeof(bool))
            {
                return value.AsBoolean();
            }
            if (type == typeof(DateTime))
            {
                return value.Type == JSValueType.String
                    ? DateTime.Parse(value.AsString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                    : DateTimeOffset.FromUnixTimeMilliseconds(value.AsInt64()).UtcDateTime;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value.AsInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(type == typeof(double) || type == typeof(float) ? value.AsDouble() : value.AsInt64(), type, CultureInfo.InvariantCulture);
            }
            if (value.IsNull && !type.IsValueType)
            {
                return null;
            }
            if (type.IsAssignableFrom(typeof(JSValueObject)))
            {
                return value.AsObject() as JSValueObject ?? new JSValueObject();
            }
            if (type.IsAssignableFrom(typeof(JSValueArray)))
            {
                return value.AsArray() as JSValueArray ?? new JSValueArray();
            }
            var dictionary = type.GetInterfaces().Append(type).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            if (dictionary != null)
            {
                var result = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(dictionary.GetGenericArguments()) : type);
                foreach (var property in value.AsObject())
                {
                    result[property.Key] = Read(property.Value, dictionary.GetGenericArguments()[1]);
                }
                return result;
            }
            var list = type.GetInterfaces().Append(type).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
            if (list != null)
            {
                var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(list));
                foreach (var item in value.AsArray())
                {
                    items.Add(Read(item, list));
                }
                return items;
            }
            var fields = Activator.CreateInstance(type);
            foreach (var property in value.AsObject())
            {
                var field = type.GetField(property.Key, BindingFlags.Public | BindingFlags.Instance);
                field?.SetValue(fields, Read(property.Value, field.FieldType));
            }
            return fields;
        }

        /// <summary>
        /// The value as plain .NET objects, for arguments typed as object.
        /// </summary>
        private static object Plain(JSValue value) => value.Value switch
        {
            JSValueObject properties => properties.ToDictionary(p => p.Key, p => Plain(p.Value)),
            JSValueArray items => items.Select(Plain).ToList(),
            var plain => plain,
        };
    }

    public static class JSValueWriter
    {
        public static void WriteValue<T>(this IJSValueWriter writer, T value)
        {
            Write(writer, value, typeof(T));
        }

        public static void WriteObjectProperty<T>(this IJSValueWriter writer, string name, T value)
        {
            writer.WritePropertyName(name);
            writer.WriteValue(value);
        }

        /// <summary>
        /// Writes the arguments JavaScript receives, as an array, and returns the writer for the
        /// result callback.
        /// </summary>
        public static IJSValueWriter WriteArgs<T1>(this IJSValueWriter writer, T1 arg1)
        {
            writer.WriteArrayBegin();
            writer.WriteValue(arg1);
            writer.WriteArrayEnd();
            return writer;
        }

        internal static JToken ToJson<T>(T value)
        {
            var writer = new JSValueTreeWriter();
            writer.WriteValue(value);
            return writer.Result;
        }

        private static void Write(IJSValueWriter writer, object value, Type type)
        {
            var custom = typeof(JSValueWriterOf<>).MakeGenericType(type).GetField("WriteValue").GetValue(null) as Delegate;
            if (custom != null)
            {
                custom.DynamicInvoke(writer, value);
                return;
            }
            switch (value)
            {
                case null:
                    writer.WriteNull();
                    return;
                case JSValue js:
                    Write(writer, js.Value, typeof(object));
                    return;
                case string s:
                    writer.WriteString(s);
                    return;
                case bool b:
                    writer.WriteBoolean(b);
                    return;
                case double or float or decimal:
                    writer.WriteDouble(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    return;
                case Enum or sbyte or byte or short or ushort or int or uint or long or ulong:
                    writer.WriteInt64(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    return;
                case DateTime date:
                    writer.WriteString(date.ToString("o", CultureInfo.InvariantCulture));
                    return;
                case IDictionary dictionary:
                    writer.WriteObjectBegin();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        Write(writer, entry.Value, entry.Value?.GetType() ?? typeof(object));
                    }
                    writer.WriteObjectEnd();
                    return;
                case IEnumerable items:
                    writer.WriteArrayBegin();
                    foreach (var item in items)
                    {
                        Write(writer, item, item?.GetType() ?? typeof(object));
                    }
                    writer.WriteArrayEnd();
                    return;
            }
            writer.WriteObjectBegin();
            foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                writer.WritePropertyName(field.Name);
                Write(writer, field.GetValue(value), field.FieldType);
            }
            writer.WriteObjectEnd();
        }
    }
}
