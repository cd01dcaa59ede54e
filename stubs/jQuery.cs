// Stand-in for Script#'s jQueryApi (jQuery, jQueryObject, jQueryEvent, jQueryPosition, jQueryUiObject)
// with jQuery UI's draggable, droppable and position, over the stand-in browser in Browser.cs.
using System;
using System.Collections.Generic;
using System.Html;
using System.Linq;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Element = System.Html.Element;
using AngleSharp.Html.Dom;
using ScriptSharp;

namespace jQueryApi {
	public delegate void jQueryEventHandler(jQueryEvent e);

	public class jQueryEvent {
		public string Type;
		public Element Target;
		public int Which;
		public bool ShiftKey, CtrlKey, AltKey;
		public int PageX, PageY;
		internal bool Stopped, Handled;

		/// <summary>
		/// Does nothing here, so the default action is never cancelled and the call is not
		/// recorded, while jQuery marks the event as default-prevented.
		/// </summary>
		public void PreventDefault() { }

		public void StopPropagation() => Stopped = true;
	}

	public class jQueryPosition : Record {
		public double Top { get => Num("top"); set => Set("top", value); }
		public double Left { get => Num("left"); set => Set("left", value); }
	}

	/// <summary>The ui argument of jQuery UI's callbacks.</summary>
	public class jQueryUiObject {
		public jQueryObject draggable;
		public jQueryEvent e;
	}

	public static class jQuery {
		public static jQueryObject Document => new jQueryObject(Element.Of(Browser.Doc));

		public static jQueryObject Select(string selector) => Select(selector, null);

		public static jQueryObject Select(string selector, jQueryObject context) {
			var roots = context == null ? new[] { (INode)Browser.Doc } : context.Els.Select(e => e.Node);
			return new jQueryObject(roots.SelectMany(r => r is IParentNode p ? p.QuerySelectorAll(selector) : Enumerable.Empty<IElement>())
				.Distinct().Select(Element.Of)) { Selector = selector };
		}

		/// <summary>As jQuery 1.x: &lt;div/&gt; is read as &lt;div&gt;&lt;/div&gt;.</summary>
		internal static string Prefilter(string html) =>
			Regex.Replace(html, @"<(?!area|br|col|embed|hr|img|input|link|meta|param)(([\w:-]+)[^>]*)/>", "<$1></$2>", RegexOptions.IgnoreCase);

		public static jQueryObject FromHtml(string html) {
			var holder = Browser.Doc.CreateElement("div");
			holder.InnerHtml = Prefilter(html);
			// Children holds only elements, so text before, between or after the tags is lost,
			// while jQuery keeps such text nodes in the result.
			var nodes = holder.Children.ToList();
			foreach (var n in nodes)
				n.Remove();
			return new jQueryObject(nodes.Select(Element.Of));
		}

		public static jQueryObject FromElement(Element e) => new jQueryObject(e);

		public static jQueryObject FromObject(object o) => o is jQueryObject j ? j : new jQueryObject(o as Element);

		public static void Extend(Dictionary target, Dictionary source) {
			if (source != null)
				foreach (var key in source.KeysNow())
					target[key] = source[key];
		}

		public static bool IsArray(object o) => o is System.Collections.IList || o is JsArray;

		/// <summary>Ajax to the page's web server; the answer arrives later, as over a network.</summary>
		public static void Ajax(Dictionary options) {
			bool ok;
			string answer;
			try {
				answer = PageServer.Serve((string)options["type"] ?? "GET", (string)options["url"], options["data"] as Dictionary);
				ok = true;
			} catch (Exception x) {
				answer = x.Message;
				ok = false;
			}
			Browser.SetTimeout(() => Browser.Call(options[ok ? "success" : "error"], answer), 0);
		}
	}

	public class jQueryObject {
		internal List<Element> Els = new List<Element>();

		public jQueryObject() {
		}

		internal jQueryObject(Element e) {
			if (e != null) Els.Add(e);
		}

		internal jQueryObject(IEnumerable<Element> els) {
			Els = els.Where(e => e != null).ToList();
		}

		IEnumerable<IElement> Doms => Els.Select(e => e.Dom).Where(d => d != null);

		IElement First => Els.Count > 0 ? Els[0].Dom : null;

		public int Length => Els.Count;

		public Element this[int index] => index < Els.Count ? Els[index] : null;

		public T Plugin<T>() where T : jQueryObject, new() => new T { Els = Els };

		// The tree
		public jQueryObject AppendTo(jQueryObject target) {
			// Every element goes to the first target only; jQuery also appends a clone of the
			// elements to each further target.
			foreach (var d in Doms) (target.Els.FirstOrDefault()?.Node as INode)?.AppendChild(d);
			return this;
		}

