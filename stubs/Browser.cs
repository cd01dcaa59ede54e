// Stand-in for the browser behind System.Html and jQueryApi: an AngleSharp DOM, a plain layout from
// inline css, bubbling events with jQuery namespaces and live handlers, a virtual clock, localStorage,
// the page's web server (PageServer), jQuery UI's drag and drop (UserInterface), and the driver that the
// example and the tests share: PageHost loads the script as a page does and Act carries out user actions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Html;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Text;
using AngleSharp.Dom;
using Element = System.Html.Element;
using Document = System.Html.Document;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using jQueryApi;

namespace ScriptSharp {
	public static class Browser {
		const double WindowWidth = 1024, WindowHeight = 768;
		internal static IHtmlDocument Doc;
		internal static double Now;
		internal static readonly System.Collections.Generic.Dictionary<string, string> Storage = new System.Collections.Generic.Dictionary<string, string>();
		internal static Element Focused;
		internal static double PointerX, PointerY;
		static readonly List<(double Due, int Seq, Action Fn)> Timers = new List<(double, int, Action)>();
		static int _seq;
		static readonly StringBuilder Output = new StringBuilder();

		internal static void Print(string line) => Output.Append(line).Append('\n');

		static string TakeOutput() {
			var s = Output.ToString();
			Output.Clear();
			return s;
		}

		// The clock
		internal static int SetTimeout(Action fn, int ms) {
			Timers.Add((Now + Math.Max(ms, 0), ++_seq, fn));
			return _seq;
		}

		/// <summary>Lets time pass to the given moment, running the timers due by then in order.</summary>
		static void RunUntil(double until) {
			while (true) {
				var due = Timers.Where(t => t.Due <= until).OrderBy(t => t.Due).ThenBy(t => t.Seq).ToList();
				if (due.Count == 0) break;
				Timers.Remove(due[0]);
				Now = Math.Max(Now, due[0].Due);
				Guard(due[0].Fn);
			}
			Now = Math.Max(Now, until);
		}

		/// <summary>Short timers (up to 100 ms) run after each action.</summary>
		static void Settle() {
			// Time passes only here and in RunUntil. A browser runs timers by the wall clock, but
			// this stub runs only those due within 100 ms after an action and leaves the rest for
			// a wait.
			while (Timers.Any(t => t.Due <= Now + 100))
				RunUntil(Timers.Min(t => t.Due));
		}

		static void Guard(Action fn) {
			try {
				fn();
			} catch (Exception x) {
				while (x is TargetInvocationException && x.InnerException != null) x = x.InnerException;
				Print("error: " + x.GetType().Name + ": " + x.Message);
			}
		}

		/// <summary>Calls a JavaScript callback with as many of the arguments as it takes.</summary>
		internal static object Call(object fn, params object[] args) {
			if (fn is ScriptFunction sf) return sf.Call(args);
			if (!(fn is Delegate d)) return null;
			try {
				return d.DynamicInvoke(args.Take(d.Method.GetParameters().Length - (d.Method.IsStatic && d.Target != null ? 1 : 0)).ToArray());
			} catch (TargetInvocationException x) {
				ExceptionDispatchInfo.Capture(x.InnerException).Throw();
				throw;
			}
		}

		// Css and layout
		static List<KeyValuePair<string, string>> Styles(IElement d) =>
			(d.GetAttribute("style") ?? "").Split(';').Select(p => p.Split(':', 2)).Where(p => p.Length == 2)
				.Select(p => new KeyValuePair<string, string>(p[0].Trim().ToLowerInvariant(), p[1].Trim())).ToList();

		static string Style(IElement d, string name) => Styles(d).Where(kv => kv.Key == name).Select(kv => kv.Value).LastOrDefault();

		static readonly string[] Unitless = { "z-index", "opacity", "font-weight", "line-height", "zoom", "column-count", "order", "orphans", "widows", "fill-opacity" };

		internal static void SetStyle(IElement d, string name, object value) {
			var text = value == null ? "" : value is string s ? s
				: Script.ToJsString(value) + (Unitless.Contains(name) ? "" : "px");
			var styles = Styles(d);
			int at = styles.FindIndex(kv => kv.Key == name);
			if (text == "") {
				if (at >= 0) styles.RemoveAt(at);
			} else if (at >= 0)
				styles[at] = new KeyValuePair<string, string>(name, text);
			else
				styles.Add(new KeyValuePair<string, string>(name, text));
			if (styles.Count == 0) d.RemoveAttribute("style");
			else d.SetAttribute("style", string.Join(" ", styles.Select(kv => kv.Key + ": " + kv.Value + ";")));
		}

