// Stand-in for React Native for Windows' JSValue, JSValueObject and JSValueArray
// (Microsoft.ReactNative.Managed): an immutable JSON-like value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.ReactNative
{
    public enum JSValueType
    {
        Null,
        Object,
        Array,
        String,
        Boolean,
        Int64,
        Double,
    }
}

namespace Microsoft.ReactNative.Managed
{
    public sealed class JSValueObject : Dictionary<string, JSValue>
    {
    }

    public sealed class JSValueArray : List<JSValue>
    {
    }

    public readonly struct JSValue
    {
        public static readonly JSValue Null = default;

        private readonly object value;

        private JSValue(object value)
        {
            this.value = value;
        }

        public JSValue(IReadOnlyDictionary<string, JSValue> properties)
        {
            var copy = new JSValueObject();
            foreach (var property in properties)
            {
                copy.Add(property.Key, property.Value);
            }
            value = copy;
        }

        public JSValue(IReadOnlyList<JSValue> items)
        {
            var copy = new JSValueArray();
            copy.AddRange(items);
            value = copy;
        }

        public JSValueType Type => value switch
        {
            null => JSValueType.Null,
            JSValueObject => JSValueType.Object,
            JSValueArray => JSValueType.Array,
            string => JSValueType.String,
            bool => JSValueType.Boolean,
            long => JSValueType.Int64,
            _ => JSValueType.Double,
        };

        public bool IsNull => value == null;

        public static implicit operator JSValue(bool value) => new JSValue(value);
        public static implicit operator JSValue(int value) => new JSValue((long)value);
        public static implicit operator JSValue(long value) => new JSValue(value);
        public static implicit operator JSValue(ulong value) => new JSValue((long)value);
        public static implicit operator JSValue(double value) => new JSValue(value);
        public static implicit operator JSValue(string value) => new JSValue((object)value);
        public static implicit operator JSValue(Dictionary<string, JSValue> value) => value == null ? Null : new JSValue((IReadOnlyDictionary<string, JSValue>)value);
        public static implicit operator JSValue(List<JSValue> value) => value == null ? Null : new JSValue((IReadOnlyList<JSValue>)value);
        public static explicit operator int(JSValue value) => (int)value.AsInt64();

        /// <summary>
        /// The object's properties; an empty object for any other value.
        /// </summary>
        public IReadOnlyDictionary<string, JSValue> AsObject() => value as JSValueObject ?? new JSValueObject();

        public IReadOnlyList<JSValue> AsArray() => value as JSValueArray ?? new JSValueArray();

        public string AsString() => value switch
        {
            null => "",
            string s => s,
            bool b => b ? "true" : "false",
            long l => l.ToString(CultureInfo.InvariantCulture),
            double d => d.ToString(CultureInfo.InvariantCulture),
            _ => "",
        };

        public bool AsBoolean() => value switch
        {
            bool b => b,
            long l => l != 0,
            double d => d != 0 && !double.IsNaN(d),
            string s => s.Length > 0,
            null => false,
            _ => true,
        };

        public double AsDouble() => value switch
        {
            double d => d,
            long l => l,
            bool b => b ? 1 : 0,
            string s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN,
            _ => 0,
        };

        public long AsInt64() => value switch
        {
            long l => l,
            double d => double.IsNaN(d) || double.IsInfinity(d) ? 0 : (long)d,
            _ => (long)AsDouble(),
        };

        public uint AsUInt32() => (uint)AsInt64();

        public bool TryGetObjectProperty(string propertyName, out JSValue propertyValue)
        {
            propertyValue = Null;
            return value is JSValueObject properties && properties.TryGetValue(propertyName, out propertyValue);
        }

        /// <summary>
        /// The named property, or Null when there is none.
        /// </summary>
        public JSValue this[string propertyName] => TryGetObjectProperty(propertyName, out var property) ? property : Null;

        /// <summary>
        /// The value as its writer writes it for JavaScript.
        /// </summary>
        public static JSValue From<T>(T value) => FromJson(JSValueWriter.ToJson(value));

        public T To<T>() => JSValueReader.ReadValue<T>(new JSValueTreeReader(this));

        internal object Value => value;

        public override string ToString() => JSValueWriter.ToJson(this).ToString(Newtonsoft.Json.Formatting.None);

        internal static JSValue FromJson(Newtonsoft.Json.Linq.JToken token)
        {
            switch (token)
            {
                case Newtonsoft.Json.Linq.JObject obj:
                    var properties = new JSValueObject();
                    foreach (var property in obj.Properties())
                    {
                        properties[property.Name] = FromJson(property.Value);
                    }
                    return new JSValue(properties);
                case Newtonsoft.Json.Linq.JArray array:
                    var items = new JSValueArray();
                    items.AddRange(array.Select(FromJson));
                    return new JSValue(items);
                case Newtonsoft.Json.Linq.JValue plain when plain.Type == Newtonsoft.Json.Linq.JTokenType.Integer:
                    return new JSValue(Convert.ToInt64(plain.Value, CultureInfo.InvariantCulture));
                case Newtonsoft.Json.Linq.JValue plain when plain.Type == Newtonsoft.Json.Linq.JTokenType.Float:
                    return new JSValue(Convert.ToDouble(plain.Value, CultureInfo.InvariantCulture));
                case Newtonsoft.Json.Linq.JValue plain when plain.Type == Newtonsoft.Json.Linq.JTokenType.Boolean:
                    return new JSValue((bool)plain.Value);
                case Newtonsoft.Json.Linq.JValue plain when plain.Value != null:
                    return new JSValue((object)Convert.ToString(plain.Value, CultureInfo.InvariantCulture));
                default:
                    return Null;
            }
        }
    }
}
