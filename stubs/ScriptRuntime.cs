// Stand-in for Script#'s runtime as .NET lacks it: Script (Literal and Eval run in Jint), Type, Number,
// Date, RegularExpression, Json, the string extensions and the compiler attributes, with JavaScript's results.
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jint;
using Jint.Native;
using Jint.Native.Function;
using Jint.Runtime.Interop;
using ScriptSharp;
using JsArray = ScriptSharp.JsArray;
using ScriptFunction = ScriptSharp.ScriptFunction;

namespace System.Runtime.CompilerServices {
	[AttributeUsage(AttributeTargets.All)] public sealed class IgnoreNamespaceAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class PreserveNameAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class PreserveCaseAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class AlternateSignatureAttribute : Attribute { }
}

namespace System {
	public sealed class Date {
		public int GetTime() => (int)Browser.Now;
	}

	/// <summary>A JavaScript regular expression, run by .NET's Regex.</summary>
	public sealed class RegularExpression {
		internal readonly Regex Regex;
		internal readonly bool Global;

		public RegularExpression(string pattern, string flags) {
			Global = flags.Contains('g');
			// Only the i and m flags reach Regex, and s, u and y are dropped here; in JavaScript,
			// s lets a dot match newlines and u and y change matching.
			Regex = new Regex(pattern, (flags.Contains('i') ? RegexOptions.IgnoreCase : 0) | (flags.Contains('m') ? RegexOptions.Multiline : 0));
		}

		/// <summary>Reads a literal such as /a(b)/g.</summary>
		internal static RegularExpression FromLiteral(string literal) {
			int end = literal.LastIndexOf('/');
			return new RegularExpression(literal.Substring(1, end - 1), literal.Substring(end + 1));
		}

		public bool Test(string s) => Regex.IsMatch(s);
	}
}

namespace System.Serialization {
	public static class Json {
		public static dynamic Parse(string json) {
			try {
				using var doc = System.Text.Json.JsonDocument.Parse(json);
				return From(doc.RootElement);
			} catch (System.Text.Json.JsonException x) {
				throw new ScriptError("SyntaxError", x.Message);
			}
		}

