// Replacement for MiniJSON (outside code, not the original): Json.Deserialize and Json.Serialize over
// plain values (Dictionary<string, object>, List<object>, string, long, double, bool, null), handed on
// to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Parses JSON text; gives null for text that is not JSON.
		public static object Deserialize(string json)
		{
			if (json == null) {
				return null;
			}
			try {
				using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip })) {
					return ToValue(doc.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static object ToValue(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (var p in e.EnumerateObject()) {
					dict[p.Name] = ToValue(p.Value);
				}
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (var v in e.EnumerateArray()) {
					list.Add(ToValue(v));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				if (e.TryGetInt64(out l)) {
					return l;
				}
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		// Strings keep their characters as they are, but for the ones JSON must escape.
		static readonly JsonSerializerOptions stringOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// Writes a value as JSON text: dictionaries, lists, strings, numbers, bools and null.
		public static string Serialize(object obj)
		{
			var sb = new System.Text.StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		static void Write(System.Text.StringBuilder sb, object obj)
		{
			if (obj == null) {
				sb.Append("null");
			} else if (obj is string) {
				sb.Append(JsonSerializer.Serialize(obj.ToString(), stringOptions));
			} else if (obj is bool) {
				sb.Append((bool)obj ? "true" : "false");
			} else if (obj is IDictionary) {
				var d = (IDictionary)obj;
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry kv in d) {
					if (!first) {
						sb.Append(',');
					}
					first = false;
					sb.Append(JsonSerializer.Serialize(kv.Key.ToString(), stringOptions)).Append(':');
					Write(sb, kv.Value);
				}
				sb.Append('}');
			} else if (obj is IEnumerable) {
				sb.Append('[');
				bool first = true;
				foreach (var v in (IEnumerable)obj) {
					if (!first) {
						sb.Append(',');
					}
					first = false;
					Write(sb, v);
				}
				sb.Append(']');
			} else if (obj is float || obj is double) {
				sb.Append(Convert.ToDouble(obj).ToString("R", CultureInfo.InvariantCulture));
			} else if (obj is IConvertible) {
				sb.Append(Convert.ToString(obj, CultureInfo.InvariantCulture));
			} else {
				sb.Append(JsonSerializer.Serialize(obj.ToString(), stringOptions));
			}
		}
	}
}