		public jQueryObject AppendTo(Element target) => AppendTo(new jQueryObject(target));

		public jQueryObject PrependTo(jQueryObject target) {
			var t = target.First;
			foreach (var d in Doms.Reverse()) t?.Prepend(d);
			return this;
		}

		public jQueryObject Append(jQueryObject content) {
			content.AppendTo(this);
			return this;
		}

		public jQueryObject After(string html) {
			foreach (var d in Doms) d.Insert(AdjacentPosition.AfterEnd, jQuery.Prefilter(html));
			return this;
		}

		public jQueryObject InsertBefore(jQueryObject target) {
			foreach (var d in Doms) target.First?.Before(d);
			return this;
		}

		public jQueryObject InsertAfter(jQueryObject target) {
			foreach (var d in Doms.Reverse()) target.First?.After(d);
			return this;
		}

		public jQueryObject Remove() {
			foreach (var d in Doms) d.Remove();
			return this;
		}

		public jQueryObject Empty() {
			foreach (var d in Doms) d.InnerHtml = "";
			return this;
		}

		public jQueryObject Find(string selector) => jQuery.Select(selector, this);

		public jQueryObject Closest(string selector) => new jQueryObject(Doms.Select(d => Element.Of(d.Closest(selector))).Distinct());

		public jQueryObject Parent() => new jQueryObject(Els.Select(e => Element.Of(e.Node.Parent)).Distinct());

		public jQueryObject Children(string selector) => new jQueryObject(Doms.SelectMany(d => d.Children).Where(c => c.Matches(selector)).Select(Element.Of));

		public jQueryObject Next(string selector) => new jQueryObject(Doms.Select(d => d.NextElementSibling).Where(s => s != null && s.Matches(selector)).Select(Element.Of));

		public jQueryObject Prev(string selector) => new jQueryObject(Doms.Select(d => d.PreviousElementSibling).Where(s => s != null && s.Matches(selector)).Select(Element.Of));

		/// <summary>
		/// A negative index makes the list indexer throw here, while jQuery's eq counts it from the
		/// end, so that eq(-1) is the last element.
		/// </summary>
		public jQueryObject Eq(int index) => new jQueryObject(this[index]);

		public jQueryObject Each(Action<int, Element> fn) {
			for (int i = 0; i < Els.Count; i++) fn(i, Els[i]);
			return this;
		}

		public bool Is(string selector) =>
			selector == ":visible" ? Els.Count > 0 && Els.All(e => Browser.Visible(e.Dom)) : Doms.Any(d => d.Matches(selector));

		// Attributes and content
		public jQueryObject Attribute(string name, string value) {
			foreach (var d in Doms) d.SetAttribute(name, value);
			return this;
		}

		public string GetAttribute(string name) => First?.GetAttribute(name);

