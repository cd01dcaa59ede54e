using System;
using System.Collections.Generic;
using System.Html;
using System.Linq;
using jQueryApi;
using Nsb.Classes;

namespace Awaiter {
	/// <summary>
	/// A chain of steps. A step may wait: AddAw hands a child Await to its function and goes on at the
	/// child's Done(); AddDl goes on when the function calls Done() on this chain. A failed step goes to
	/// the HandleDl that follows it.
	/// </summary>
	public class Await {
		public static readonly Dictionary<string, object> Files = new Dictionary<string, object>();

		sealed class Step {
			public Action<Await> Run;
			public bool Waits;
			public Action<Await> Handler;
		}

		readonly List<Step> _steps = new List<Step>();
		int _at;
		bool _ended;
		Action _then;
		Action<Exception> _failUp;

		public object Result;
		public Exception Error;

		internal Await Then(Action then) {
			_then = then;
			return this;
		}

		public Await AddDx(Action<Await> fn) {
			_steps.Add(new Step { Run = fn });
			return this;
		}

		public Await AddDl(Action<Await> fn) {
			_steps.Add(new Step { Run = fn, Waits = true });
			return this;
		}

		public Await AddAw(Delegate fn, params object[] args) {
			_steps.Add(new Step {
				Waits = true,
				Run = aw => {
					var child = new Await { Result = Result, _failUp = Fail };
					child._then = () => {
						Result = child.Result;
						Done();
					};
					Evo.Invoke(fn, new object[] { child }.Concat(args).ToArray());
				}
			});
			return this;
		}

		public Await AddAw<T>(Action<Await, T> fn, T arg) where T : class => AddAw((Delegate)fn, arg);

		public Await HandleDl(string name, Action<Await> fn) {
			_steps.Add(new Step { Handler = fn });
			return this;
		}

		public Await LoadText(string name, string url) =>
			AddAw((Action<Await>)(aw => jQuery.Ajax(new Dictionary(
				"url", url,
				"type", "GET",
				"success", (Action<string>)(text => {
					Files[name] = text;
					aw.Done();
				}),
				"error", (Action<string>)(msg => aw.Fail(new Exception("Failed to load " + url + ": " + msg)))))));

		public void Commit() {
			_at = 0;
			Done();
		}

		/// <summary>Runs the chain, then finishes the parent.</summary>
		public void Commit(Await parent) {
			_then = parent.Done;
			Commit();
		}

		/// <summary>The step under way is over: the next one runs.</summary>
		public void Done() {
			while (_at < _steps.Count) {
				var step = _steps[_at++];
				if (step.Handler != null)
					continue;
				step.Run(this);
				if (step.Waits)
					return;
			}
			if (!_ended) {
				_ended = true;
				_then?.Invoke();
			}
		}

		/// <summary>Ends the chain here; nothing after it runs.</summary>
		public void Abort() {
			_ended = true;
			_at = _steps.Count;
		}

		/// <summary>The step failed: the next HandleDl handles it, else the failure goes up or is thrown.</summary>
		public void Fail(Exception error) {
			Error = error;
			int h = _steps.FindIndex(_at, s => s.Handler != null);
			if (h >= 0) {
				_at = h + 1;
				_steps[h].Handler(this);
			} else if (_failUp != null)
				_failUp(error);
			else
				throw error;
		}

		public static void AbortAw(Await aw) {
			aw.Abort();
		}

		public static void RethrowAw(Await aw) {
			throw aw.Error;
		}

		/// <summary>A step that goes on later, once the page has done what it is doing.</summary>
		public static void AsyncAw(Await aw) {
			Window.SetTimeout(aw.Done, 0);
		}

		/// <summary>Asks for text in a dialog; the Ask whose Customize the options carry builds it.</summary>
		public void TextAreaAw(Dictionary options) {
			((options["Customize"] as Delegate)?.Target as Ask ?? new Ask()).TextAreaAw(this, options);
		}
	}
}
