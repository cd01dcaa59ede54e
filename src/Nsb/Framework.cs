using System;
using System.Collections.Generic;
using System.Globalization;
using System.Html;
using System.Serialization;
using Awaiter;
using jQueryApi;

namespace Nsb.Classes {
	public delegate void KeyAction(jQueryEvent e);

	public delegate void PopMenuEventHandler(jQueryEvent e);

	public delegate bool ActionB(string value);

	public delegate object ActionO(string value);

	public enum Key {
		Escape = 27
	}

	/// <summary>Messages to the browser's console.</summary>
	public static class Inform {
		static void Write(string kind, string format, object[] args) {
			Window.Console.Log(kind + string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Debug(string format, params object[] args) {
			Write("debug: ", format, args);
		}

		public static void Log(string format, params object[] args) {
			Write("", format, args);
		}

		public static void Error(string format, params object[] args) {
			Write("error: ", format, args);
		}
	}

	public static class Rx {
		public static string PrettyJson(object o) {
			return PrettyJson(o, "\t");
		}

		public static string PrettyJson(object o, string indent) {
			return Json.Stringify(o, null, indent);
		}

		/// <summary>The value of a JavaScript literal, such as "{}".</summary>
		public static dynamic Literal(string literal) {
			return Script.Eval("(" + literal + ")");
		}
	}

	/// <summary>Addresses on the page's web server.</summary>
	public static class Uri {
		public static string Img(string path) {
			return "/Img/" + path;
		}

		public static string Scripts(string path) {
			return "/Scripts/" + path;
		}
	}

	/// <summary>localStorage, holding values as JSON.</summary>
	public static class Storage {
		public static dynamic GetLocal(string key) {
			var text = LocalStorage.GetItem(key);
			return text == null ? null : Json.Parse(text);
		}

		public static void SetLocal(string key, object value) {
			LocalStorage.SetItem(key, Json.Stringify(value));
		}
	}

	public static class Formulas {
		static int _count;

		public static string NewId {
			get { return "m" + new Date().GetTime() + "x" + ++_count; }
		}

		public static double Round(double value, int decimals) {
			return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
		}
	}

	public static class Keys {
		/// <summary>
		/// Runs the action for the key: a letter followed by c, s and a for ctrl, shift and alt ("Ec"), or a
		/// key code and a colon followed by the same ("46:s"). Keys typed into a field are left to the field.
		/// </summary>
		public static void DoKeys(jQueryEvent e, Dictionary<string, KeyAction> keys) {
			var tag = e.Target == null ? "" : e.Target.TagName;
			if (tag == "TEXTAREA" || tag == "INPUT" || tag == "SELECT")
				return;
			var name = e.Which >= 'A' && e.Which <= 'Z' ? ((char)e.Which).ToString() : e.Which + ":";
			var action = keys[name + (e.CtrlKey ? "c" : "") + (e.ShiftKey ? "s" : "") + (e.AltKey ? "a" : "")];
			if (action != null)
				action(e);
		}

		/// <summary>Keeps key events inside the element.</summary>
		public static void FilterAll(jQueryObject el) {
			el.Bind("keydown.FilterAll", e => e.StopPropagation());
		}
	}

	/// <summary>Builds a dictionary in a chain of Adds.</summary>
	public class DDict {
		readonly Dictionary _d = new Dictionary();

		public DDict Add(string key, PopMenuEventHandler fn) {
			_d[key] = fn;
			return this;
		}

		public DDict Add(string key, string html) {
			_d[key] = html;
			return this;
		}

		public Dictionary End() {
			return _d;
		}
	}

	/// <summary>A menu that a click on the element it wraps shows and hides. A string value is a bar, not a choice.</summary>
	public class PopMenu : Actor {
		public PopMenu() {
			Element = jQuery.FromHtml("<ul class='PopMenu'/>").Hide();
		}

		public PopMenu AddList(Dictionary<string, PopMenuEventHandler> list) {
			foreach (var key in list.Keys) {
				var value = Type.GetField(list, key);
				var li = jQuery.FromHtml("<li/>").AppendTo(Element);
				if (value is string)
					li.AddClass(key).Html((string)value);
				else
					li.Html(key).Click(e => {
						Element.Hide();
						((PopMenuEventHandler)value)(e);
					});
			}
			return this;
		}

		public Actor WrapAround(jQueryObject el) {
			Element.InsertAfter(el);
			el.Click(e => {
				if (Element.Is(":visible"))
					Element.Hide();
				else
					Element.Show();
			});
			return this;
		}
	}

	/// <summary>An in-place text editor over an element; its store button hands the text to the store function.</summary>
	public class BoxEdit : Actor {
		Action<string> _store;
		jQueryObject _edited;

		public static BoxEdit Edit(jQueryObject el) {
			var box = new BoxEdit { _edited = el };
			var at = el.GetOffset();
			box.Element = jQuery.FromHtml("<div class='BoxEdit'/>")
				.CSS(new Dictionary("position", "absolute", "top", at.Top, "left", at.Left, "width", Math.Max(el.GetOuterWidth(), 100)))
				.AppendTo(Document.Body);
			jQuery.FromHtml("<textarea/>").AppendTo(box.Element);
			jQuery.FromHtml("<button class='BoxEditStore'>store</button>").AppendTo(box.Element).Click(e => {
				var text = box.Element.Find("textarea").GetValue();
				box.Element.Remove();
				box._edited.Html(text);
				if (box._store != null)
					box._store(text);
			});
			jQuery.FromHtml("<button class='BoxEditCancel'>cancel</button>").AppendTo(box.Element).Click(e => box.Element.Remove());
			return box;
		}

		public BoxEdit FillFrom(jQueryObject el) {
			Element.Find("textarea").Value(el.GetHtml()).Focus();
			return this;
		}

		public BoxEdit StoreFn(Action<string> fn) {
			_store = fn;
			return this;
		}
	}

	/// <summary>jQuery plugins of the framework, over jQuery UI.</summary>
	public class Jewl : jQueryObject {
		/// <summary>Copies radii, each grown by add, in the units given.</summary>
		public Jewl CopyRadius(Dictionary<string, string> radius, double add, string units) {
			foreach (var kv in radius) {
				var n = Number.ParseDouble(kv.Value);
				CSS(kv.Key, Number.IsNaN(n) ? kv.Value : (n + add) + units);
			}
			return this;
		}

		public Jewl SetContent(string content) {
			Html(content);
			return this;
		}
	}

	/// <summary>Page blobs on the page's web server, by partition key and row key.</summary>
	public class FileBlobBase {
		static FileBlobBase() {
			Evo.Bind("StoreBlobAw", new Evo().Fn((Action<Await, Dictionary>)StoreBlobAw));
		}

		static string Url(object partitionKey, object rowKey) {
			return "/blob/" + System.Uri.EscapeDataString((string)partitionKey) + "/" + System.Uri.EscapeDataString((string)rowKey);
		}

		static void Ajax(Await awp, string type, string url, Dictionary data) {
			jQuery.Ajax(new Dictionary(
				"url", url,
				"type", type,
				"data", data,
				"success", (Action<string>)(text => {
					awp.Result = text;
					awp.Done();
				}),
				"error", (Action<string>)(msg => awp.Fail(new Exception(type + " " + url + ": " + msg)))));
		}

		public static void RetrieveBlobStringAw(Await awp, string partitionKey, string rowKey) {
			Ajax(awp, "GET", Url(partitionKey, rowKey), null);
		}

		/// <summary>Stores blob["content"] under blob["partitionKey"] and blob["rowKey"], keeping a backup when blob["backup"].</summary>
		public static void StoreBlobAw(Await awp, Dictionary blob) {
			Ajax(awp, "POST", Url(blob["partitionKey"], blob["rowKey"]), blob);
		}
	}
}

namespace MinionApi.Css {
	public static class CssUnits {
		public static string ToPx(this short n) {
			return n + "px";
		}
	}
}