		public jQueryObject AddClass(string names) {
			foreach (var d in Doms) d.ClassList.Add(names.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			return this;
		}

		public jQueryObject RemoveClass(string names) {
			foreach (var d in Doms) d.ClassList.Remove(names.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			return this;
		}

		public jQueryObject Html(string html) {
			foreach (var d in Doms) d.InnerHtml = jQuery.Prefilter(html);
			return this;
		}

		public string GetHtml() => First?.InnerHtml;

		public jQueryObject Value(string value) {
			foreach (var d in Doms) {
				// Shown in the markup too, so that a dump shows what a field holds.
				if (d is IHtmlTextAreaElement t) t.TextContent = t.Value = value;
				else if (d is IHtmlSelectElement s) {
					foreach (var o in s.Options) o.IsDefaultSelected = o.Value == value;
					s.Value = value;
				}
				else if (d is IHtmlInputElement i) i.Value = value;
			}
			return this;
		}

		public string GetValue() {
			switch (First) {
				case IHtmlTextAreaElement t: return t.Value;
				case IHtmlSelectElement s: return s.Value;
				case IHtmlInputElement i: return i.Value;
				default: return null;
			}
		}

		// Css
		public jQueryObject CSS(Dictionary css) {
			foreach (System.Collections.DictionaryEntry kv in css) CSS((string)kv.Key, kv.Value);
			return this;
		}

		public jQueryObject CSS(object css) {
			foreach (var p in css.GetType().GetProperties()) CSS(p.Name, p.GetValue(css));
			return this;
		}

		public jQueryObject CSS(string name, object value) {
			foreach (var d in Doms) Browser.SetStyle(d, name, value);
			return this;
		}

		public string GetCSS(string name) => First == null ? null : Browser.ComputedStyle(First, name);

		/// <summary>
		/// Clears only the inline display, so an element hidden by a style sheet stays hidden,
		/// while jQuery then gives it its default display to show it.
		/// </summary>
		public jQueryObject Show() => CSS("display", "");

		public jQueryObject Hide() => CSS("display", "none");

		// Metrics
		public double GetWidth() => First == null ? 0 : Browser.Width(First);

		public double GetHeight() => First == null ? 0 : Browser.Height(First);

		public double GetOuterWidth() => First == null ? 0 : Browser.Width(First) + Browser.Frame(First, "left") + Browser.Frame(First, "right");

		public double GetOuterHeight() => First == null ? 0 : Browser.Height(First) + Browser.Frame(First, "top") + Browser.Frame(First, "bottom");

		public jQueryPosition GetOffset() {
			var o = Browser.Offset(First);
			return new jQueryPosition { Left = o.X, Top = o.Y };
		}

		/// <summary>Moves the elements so that their offset in the page is the one given.</summary>
		public jQueryObject Offset(jQueryPosition position) {
			foreach (var e in Els) {
				var now = Browser.Offset(e.Dom);
				var at = new jQueryObject(e).Position();
				Browser.SetStyle(e.Dom, "left", at.Left + position.Left - now.X);
				Browser.SetStyle(e.Dom, "top", at.Top + position.Top - now.Y);
			}
			return this;
		}

		/// <summary>The offset against the offset parent's padding box.</summary>
		public jQueryPosition Position() {
			var o = Browser.Offset(First);
			var parent = First?.ParentElement;
			var p = parent == null ? default : Browser.Offset(parent);
			return new jQueryPosition {
				Left = o.X - p.X - (parent == null ? 0 : Browser.Frame(parent, "left", false)),
				Top = o.Y - p.Y - (parent == null ? 0 : Browser.Frame(parent, "top", false))
			};
		}

		/// <summary>jQuery UI's position: my, at and of, each "center", "top center", "left top"...</summary>
		public jQueryObject Position(Dictionary options) {
			var of = jQuery.FromObject(options["of"]);
			if (of.First == null) return this;
			var at = Browser.Offset(of.First);
			double Pick(string spec, int axis, double size) {
				var words = (spec ?? "center").Split(' ');
				var word = words.FirstOrDefault(w => axis == 0 ? w == "left" || w == "right" : w == "top" || w == "bottom")
					?? "center";
				return word == "left" || word == "top" ? 0 : word == "center" ? size / 2 : size;
			}
			var x = at.X + Pick((string)options["at"], 0, of.GetOuterWidth()) - Pick((string)options["my"], 0, GetOuterWidth());
			var y = at.Y + Pick((string)options["at"], 1, of.GetOuterHeight()) - Pick((string)options["my"], 1, GetOuterHeight());
			return Offset(new jQueryPosition { Left = x, Top = y });
		}

		// Events
		public jQueryObject Bind(string types, jQueryEventHandler fn) {
			foreach (var e in Els) Browser.On(e, types, null, fn);
			return this;
		}

		public jQueryObject Unbind(string types) {
			foreach (var e in Els) Browser.Off(e, types, null);
			return this;
		}

		public jQueryObject Live(string types, jQueryEventHandler fn) {
			Browser.On(Element.Of(Browser.Doc), types, Selector, fn);
			return this;
		}

		public jQueryObject Die(string types) {
			Browser.Off(Element.Of(Browser.Doc), types, Selector);
			return this;
		}

		internal string Selector;

		public jQueryObject Trigger(string type) {
			foreach (var e in Els.ToList()) Browser.Dispatch(e, new jQueryEvent { Type = type, PageX = (int)Browser.PointerX, PageY = (int)Browser.PointerY });
			return this;
		}

		public jQueryObject Click(jQueryEventHandler fn) => Bind("click", fn);

		public jQueryObject Click() => Trigger("click");

		public jQueryObject MouseDown(jQueryEventHandler fn) => Bind("mousedown", fn);

		public jQueryObject Change(jQueryEventHandler fn) => Bind("change", fn);

		public jQueryObject Focus() {
			Browser.Focused = Els.FirstOrDefault();
			return this;
		}

		// jQuery UI
		public jQueryObject Draggable(object options) {
			foreach (var e in Els) UserInterface.Draggable(e, options);
			return this;
		}

		public jQueryObject Droppable(Dictionary options) {
			foreach (var e in Els) UserInterface.Droppable(e, options);
			return this;
		}
	}
}
