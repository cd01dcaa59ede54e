using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Awaiter;
using jQueryApi;

namespace Nsb.Classes {
	/// <summary>
	/// An event object: a value, a name and a jQuery event handed to the function it evokes, with a
	/// response that runs after it. Named events are bound once and triggered from anywhere.
	/// </summary>
	public class Evo {
		static readonly Dictionary<string, List<Evo>> Bound = new Dictionary<string, List<Evo>>();

		Delegate _fn;
		Action<Evo> _evoke;
		Action<Evo> _response;
		bool _owned;

		public object Value;
		public string Name;
		public jQueryEvent Event;

		/// <summary>Calls fn with as many of the arguments as it takes, letting its exceptions through.</summary>
		internal static object Invoke(Delegate fn, object[] args) {
			try {
				return fn.DynamicInvoke(args.Take(fn.Method.GetParameters().Length).ToArray());
			} catch (TargetInvocationException x) {
				ExceptionDispatchInfo.Capture(x.InnerException).Throw();
				throw;
			}
		}

		public Evo Fn(Delegate fn) {
			_fn = fn;
			return this;
		}

		public static void Bind(string name, Evo evo) {
			var list = Bound[name] ?? (Bound[name] = new List<Evo>());
			list.Add(evo);
		}

		public static void Trigger(string name, params object[] args) {
			var list = Bound[name];
			if (list != null)
				foreach (var evo in list.ToList())
					Invoke(evo._fn, args);
		}

		/// <summary>Triggers a handler that takes an Await; with none bound the Await is done at once.</summary>
		public static void TriggerAw(Await awp, string name, object value) {
			if (Bound[name] == null)
				awp.Done();
			else
				Trigger(name, awp, value);
		}

		/// <summary>Calls className.method(e) where the page's script has such a class.</summary>
		public static void TryEv(string className, string method, jQueryEvent e) {
			var type = typeof(Evo).Assembly.GetTypes().FirstOrDefault(t => t.Name == className);
			type?.GetMethod(method, BindingFlags.Public | BindingFlags.Static)?.Invoke(null, new object[] { e });
		}

		public Evo SetValue(string name, object value) {
			Name = name;
			Value = value;
			return this;
		}

		public Evo SetValue(object value) {
			Value = value;
			return this;
		}

		public Evo Ev(jQueryEvent e) {
			Event = e;
			return this;
		}

		public Evo Evoke(Action<Evo> fn) {
			_evoke = fn;
			return this;
		}

		public Evo Response(Action<Evo> fn) {
			_response = fn;
			return this;
		}

		public void Fire() {
			_evoke?.Invoke(this);
			if (!_owned)
				_response?.Invoke(this);
		}

		/// <summary>Fires once the given step is done, e.g. Await.AsyncAw to fire later.</summary>
		public void Fire(Action<Await> when) {
			new Await().AddAw(when).AddDx(a => Fire()).Commit();
		}

		public void FireWith(Action<Evo> fn) {
			Evoke(fn).Fire();
		}

		/// <summary>The evoked function takes the response over: it runs when the Await handed back is done.</summary>
		public Await TakeAndOwnResponse() {
			_owned = true;
			return new Await().Then(() => _response?.Invoke(this));
		}
	}
}
