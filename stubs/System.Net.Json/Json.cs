// Stand-in for the System.Net.Json library, which the registry does not serve: the JSON DOM that the
// backend reads and writes (objects, arrays, strings, numbers, booleans, null), a parser and a writer.
// Written from its callers; parsing is handed to Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Net.Json
{
    public static class JsonUtility
    {
        /// <summary>Whether ToString writes indented text.</summary>
        public static bool GenerateIndentedJsonText { get; set; } = true;

        internal static string Quote(string s)
        {
            return JsonConvert.ToString(s);
        }
    }

    /// <summary>A named JSON value; the name is empty inside arrays and at the root.</summary>
    public abstract class JsonObject
    {
        public string Name { get; set; }

        protected JsonObject(string name)
        {
            Name = name ?? "";
        }

        /// <summary>Scalars give string, double, bool or null; an array or object gives List&lt;JsonObject&gt;.</summary>
        public abstract object GetValue();

        internal abstract void Write(StringBuilder sb, int indent);

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb, 0);
            return sb.ToString();
        }

        internal static void NewLine(StringBuilder sb, int indent)
        {
            if (!JsonUtility.GenerateIndentedJsonText)
                return;
            sb.Append(Environment.NewLine).Append(' ', indent * 2);
        }
    }

    public class JsonStringValue : JsonObject
    {
        public string Value { get; set; }
        public JsonStringValue() : this("", null) { }
        public JsonStringValue(string name, string value) : base(name) { Value = value; }
        public override object GetValue() { return Value; }
        internal override void Write(StringBuilder sb, int indent)
        {
            sb.Append(Value == null ? "null" : JsonUtility.Quote(Value));
        }
    }

    public class JsonNumericValue : JsonObject
    {
        public double Value { get; set; }
        public JsonNumericValue() : this("", 0) { }
        public JsonNumericValue(string name, double value) : base(name) { Value = value; }
        public override object GetValue() { return Value; }
        internal override void Write(StringBuilder sb, int indent)
        {
            sb.Append(Value.ToString("R", CultureInfo.InvariantCulture));
        }
    }

    public class JsonBooleanValue : JsonObject
    {
        public bool? Value { get; set; }
        public JsonBooleanValue() : this("", false) { }
        public JsonBooleanValue(string name, bool? value) : base(name) { Value = value; }
        public override object GetValue() { return Value; }
        internal override void Write(StringBuilder sb, int indent)
        {
            sb.Append(Value == null ? "null" : (Value.Value ? "true" : "false"));
        }
    }

    public class JsonNullValue : JsonObject
    {
        public JsonNullValue() : this("") { }
        public JsonNullValue(string name) : base(name) { }
        public override object GetValue() { return null; }
        internal override void Write(StringBuilder sb, int indent) { sb.Append("null"); }
    }

    /// <summary>The members of an object or the items of an array, in order.</summary>
    public abstract class JsonCollection : JsonObject, IEnumerable<JsonObject>
    {
        protected readonly List<JsonObject> items = new List<JsonObject>();

        protected JsonCollection(string name) : base(name) { }

        public int Count { get { return items.Count; } }
        public JsonObject this[int index] { get { return items[index]; } }
        public void Add(JsonObject item) { items.Add(item); }
        public bool Remove(JsonObject item) { return items.Remove(item); }
        public void Clear() { items.Clear(); }
        public override object GetValue() { return items.ToList(); }
        public IEnumerator<JsonObject> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        protected abstract bool WritesNames { get; }

        internal override void Write(StringBuilder sb, int indent)
        {
            sb.Append(WritesNames ? '{' : '[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                NewLine(sb, indent + 1);
                if (WritesNames)
                    sb.Append(JsonUtility.Quote(items[i].Name ?? "")).Append(JsonUtility.GenerateIndentedJsonText ? ": " : ":");
                items[i].Write(sb, indent + 1);
            }
            if (items.Count > 0)
                NewLine(sb, indent);
            sb.Append(WritesNames ? '}' : ']');
        }
    }

    public class JsonObjectCollection : JsonCollection
    {
        public JsonObjectCollection() : base("") { }
        public JsonObjectCollection(string name) : base(name) { }
        public JsonObjectCollection(IEnumerable<JsonObject> members) : this("", members) { }
        public JsonObjectCollection(string name, IEnumerable<JsonObject> members) : base(name)
        {
            items.AddRange(members);
        }

        /// <summary>The member of that name, or null when there is none.</summary>
        public JsonObject this[string name]
        {
            get { return items.FirstOrDefault(i => i.Name == name); }
        }

        protected override bool WritesNames { get { return true; } }
    }

    public class JsonArrayCollection : JsonCollection
    {
        public JsonArrayCollection() : base("") { }
        public JsonArrayCollection(string name) : base(name) { }
        public JsonArrayCollection(IEnumerable<JsonObject> items) : this("", items) { }
        public JsonArrayCollection(string name, IEnumerable<JsonObject> items) : base(name)
        {
            this.items.AddRange(items);
        }

        protected override bool WritesNames { get { return false; } }
    }

    public class JsonTextParser
    {
        /// <summary>Parses JSON text into the DOM; numbers become JsonNumericValue (double).</summary>
        public JsonObject Parse(string text)
        {
            using (var reader = new JsonTextReader(new IO.StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                return Convert("", JToken.ReadFrom(reader));
        }

        private static JsonObject Convert(string name, JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return new JsonObjectCollection(name, ((JObject)token).Properties().Select(p => Convert(p.Name, p.Value)));
                case JTokenType.Array:
                    return new JsonArrayCollection(name, token.Children().Select(t => Convert("", t)));
                case JTokenType.Integer:
                case JTokenType.Float:
                    return new JsonNumericValue(name, token.Value<double>());
                case JTokenType.Boolean:
                    return new JsonBooleanValue(name, token.Value<bool>());
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return new JsonNullValue(name);
                default:
                    return new JsonStringValue(name, token.Type == JTokenType.String ? token.Value<string>() : token.ToString());
            }
        }
    }
}