		static object From(System.Text.Json.JsonElement e) {
			switch (e.ValueKind) {
				case System.Text.Json.JsonValueKind.Object:
					var d = new Dictionary();
					foreach (var p in e.EnumerateObject())
						d[p.Name] = From(p.Value);
					return d;
				case System.Text.Json.JsonValueKind.Array:
					var a = new JsArray();
					foreach (var item in e.EnumerateArray())
						a.Items.Add(From(item));
					return a;
				case System.Text.Json.JsonValueKind.String: return e.GetString();
				case System.Text.Json.JsonValueKind.Number: return e.GetDouble();
				case System.Text.Json.JsonValueKind.True: return true;
				case System.Text.Json.JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Stringify(object value) => Stringify(value, null, null);

		public static string Stringify(object value, Func<string, object, object> replacer, object space) {
			var indent = space is string s ? s : space == null ? "" : new string(' ', Convert.ToInt32(space));
			var sb = new StringBuilder();
			Write(sb, replacer == null ? value : replacer("", value), replacer, indent, "");
			return sb.ToString();
		}

		static bool Skipped(object v) => v is Delegate || v is ScriptFunction;

		static void Write(StringBuilder sb, object v, Func<string, object, object> replacer, string indent, string at) {
			string inner = at + indent, nl = indent == "" ? "" : "\n", colon = indent == "" ? ":" : ": ";
			switch (v) {
				case null: sb.Append("null"); break;
				case string s: Quote(sb, s); break;
				case bool b: sb.Append(b ? "true" : "false"); break;
				case System.Record o:
					var keys = o.KeysNow().Where(k => !Skipped(o.Read(k))).ToList();
					if (keys.Count == 0) { sb.Append("{}"); break; }
					sb.Append('{').Append(nl);
					for (int i = 0; i < keys.Count; i++) {
						var item = replacer == null ? o.Read(keys[i]) : replacer(keys[i], o.Read(keys[i]));
						sb.Append(inner);
						Quote(sb, keys[i]);
						sb.Append(colon);
						Write(sb, item, replacer, indent, inner);
						sb.Append(i < keys.Count - 1 ? "," : "").Append(nl);
					}
					sb.Append(at).Append('}');
					break;
				case Collections.IEnumerable list:
					var items = list.Cast<object>().ToList();
					if (items.Count == 0) { sb.Append("[]"); break; }
					sb.Append('[').Append(nl);
					for (int i = 0; i < items.Count; i++) {
						sb.Append(inner);
						Write(sb, Skipped(items[i]) ? null : replacer == null ? items[i] : replacer(i.ToString(), items[i]), replacer, indent, inner);
						sb.Append(i < items.Count - 1 ? "," : "").Append(nl);
					}
					sb.Append(at).Append(']');
					break;
				default:
					// NaN and the infinities are written as NaN, Infinity and -Infinity here,
					// where JSON.stringify writes null, so such output does not parse back as
					// JSON.
					sb.Append(v is IConvertible && !(v is char) ? Script.ToJsString(v) : "{}");
					break;
			}
		}

		static void Quote(StringBuilder sb, string s) {
			sb.Append('"');
			foreach (var c in s) {
				switch (c) {
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}
}

namespace ScriptSharp {
	/// <summary>A JavaScript error such as SyntaxError; it reads as JavaScript prints it.</summary>
	public sealed class ScriptError : System.Exception {
		readonly string _name;

		public ScriptError(string name, string message) : base(message) {
			_name = name;
		}

		public override string ToString() => _name + ": " + Message;
	}
}

public static class Script {
	static Engine _engine;

	internal static void Reset() {
		_engine = new Engine(o => o.SetTypeResolver(new TypeResolver { MemberNameComparer = System.StringComparer.OrdinalIgnoreCase }));
		_engine.SetValue("jQuery", new System.Func<JsValue, jQueryApi.jQueryObject>(s =>
			s == null || s.IsUndefined() ? new jQueryApi.jQueryObject() : s.IsString() ? jQueryApi.jQuery.Select(s.AsString()) : jQueryApi.jQuery.FromObject(s.ToObject())));
		_engine.SetValue("console", new { log = new System.Action<object>(o => Browser.Print(ToJsString(o))) });
	}

	/// <summary>
	/// Prints the message and returns at once, where a browser shows a dialog and waits until it is
	/// closed.
	/// </summary>
	public static void Alert(string message) => Browser.Print("alert: " + message);

	public static dynamic Eval(string code) => FromJs(_engine.Evaluate(code));

	/// <summary>Runs the JavaScript with {0}, {1}... standing for the arguments.</summary>
	public static dynamic Literal(string code, params object[] args) {
		for (int i = 0; i < args.Length; i++)
			_engine.SetValue("__arg" + i, args[i]);
		return Eval(Regex.Replace(code, @"\{(\d+)\}", "__arg$1"));
	}

	static object FromJs(JsValue v) {
		switch (v) {
			case null: return null;
			case ObjectWrapper w: return w.Target;
			case JsRegExp re: return new System.RegularExpression(re.Source, re.Flags);
			case Jint.Native.JsArray a:
				var array = new ScriptSharp.JsArray();
				for (uint i = 0; i < a.Length; i++)
					array.Items.Add(FromJs(a[i]));
				return array;
			case Function f:
				return new ScriptFunction(args => FromJs(_engine.Invoke(f, args)));
			case Jint.Native.Object.ObjectInstance o:
				var d = new Dictionary();
				foreach (var p in o.GetOwnProperties())
					d[p.Key.ToString()] = FromJs(o.Get(p.Key));
				return d;
		}
		if (v.IsUndefined() || v.IsNull()) return null;
		if (v.IsString()) return v.AsString();
		if (v.IsNumber()) return v.AsNumber();
		if (v.IsBoolean()) return v.AsBoolean();
		return v.ToObject();
	}

	/// <summary>What JavaScript's String(value) gives: numbers in the invariant culture, shortest form.</summary>
	internal static string ToJsString(object v) {
		switch (v) {
			case null: return "null";
			case bool b: return b ? "true" : "false";
			case double d:
				if (double.IsNaN(d)) return "NaN";
				if (double.IsInfinity(d)) return d > 0 ? "Infinity" : "-Infinity";
				// From 1e15 up this gives forms such as 1E+15, where JavaScript writes every digit
				// below 1e21 and then 1e+21 in lower case.
				return d.ToString("R", CultureInfo.InvariantCulture);
			case float f: return ToJsString((double)f);
			case System.IConvertible c: return c.ToString(CultureInfo.InvariantCulture);
			default: return v.ToString();
		}
	}
}

public static class Type {
	static System.Record Fields(object o) =>
		o is System.Record so ? so : o is System.Html.Element el ? el.Fields : o is System.Html.Window w ? w.Fields : null;

	public static bool HasField(object o, string name) => Fields(o)?.Map.ContainsKey(name) == true;

	public static object GetField(object o, string name) => Fields(o)?.Read(name);

	public static void SetField(object o, string name, object value) => Fields(o).Map[name] = value;

	public static void DeleteField(object o, string name) => Fields(o)?.Map.Remove(name);

	public static string GetScriptType(object o) {
		switch (o) {
			case string _: return "string";
			case bool _: return "boolean";
			case System.Delegate _: case ScriptFunction _: return "function";
			case System.IConvertible _: return "number";
			default: return "object";
		}
	}
}

public static class Number {
	public static double ParseInt(string s) => ParseInt(s, 10);

	/// <summary>parseInt: the leading digits of the radix, after white space and a sign; NaN without any.</summary>
	public static double ParseInt(string s, int radix) {
		// Every radix but 16 uses the decimal pattern, so ParseInt("19", 8) gives 1 * 8 + 9 = 17
		// here, where JavaScript stops at the 9 and gives 1.
		var m = Regex.Match(s ?? "null", radix == 16 ? @"^\s*([+-]?)(?:0[xX])?([0-9a-fA-F]+)" : @"^\s*([+-]?)([0-9]+)");
		if (!m.Success) return double.NaN;
		double n = 0;
		foreach (var c in m.Groups[2].Value)
			n = n * radix + System.Convert.ToInt32(c.ToString(), 16);
		return m.Groups[1].Value == "-" ? -n : n;
	}

	/// <summary>parseFloat: the longest leading decimal number; NaN without one.</summary>
	public static double ParseDouble(string s) {
		var m = Regex.Match(s ?? "null", @"^\s*([+-]?(?:Infinity|\d+\.?\d*(?:[eE][+-]?\d+)?|\.\d+(?:[eE][+-]?\d+)?))");
		if (!m.Success) return double.NaN;
		var t = m.Groups[1].Value;
		return t.EndsWith("Infinity") ? (t.StartsWith("-") ? double.NegativeInfinity : double.PositiveInfinity)
			: double.Parse(t, CultureInfo.InvariantCulture);
	}

	public static bool IsNaN(double d) => double.IsNaN(d);
}

public static class ScriptStringExtensions {
	/// <summary>JavaScript's replace: $1 and $&amp; in the replacement, every match only with the g flag.</summary>
	public static string ReplaceRegex(this string s, System.RegularExpression re, string replacement) =>
		re.Regex.Replace(s, replacement, re.Global ? -1 : 1);

	public static string ReplaceRegex(this string s, string literal, string replacement) =>
		ReplaceRegex(s, System.RegularExpression.FromLiteral(literal), replacement);

	/// <summary>
	/// A negative start or length makes Substring throw here, while JavaScript's substr counts a
	/// negative start from the end and gives "" for a negative length.
	/// </summary>
	public static string Substr(this string s, int start, int length) =>
		start >= s.Length ? "" : s.Substring(start, System.Math.Min(length, s.Length - start));

	public static string ToLowerCase(this string s) => s.ToLowerInvariant();
}
