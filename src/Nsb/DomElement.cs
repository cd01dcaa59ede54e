using System;
using System.Html;
using Awaiter;
using jQueryApi;

namespace Nsb.Classes {
	/// <summary>The base of the page's DOM-backed classes: an element, and helpers for events and styles.</summary>
	public class DomElement {
		public jQueryObject _Element;

		/// <summary>RequireResultAw with this passes any result that is not a failure (null or false).</summary>
		public static readonly object NotFail = new object();

		public jQueryObject Element {
			get { return _Element; }
			set { _Element = value; }
		}

		public static void AddStyle(string css) {
			jQuery.FromHtml("<style/>").Html(css).AppendTo(jQuery.Select("head"));
		}

		public static void CancelEvent(jQueryEvent e) {
			if (e != null) {
				e.PreventDefault();
				e.StopPropagation();
			}
		}

		public static string OuterHtml(jQueryObject el) {
			return jQuery.FromHtml("<div/>").Append(el).GetHtml();
		}

		/// <summary>Goes on when the chain's result is the one required, else ends the chain.</summary>
		public static void RequireResultAw(Await awp, object required) {
			if (required == NotFail ? awp.Result != null && !(awp.Result is false) : Equals(awp.Result, required))
				awp.Done();
			else
				awp.Abort();
		}
	}

	/// <summary>Page-wide effects: the window flash, the glass that catches a click outside a panel, and the dimming hider.</summary>
	public class Cluster : DomElement {
		public static void FlashWindow() {
			Inform.Log("FlashWindow");
			var body = jQuery.FromElement(Document.Body).AddClass("FlashWindow");
			Window.SetTimeout(() => body.RemoveClass("FlashWindow"), 300);
		}

		public static void Glass(jQueryEventHandler clickFn) {
			GlassOff(true);
			jQuery.FromHtml("<div class='Glass'/>")
				.CSS(new Dictionary("position", "absolute", "top", 0, "left", 0, "width", "100%", "height", "100%"))
				.AppendTo(Document.Body)
				.Click(clickFn);
		}

		public static void GlassOff() {
			GlassOff(true);
		}

		public static void GlassOff(bool all) {
			jQuery.Select(".Glass").Remove();
		}

		public static jQueryObject HiderElement {
			get { return jQuery.Select("#Hider"); }
		}

		public static void Hider(bool on) {
			HiderElement.Remove();
			if (on)
				jQuery.FromHtml("<div id='Hider'/>")
					.CSS(new Dictionary("position", "absolute", "top", 0, "left", 0, "width", "100%", "height", "100%", "background-color", "rgba(0,0,0,.5)"))
					.AppendTo(Document.Body);
		}
	}

	public class Actor : Cluster {
		public Actor AddClass(string className) {
			Element.AddClass(className);
			return this;
		}
	}

	/// <summary>Dialogs over the dimmed page that answer through an Await.</summary>
	public class Ask : Actor {
		public jQueryObject CancelBtn;

		jQueryObject Open(string msg) {
			Cluster.Hider(true);
			Element = jQuery.FromHtml("<div class='Ask AboveHider'/>")
				.CSS(new Dictionary("position", "absolute", "top", 100, "left", 300, "width", 340))
				.AppendTo(Document.Body);
			jQuery.FromHtml("<div class='AskMsg'/>").Html(msg).AppendTo(Element);
			return jQuery.FromHtml("<button class='OkBtn'>OK</button>");
		}

		void Close(Await awp, object result) {
			Element.Remove();
			Cluster.Hider(false);
			awp.Result = result;
		}

		/// <summary>The result is true on OK and false on Cancel.</summary>
		public void OkCancelAw(Await awp, string msg) {
			var ok = Open(msg).AppendTo(Element).Click(e => {
				Close(awp, true);
				awp.Done();
			});
			CancelBtn = jQuery.FromHtml("<button class='CancelBtn'>Cancel</button>").AppendTo(Element).Click(e => {
				Close(awp, false);
				awp.Done();
			});
		}

		/// <summary>
		/// Edits text in a textarea (.Content). OK closes only when Verify passes, with Complete's value as
		/// the result; Cancel gives null. Finally runs either way.
		/// </summary>
		public void TextAreaAw(Await awp, Dictionary options) {
			var ok = Open((string)options["Msg"]);
			if (options["Css"] != null)
				Element.CSS((Dictionary)options["Css"]);
			var content = jQuery.FromHtml("<textarea class='Content'/>").AppendTo(Element).Value((string)options["Value"] ?? "");
			if (options["Attr"] != null)
				foreach (var kv in (Dictionary<string, string>)(Dictionary)options["Attr"])
					content.Attribute(kv.Key, kv.Value);
			ok.AppendTo(Element);
			CancelBtn = jQuery.FromHtml("<button class='CancelBtn'>Cancel</button>").AppendTo(Element);
			var fin = options["Finally"] as Action;
			ok.Click(e => {
				var text = content.GetValue();
				var verify = options["Verify"] as ActionB;
				if (verify != null && !verify(text))
					return;
				var complete = options["Complete"] as ActionO;
				Close(awp, complete != null ? complete(text) : text);
				fin?.Invoke();
				awp.Done();
			});
			CancelBtn.Click(e => {
				Close(awp, null);
				fin?.Invoke();
				awp.Done();
			});
			(options["Customize"] as Action)?.Invoke();
			content.Focus();
		}
	}
}
