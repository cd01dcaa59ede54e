/*
 * Base for modal popups: a glass overlay behind a styled div added to the body. Pressing Escape or
 * clicking the glass calls CancelEv, which calls DestroyEv. DestroyEv removes the div, turns the
 * glass off and unbinds the document key handler. Subclasses can override each step.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using Awaiter;

namespace MinionsEdit.Classes {
	[IgnoreNamespace, PreserveName, PreserveCase]
	public class PanelPopup : Actor {

		const string Css = @"
        .PanelPopup {
            position: absolute;
            width: 500px;
            background-color: rgba(0,0,0,.65);
            border: 1px solid white;
            -moz-border-radius: 8px;
            -webkit-border-radius: 8px;
            border-radius: 8px;
        }
        ";

        /// <summary>
        /// The shared stylesheet is added once for the type, not once per popup.
        /// </summary>
        static PanelPopup() {
            DomElement.AddStyle(Css);
        }
        protected PanelPopup() {
            // Clicking the glass cancels the popup in the same way as Escape.
            Cluster.Glass(CancelEv);
            Element = jQuery.FromHtml("<div/>")
                .AddClass("PanelPopup AboveHider WhiteGradiant")
                .AppendTo(jQuery.FromElement(Document.Body));
            jQuery.Document.Bind("keydown.PanelPopup", KeysEv);
        }
        protected virtual void DestroyEv(jQueryEvent e) {
            base.Element.Remove();
            Cluster.GlassOff(true);
            // Unbinding by namespace removes every document handler in the .PanelPopup namespace,
            // including the keydown bound in the constructor.
            jQuery.Document.Unbind(".PanelPopup");
        }
        protected virtual void KeysEv(jQueryEvent e) {
            if (e.Which == (int)Key.Escape)
                CancelEv(e);
        }
        protected virtual void CancelEv(jQueryEvent e) {
            Inform.Debug("PanelPopup.CancelEv()");
            DestroyEv(e);
        }
    }
}