		static readonly string[] Sides = { "top", "right", "bottom", "left" };

		/// <summary>One side of a box shorthand such as "1px 2px".</summary>
		static string Side(string shorthand, string side) {
			var v = shorthand.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			int i = Array.IndexOf(Sides, side);
			return v.Length == 0 ? null : v[v.Length == 1 ? 0 : v.Length == 2 ? i % 2 : v.Length == 3 ? (i == 3 ? 1 : i) : i];
		}

		internal static string ComputedStyle(IElement d, string name) {
			var own = Style(d, name);
			if (own != null) return own;
			foreach (var side in Sides) {
				if (name == "padding-" + side)
					return Side(Style(d, "padding") ?? "", side) ?? "0px";
				if (name == "border-" + side + "-width") {
					var border = Style(d, "border-" + side) ?? Style(d, "border") ?? "";
					var style = Style(d, "border-" + side + "-style") ?? Side(Style(d, "border-style") ?? "", side)
						?? border.Split(' ').FirstOrDefault(w => w.Length > 0 && char.IsLetter(w[0]) && !w.StartsWith("rgb") && w != "thin" && w != "medium" && w != "thick");
					if (style == null || style == "none" || style == "hidden") return "0px";
					return Side(Style(d, "border-width") ?? "", side) ?? border.Split(' ').FirstOrDefault(w => w.Length > 0 && char.IsDigit(w[0])) ?? "3px";
				}
			}
			if (name.StartsWith("border-") && name.EndsWith("-radius"))
				return Side(Style(d, "border-radius") ?? "", "top") ?? "0px";
			if (name == "top" || name == "left") return "0px";
			// A property with no inline value reads as an empty string here, whereas a browser's
			// computed style always gives a resolved value.
			return "";
		}

		static double Px(string v) {
			var n = Number.ParseDouble(v);
			return double.IsNaN(n) ? 0 : n;
		}

		static bool IsRoot(IElement d) => d == null || d == Doc.Body || d == Doc.DocumentElement;

		/// <summary>Border, and padding unless left out, on one side.</summary>
		internal static double Frame(IElement d, string side, bool padding = true) =>
			Px(ComputedStyle(d, "border-" + side + "-width")) + (padding ? Px(ComputedStyle(d, "padding-" + side)) : 0);

		static double Size(IElement d, string name, string first, string last, double window) {
			// The body and html take the whole window here, ignoring their own styles and the
			// default body margin a browser applies.
			if (IsRoot(d)) return window;
			var v = Style(d, name);
			var parent = d.ParentElement;
			double Inner() => parent == null ? 0 : Size(parent, name, first, last, window);
			if (v != null && v.EndsWith("%")) return Inner() * Px(v) / 100;
			if (v != null && v != "auto") return Px(v);
			// An auto height, or the auto width of an absolute box, is 0 here, while a browser
			// sizes such boxes to their content.
			if (name == "height" || Style(d, "position") == "absolute" || parent == null) return 0;
			return Inner() - Frame(d, first) - Frame(d, last);
		}

		internal static double Width(IElement d) => Size(d, "width", "left", "right", WindowWidth);

		internal static double Height(IElement d) => Size(d, "height", "top", "bottom", WindowHeight);

		/// <summary>The border box's place in the page.</summary>
		internal static (double X, double Y) Offset(IElement d) {
			if (IsRoot(d)) return (0, 0);
			var parent = d.ParentElement;
			var p = Offset(parent);
			double x = p.X, y = p.Y;
			if (!IsRoot(parent)) {
				x += Frame(parent, "left", false);
				y += Frame(parent, "top", false);
			}
			var position = Style(d, "position");
			if (position == "absolute" || position == "relative" || position == "fixed") {
				var left = Style(d, "left") ?? "0";
				var top = Style(d, "top") ?? "0";
				x += left.EndsWith("%") ? (Width(parent) + Frame(parent, "left") + Frame(parent, "right") - Frame(parent, "left", false) - Frame(parent, "right", false)) * Px(left) / 100 : Px(left);
				y += top.EndsWith("%") ? (Height(parent) + Frame(parent, "top") + Frame(parent, "bottom") - Frame(parent, "top", false) - Frame(parent, "bottom", false)) * Px(top) / 100 : Px(top);
			} else if (!IsRoot(parent)) {
				x += Px(ComputedStyle(parent, "padding-left"));
				y += Px(ComputedStyle(parent, "padding-top"));
			}
			// Only margin-left and margin-top are read. The margin shorthand is ignored here,
			// though a browser honors it.
			return (x + Px(Style(d, "margin-left")), y + Px(Style(d, "margin-top")));
		}

