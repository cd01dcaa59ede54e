/*
 * Base class for small popups positioned absolutely. Construction turns on the page hider, appends
 * the popup element to the body and binds a namespaced keydown handler; Destroy undoes all three.
 * Escape goes to CancelEv, which subclasses can extend before it destroys the popup.
 */
using Awaiter;
using jQueryApi;
using Minions.Classes;
using MinionsEdit.Classes;
using Nsb.Classes;
using System.Serialization;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
	[IgnoreNamespace]
	public class TinyPopup : Actor {
		private const string Css = @"
        .TinyPopup {
            position: absolute;
            width: 200px;
            background-color: rgba(255,255,255,.65);
            border: 1px solid black;
            -moz-border-radius: 4px;
            -webkit-border-radius: 4px;
            border-radius: 4px;
        }
        ";

		static TinyPopup() {
			DomElement.AddStyle(Css);
		}

		protected TinyPopup() {
			Cluster.Hider(true);
			Element =
				jQuery.FromHtml("<div/>").AddClass("TinyPopup AboveHider WhiteGradiant")
					.CSS(new { position = "absolute" })
					.AppendTo(jQuery.FromElement(Document.Body));
			// Destroy unbinds by the .TinyPopup namespace, which removes every document handler
			// bound under it.
			jQuery.Document.Bind("keydown.TinyPopup", KeysEv);
		}

		protected virtual void Destroy(jQueryEvent e) {
			Element.Remove();
			Cluster.Hider(false);
			jQuery.Document.Unbind(".TinyPopup");
		}

		protected virtual void KeysEv(jQueryEvent e) {
			if (e.Which == (int)Key.Escape) CancelEv(e);
		}

		protected virtual void CancelEv(jQueryEvent e) {
			Inform.Debug("TinyPopup.CancelEv()");
			Destroy(e);
		}
	}
}
