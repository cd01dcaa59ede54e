/*
 * Static handlers for editing a minion on the map. One runs a properties editor and applies its
 * result to the minion. The other opens an in-place text editor only when a click comes within
 * half a second of the previous one, using a timestamp shared across all calls.
 */
using Awaiter;
using jQueryApi;
using Minions.Classes;
using MinionsEdit.Classes;
using Nsb.Classes;
using System.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
	[IgnoreNamespace]
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	public static class MiMapActions {
		private static int _lastClick;

		public static void EditMinionProps(Evo evo) {
			MinionEdit mm = (MinionEdit)evo.Value;
			new Await().AddAw(new EditProps().EditDAw, mm.Data).AddAw(DomElement.RequireResultAw, DomElement.NotFail)
				.AddDl(aw => {
					Dictionary result = (Dictionary)aw.Result;
					// A result holding a css field is taken as whole MinionData and replaces the
					// data; otherwise it is stored as the css part alone.
					if (Type.HasField(result, "css"))
						mm.Data = (MinionData)(dynamic)result;
					else
						mm.Data.css = result;
					new Evo().FireWith(mm.RePaintAndSave);
				}).Commit();
		}

		public static void EditMinionContent(jQueryEvent e) {
			int lastDate = _lastClick;
			_lastClick = new Date().GetTime();
			// Clicks at 1000 and 1300 ms give 300, below 500, so the editor opens; a first click
			// only records its time.
			if (_lastClick - lastDate < 500) { // Second click within 0.5 sec
				var esrc = jQuery.FromElement(e.Target);
				var mm = MinionEdit.GetMinionFromEl(esrc.Closest(".Gig"));
				Debug.Assert(mm != null, "minion not null");
				BoxEdit.Edit(esrc).FillFrom(esrc)
					.StoreFn(txt => {
						mm.Data.html = MinionEdit.ReplaceText(mm.Data.html, txt);
						new Evo().FireWith(mm.Save);
					});
			}
		}

		public static void CopySlideEv(jQueryEvent e) {
		}
	}
}