		internal static bool Visible(IElement d) {
			for (var e = d; e != null; e = e.ParentElement) {
				if (Style(e, "display") == "none") return false;
				if (e == Doc.DocumentElement) return true;
			}
			return false;
		}

		// Events
		internal static void On(Element el, string types, string selector, jQueryEventHandler fn) {
			foreach (var type in types.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
				var parts = type.Split('.', 2);
				el.Handlers.Add(new Handler { Type = parts[0], Namespace = parts.Length > 1 ? parts[1] : null, Selector = selector, Fn = fn });
			}
		}

		internal static void Off(Element el, string types, string selector) {
			foreach (var type in types.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
				var parts = type.Split('.', 2);
				el.Handlers.RemoveAll(h => (parts[0] == "" || h.Type == parts[0]) && (parts.Length == 1 || h.Namespace == parts[1])
					&& (selector == null || h.Selector == selector));
			}
		}

		/// <summary>
		/// Bubbles the event from the target to the document. Live handlers run at the document first, each
		/// once, for the closest element that matches its selector, as .live() did.
		/// </summary>
		internal static void Dispatch(Element target, jQueryEvent e) {
			e.Target ??= target;
			var path = new List<INode>();
			for (var n = target.Node; n != null; n = n.Parent) path.Add(n);
			foreach (var node in path) {
				var el = Element.Of(node);
				if (node is IDocument) {
					var live = el.Handlers.Where(h => h.Selector != null && h.Type == e.Type)
						.Select(h => (h, At: path.FindIndex(n => n is IElement m && m.Matches(h.Selector)))).Where(m => m.At >= 0).OrderBy(m => m.At).ToList();
					foreach (var (h, _) in live) {
						h.Fn(e);
						if (e.Stopped) return;
					}
				}
				foreach (var h in el.Handlers.Where(h => h.Selector == null && h.Type == e.Type).ToList())
					h.Fn(e);
				if (e.Stopped) return;
			}
		}

		// The page
		static void Boot() {
			Doc = new HtmlParser().ParseDocument("<html><head></head><body></body></html>");
			// The clock starts at the real time, as a browser's does, in milliseconds; kept within an int, which
			// Date.GetTime gives, for the next twelve days of virtual time.
			Now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % (1 << 30);
			// JavaScript writes and reads numbers the same under every locale.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Script.Reset();
		}

		/// <summary>Opens the page: loads the script as a page does (every static constructor runs), then calls its start.</summary>
		public static string OpenPage(string site, string pages, string script, string start, string partitionKey, string rowKey) {
			PageServer.Site = site;
			PageServer.Pages = pages;
			Boot();
			var asm = AssemblyLoadContext.GetLoadContext(typeof(Browser).Assembly).LoadFromAssemblyName(new AssemblyName(script));
			foreach (var t in asm.GetTypes().Where(t => !t.IsGenericTypeDefinition))
				Guard(() => RuntimeHelpers.RunClassConstructor(t.TypeHandle));
			Guard(() => Activator.CreateInstance(asm.GetType(start), partitionKey, rowKey));
			Settle();
			return TakeOutput();
		}

		static Element One(string selector) =>
			jQuery.Select(selector).Els.FirstOrDefault() ?? throw new ArgumentException("nothing matches " + selector);

		static readonly System.Collections.Generic.Dictionary<string, int> KeyCodes = new System.Collections.Generic.Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) {
			{ "Backspace", 8 }, { "Tab", 9 }, { "Enter", 13 }, { "Escape", 27 }, { "Esc", 27 }, { "Space", 32 },
			{ "Left", 37 }, { "Up", 38 }, { "Right", 39 }, { "Down", 40 }, { "Delete", 46 }
		};

		static void Mouse(string type, Element target, bool alt = false) =>
			Dispatch(target, new jQueryEvent { Type = type, PageX = (int)PointerX, PageY = (int)PointerY, AltKey = alt });

		/// <summary>Carries out one user action and gives what the page printed meanwhile.</summary>
		public static string Act(string line) {
			Guard(() => Do(line));
			Settle();
			return TakeOutput();
		}

