/*
 * A popup listing labelled choices, each shown as a radio button and a link. Clicking either one
 * removes the popup and then calls that choice's handler with the click event. A shared stylesheet
 * is added once, through the static constructor. When the base popup cancels on Escape, it first
 * runs an optional handler set by SetCancel.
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
using System.Linq;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
	[IgnoreNamespace]
	public class MiPopChoice : TinyPopup {
		private const string BasicCss = @"
        .MiPopChoice {
            width: 500px;
        }
        .MiPopChoice ul {
            list-style-type: none;
            padding: 0;
            margin: 5px 10px;
        }
        .MiPopChoice a {
            color: black;
        }
        .MiPopChoice a:active {
            color: black;
        }
        .MiPopChoice a:visited {
            color: black;
        }
        .MiPopChoice a:hover {
            color: #228B22;
            cursor: default;
        }
        ";

		static MiPopChoice() {
			DomElement.AddStyle(BasicCss);
		}

		private readonly Dictionary<string, jQueryEventHandler> _choices;
		private readonly jQueryEvent _e;
		private readonly jQueryObject _ul;
		private jQueryEventHandler _cancelEv;

		public MiPopChoice(jQueryEvent e, Dictionary<string, jQueryEventHandler> choices) {
			_e = e;
			_choices = choices;
			Element.AddClass("MiPopChoice");
			_ul = jQuery.FromHtml("<ul/>").AppendTo(Element);
			// Default position, until Css or Position override it.
			Element.CSS(new { top = 100, left = 100 });
			foreach (KeyValuePair<string, jQueryEventHandler> kv in _choices) {
				BuildClosure(kv.Key, kv.Value);
			}
		}

		public MiPopChoice Css(Dictionary css) {
			Element.CSS(css);
			return this;
		}

		public MiPopChoice SetCancel(jQueryEventHandler fn) {
			_cancelEv = fn;
			return this;
		}

		public MiPopChoice Position(Dictionary opt) {
			Element.Plugin<Jewl>().Position(opt);
			return this;
		}

		/// <summary>
		/// The custom handler runs before base cancellation destroys the popup.
		/// </summary>
		protected override void CancelEv(jQueryEvent e) {
			if (_cancelEv != null) _cancelEv(e);
			base.CancelEv(e);
		}

		/// <summary>
		/// A separate method gives each choice its own key and fn capture for both click handlers.
		/// </summary>
		private void BuildClosure(string key, jQueryEventHandler fn) {
			jQuery.FromHtml("<li/>").AppendTo(_ul).Append(
				jQuery.FromHtml("<input type='radio'/>").Click(e => {
					// Destroy runs before fn, so the popup and its key binding are gone before the
					// handler acts.
					Destroy(e);
					fn(e);
				}))
				.Append(
				jQuery.FromHtml("<a/>").Html(key).Click(e => {
					Destroy(e);
					fn(e);
				}));
		}
	}
}
