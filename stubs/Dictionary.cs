// Stand-in for Script#'s Dictionary and Dictionary<K,V>: both are JavaScript objects (an ordered map of
// string keys), so a missing key reads null, enumeration survives changes, and one object seen as
// another class (a cast that was free in JavaScript) shares the same map. Global, so they win over .NET's.
using System.Collections;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System;
using ScriptSharp;
using Map = System.Collections.Generic.OrderedDictionary<string, object>;

namespace System {
	/// <summary>A JavaScript object: the map every Script# record and dictionary stands on.</summary>
	public abstract class Record : DynamicObject {
		internal Map Map = new Map();

		internal object Read(string key) => Map.TryGetValue(key, out var v) ? v : null;

		internal System.Collections.Generic.IEnumerable<string> KeysNow() =>
			Map.Keys.ToArray().Where(Map.ContainsKey);

		protected T Get<T>(string key) => Shape.To<T>(Read(key));

		/// <summary>A number field that is missing reads NaN, as undefined does in arithmetic.</summary>
		protected double Num(string key) => Read(key) == null ? double.NaN : System.Convert.ToDouble(Read(key));

		protected void Set(string key, object value) => Map[key] = value;

		protected T Set<T>(string key, T value) {
			Map[key] = value;
			return value;
		}

		public override bool TryConvert(ConvertBinder binder, out object result) {
			result = Shape.To(this, binder.Type);
			return true;
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result) {
			result = Read(binder.Name);
			return true;
		}
	}
}

namespace ScriptSharp {
	/// <summary>A JavaScript array as Json.Parse and Script.Eval give it; it converts to the list or array the code casts it to.</summary>
	public sealed class JsArray : DynamicObject, IEnumerable {
		public readonly System.Collections.Generic.List<object> Items = new System.Collections.Generic.List<object>();

		public IEnumerator GetEnumerator() => Items.GetEnumerator();

		public override bool TryConvert(ConvertBinder binder, out object result) {
			result = Shape.To(this, binder.Type);
			return true;
		}
	}

	/// <summary>Conversion by shape: what a JavaScript cast did, done on .NET.</summary>
	public static class Shape {
		public static T To<T>(object value) => value == null ? default : (T)To(value, typeof(T));

		public static object To(object value, System.Type type) {
			if (value == null || type.IsInstanceOfType(value))
				return value;
			if (value is Record so && typeof(Record).IsAssignableFrom(type)) {
				var result = (Record)System.Activator.CreateInstance(type);
				result.Map = so.Map;
				return result;
			}
			if (value is IEnumerable items && !(value is string) && !(value is Record)) {
				var element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
				var list = (IList)System.Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(element));
				foreach (var item in items)
					list.Add(To(item, element));
				if (!type.IsArray)
					return list;
				var array = System.Array.CreateInstance(element, list.Count);
				list.CopyTo(array, 0);
				return array;
			}
			if (value is ScriptFunction fn && typeof(System.Delegate).IsAssignableFrom(type))
				return fn.As(type);
			if (type == typeof(string))
				return Script.ToJsString(value);
			if (type.IsPrimitive && value is System.IConvertible)
				return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
			throw new System.InvalidCastException("Cannot see " + value.GetType().Name + " as " + type.Name);
		}
	}

	/// <summary>A JavaScript function that Script.Eval gave; a cast makes it the delegate the code calls.</summary>
	public sealed class ScriptFunction : DynamicObject {
		readonly System.Func<object[], object> _call;

		public ScriptFunction(System.Func<object[], object> call) {
			_call = call;
		}

		public override bool TryConvert(ConvertBinder binder, out object result) {
			result = As(binder.Type);
			return true;
		}

		public System.Delegate As(System.Type type) {
			var invoke = type.GetMethod("Invoke");
			var args = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
			Expression body = Expression.Call(Expression.Constant(this), typeof(ScriptFunction).GetMethod(nameof(Call)),
				Expression.NewArrayInit(typeof(object), args.Select(a => Expression.Convert(a, typeof(object)))));
			if (invoke.ReturnType != typeof(void))
				body = Expression.Convert(body, invoke.ReturnType);
			return Expression.Lambda(type, body, args).Compile();
		}

		public object Call(object[] args) => _call(args);
	}
}

public class Dictionary : Record, System.Collections.Generic.IEnumerable<DictionaryEntry> {
	public Dictionary() {
	}

	public Dictionary(params object[] nameValuePairs) {
		for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
			Map[(string)nameValuePairs[i]] = nameValuePairs[i + 1];
	}

	public object this[string key] {
		get => Read(key);
		set => Map[key] = value;
	}

	public void Add(string key, object value) => Map[key] = value;

	public System.Collections.Generic.IEnumerator<DictionaryEntry> GetEnumerator() {
		foreach (var key in KeysNow())
			yield return new DictionaryEntry(key, Read(key));
	}

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Dictionary<TKey, TValue> : Record, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<TKey, TValue>> {
	public Dictionary() {
	}

	public Dictionary(params object[] nameValuePairs) {
		for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
			Map[(string)nameValuePairs[i]] = nameValuePairs[i + 1];
	}

	public TValue this[TKey key] {
		get => Shape.To<TValue>(Read(key.ToString()));
		set => Map[key.ToString()] = value;
	}

	public TKey[] Keys => KeysNow().Select(k => (TKey)(object)k).ToArray();

	public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<TKey, TValue>> GetEnumerator() {
		foreach (var key in KeysNow())
			yield return new System.Collections.Generic.KeyValuePair<TKey, TValue>((TKey)(object)key, Shape.To<TValue>(Read(key)));
	}

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	public static implicit operator Dictionary<TKey, TValue>(Dictionary d) => (Dictionary<TKey, TValue>)Shape.To(d, typeof(Dictionary<TKey, TValue>));
}