		static void Do(string line) {
			var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			var rest = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
			// The selector is what is left once the action's trailing words are taken off.
			string Sel(int trailing) => string.Join(" ", words.Skip(1).Take(words.Length - 1 - trailing));
			int flag = words.Last() == "shift" || words.Last() == "alt" ? 1 : 0;
				switch (words.FirstOrDefault()) {
					case null: break;
					// A browser would also fire mouseenter.
					case "hover": Mouse("mouseover", One(rest)); break;
					// This mouseleave bubbles through Dispatch to every ancestor, whereas a
					// browser's mouseleave does not bubble.
					case "leave": Mouse("mouseleave", One(rest)); break;
					// No mousedown or mouseup comes before this click, unlike in a browser.
					case "click": Mouse("click", One(rest)); break;
					case "dblclick": Mouse("dblclick", One(rest)); break;
					case "rightclick":
						Dispatch(One(Sel(flag)), new jQueryEvent { Type = "contextmenu", ShiftKey = flag == 1 });
						break;
					case "mousedown":
						var o = Offset(One(rest).Dom);
						(PointerX, PointerY) = (o.X + 1, o.Y + 1);
						Mouse("mousedown", One(rest));
						break;
					case "mousemove":
						(PointerX, PointerY) = (double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture));
						Mouse("mousemove", Document.Body);
						break;
					case "mouseup": Mouse("mouseup", Document.Body, words.Contains("alt")); break;
					case "drag":
						Do("mousedown " + Sel(2 + flag));
						Settle();
						Do("mousemove " + Script.ToJsString(PointerX + double.Parse(words[words.Length - 2 - flag], CultureInfo.InvariantCulture)) + " "
							+ Script.ToJsString(PointerY + double.Parse(words[words.Length - 1 - flag], CultureInfo.InvariantCulture)));
						Settle();
						Mouse("mouseup", Document.Body, words.Contains("alt"));
						break;
					case "key":
						var parts = rest.Split('+');
						var key = parts.Last();
						int which = KeyCodes.TryGetValue(key, out var code) ? code
							: key.Length > 1 && key[0] == 'F' ? 111 + int.Parse(key.Substring(1)) : char.ToUpperInvariant(key[0]);
						bool Has(string m) => parts.Any(p => p.Equals(m, StringComparison.OrdinalIgnoreCase));
						// Only keydown is sent. No keypress or keyup follows, and no character
						// reaches a focused field, unlike in a browser.
						Dispatch(Focused != null && Visible(Focused.Dom) ? Focused : Document.Body,
							new jQueryEvent { Type = "keydown", Which = which, CtrlKey = Has("ctrl"), ShiftKey = Has("shift"), AltKey = Has("alt") });
						break;
					case "type":
						// The value is set at once and focus is given, with none of the key or
						// input events that real typing fires.
						new jQueryObject(One(words[1])).Value(rest.Substring(words[1].Length).Trim().Replace("\\n", "\n").Replace("\\t", "\t")).Focus();
						break;
					case "choose":
						new jQueryObject(One(Sel(1))).Value(words.Last()).Trigger("change");
						break;
					case "wait": RunUntil(Now + double.Parse(words[1], CultureInfo.InvariantCulture)); break;
					case "dump":
						if (rest == "html") Print(Doc.DocumentElement.OuterHtml);
						else foreach (var e in jQuery.Select(rest == "" ? "body" : rest).Els) Print(e.Dom.OuterHtml);
						break;
					default: Print("unknown action: " + line); break;
				}
		}
	}

	/// <summary>The page's web server: static files from site/, and page blobs in the pages folder.</summary>
	public static class PageServer {
		internal static string Site, Pages;

		internal static string Serve(string type, string url, Dictionary data) {
			if (url.StartsWith("/blob/")) {
				var keys = url.Substring(6).Split('/');
				var file = Path.Combine(Pages, keys[0], keys[1] + ".json");
				if (type == "GET") return File.ReadAllText(file);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				if (data["backup"] is true && File.Exists(file)) File.Copy(file, file + ".bak", true);
				File.WriteAllText(file, (string)data["content"]);
				return "ok";
			}
			return File.ReadAllText(Path.Combine(Site, url.TrimStart('/')));
		}
	}

	/// <summary>jQuery UI's draggable and droppable: the drag follows the pointer, and a mouseup drops it there.</summary>
	internal static class UserInterface {
		static Element _drag, _over;
		static bool _started;
		static double _startX, _startY;
		static (double X, double Y) _origin;

		internal static void Draggable(Element el, object options) {
			if (options is string command) {
				// Any command other than "disable", such as "destroy", re-enables dragging here;
				// jQuery UI does not treat it so.
				el.DragDisabled = command == "disable";
				return;
			}
			if (el.DragOptions == null)
				Browser.On(el, "mousedown.uidraggable", null, e => Down(el, e));
			el.DragOptions = (Dictionary)options;
		}

		internal static void Droppable(Element el, Dictionary options) {
			el.DropOptions ??= new Dictionary();
			jQuery.Extend(el.DropOptions, options);
		}

		static void Down(Element el, jQueryEvent e) {
			if (el.DragDisabled || e.Handled) return;
			e.Handled = true;
			(_drag, _started, _startX, _startY) = (el, false, Browser.PointerX, Browser.PointerY);
			var doc = Element.Of(Browser.Doc);
			Browser.On(doc, "mousemove.uidraggable", null, Move);
			Browser.On(doc, "mouseup.uidraggable", null, Up);
		}

		static jQueryEvent Event(jQueryEvent e, Element target) =>
			new jQueryEvent { Type = e.Type, Target = target, PageX = e.PageX, PageY = e.PageY, AltKey = e.AltKey, ShiftKey = e.ShiftKey, CtrlKey = e.CtrlKey };

		static void Move(jQueryEvent e) {
			if (_drag == null) return;
			var ui = new jQueryUiObject { draggable = new jQueryObject(_drag) };
			if (!_started) {
				_started = true;
				_origin = Browser.Offset(_drag.Dom);
				Browser.Call(_drag.DragOptions["start"], Event(e, _drag), ui);
			}
			// The dragged element itself moves, and jQuery UI options such as helper, axis, grid
			// and containment are ignored.
			ui.draggable.Offset(new jQueryPosition { Left = _origin.X + e.PageX - _startX, Top = _origin.Y + e.PageY - _startY });
			Browser.Call(_drag.DragOptions["drag"], Event(e, _drag), ui);
			// A droppable counts only while the pointer is inside it, like jQuery UI's pointer
			// tolerance rather than its default intersect. Only the most deeply nested one gets
			// over, out and drop, whereas jQuery UI notifies every overlapping droppable unless
			// one is greedy.
			var target = Browser.Doc.QuerySelectorAll("*").Select(Element.Of)
				.Where(c => c.DropOptions != null && c.DropOptions["disabled"] as bool? != true && Browser.Visible(c.Dom)
					&& c.Dom != _drag.Dom && !_drag.Dom.Contains(c.Dom) && _drag.Dom.Matches((string)c.DropOptions["accept"] ?? "*") && Under(c))
				.OrderBy(c => c.Dom.GetAncestors().Count()).LastOrDefault();
			if (target == _over) return;
			if (_over != null) {
				new jQueryObject(_over).RemoveClass((string)_over.DropOptions["hoverClass"] ?? "");
				Browser.Call(_over.DropOptions["out"], Event(e, _over), ui);
			}
			_over = target;
			if (target != null) {
				new jQueryObject(target).AddClass((string)target.DropOptions["hoverClass"] ?? "");
				Browser.Call(target.DropOptions["over"], Event(e, target), ui);
			}
		}

		static bool Under(Element c) {
			var o = Browser.Offset(c.Dom);
			var j = new jQueryObject(c);
			return Browser.PointerX >= o.X && Browser.PointerX < o.X + j.GetOuterWidth() && Browser.PointerY >= o.Y && Browser.PointerY < o.Y + j.GetOuterHeight();
		}

		static void Up(jQueryEvent e) {
			Browser.Off(Element.Of(Browser.Doc), ".uidraggable", null);
			var drag = _drag;
			var over = _over;
			(_drag, _over) = (null, null);
			if (drag == null || !_started) return;
			var ui = new jQueryUiObject { draggable = new jQueryObject(drag) };
			if (over != null) {
				new jQueryObject(over).RemoveClass((string)over.DropOptions["hoverClass"] ?? "");
				Browser.Call(over.DropOptions["drop"], Event(e, over), ui);
			}
			Browser.Call(drag.DragOptions["stop"], Event(e, drag), ui);
		}
	}

	/// <summary>The host's loader: each page gets its own copy of the stand-ins and the script, as a new browser tab would.</summary>
	public static class PageHost {
		sealed class PageContext : AssemblyLoadContext {
			protected override Assembly Load(AssemblyName name) {
				var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
				return (name.Name == "Stubs" || name.Name == "MinionsEdit") && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
			}
		}

		public static Func<string, string> Open(string script, string start, string pages, string partitionKey, string rowKey, out string opening) {
			var browser = new PageContext().LoadFromAssemblyName(new AssemblyName("Stubs")).GetType(typeof(Browser).FullName);
			opening = (string)browser.GetMethod(nameof(Browser.OpenPage)).Invoke(null,
				new object[] { Path.Combine(AppContext.BaseDirectory, "site"), pages, script, start, partitionKey, rowKey });
			return (Func<string, string>)browser.GetMethod(nameof(Browser.Act)).CreateDelegate(typeof(Func<string, string>));
		}
	}
}
