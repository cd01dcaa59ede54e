/*
 * Builds a gear button with a popup menu of page commands, and rebuilds it each time the
 * RedrawPageGear event fires. Paste, undo and redo entries appear only while the local copy buffer
 * exists or the focused minion's undo history has prior or next states, so each rebuild reflects
 * current state. Undo and redo forward to the focused minion when FocusOrFlash is true. Every
 * other handler defined in this class calls MiCanvasEdit.FlashWindowEv when CanvasOrFlash is true.
 */
using Awaiter;
using jQueryApi;
using Minions.Classes;
using MinionsEdit.Classes;
using Nsb;
using Nsb.Classes;
using Uri = Nsb.Classes.Uri;
using System.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
	[IgnoreNamespace]
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	public static class MiPageGear {
		private static bool _pageGearIsOn;

		public static void InstallPageGear() {
			// Makes install run once, so the redraw event is bound only once; repeated calls would
			// otherwise bind duplicate redraw handlers.
			if (_pageGearIsOn) {
				return;
			}
			_pageGearIsOn = true;
			BuildPageGear();
			Evo.Bind(EvoEvents.RedrawPageGear, new Evo().Fn((Action)BuildPageGear));
		}

		private static void BuildPageGear() {
			new Await().AddDx(a => {
				MinionEdit mm = MinionEdit.ActiveFocus;
				bool minionOk = mm != null;
				// Removing the previous container first keeps a single gear in the document across
				// rebuilds.
				jQuery.Select("#PageGearContainer").Remove();
				var pageGearContainer = jQuery.FromHtml("<div id='PageGearContainer'/>").AppendTo(Document.Body);
				var outer = jQuery.FromHtml("<div id='GearsBtnOuter' class='GearsBtnOuter'/>").AppendTo(pageGearContainer);
				var gear = jQuery.FromHtml("<img id='GearsBtn' class='GearsBtn'/>")
					.Attribute("src", Uri.Img("Common/gear16.gif"))
					.AppendTo(outer);

				DDict choices = new DDict();
				// This entry shows only while CopyBuffer exists in local storage, which
				// MinionPaste.Copy and Paste write.
				if (Storage.GetLocal("CopyBuffer") != null) choices.Add("&#9679; Paste to this page", PasteEv);
				// Undo history is looked up by the focused minion's PartitionKey; with no focused
				// minion, undo and redo are both left out.
				if (minionOk && Undo.HasPrior(mm.PartitionKey)) choices.Add("&#9679; <b>&#8656; Undo</b> - <small>(ctrl-z)</small>", UndoEv);
				if (minionOk && Undo.HasNext(mm.PartitionKey)) choices.Add("&#9679; <b>Redo &#8658;</b> - <small>(ctrl-alt-z)</small>", RedoEv);
				// These three bar keys take an HTML string in place of a handler, unlike the
				// entries around them.
				choices.Add("addablesBar", "<b>Insert</b>")
					.Add("&#9679; Text", MiNewItem.AddTextItemEv)
					.Add("&#9679; Button", MiNewItem.AddButtonEv)

					.Add("commandsBar", "<b></b>")
					.Add("&#9679; Add images", UploadImgEv)
					.Add("&#9679; Manage pages", PagesEv)
					.Add("&#9679; Copy whole page", CopySlideEv)
					.Add("&#9679; Change page colors", ColorizeBgEv)
					.Add("&#9679; Change page background", AddNewBgEv)

					.Add("publishBar", "<b></b>")
					.Add("&#9679; Turn curating off", CuratingOffEv);

				Actor ps = new PopMenu()
					.AddList((Dictionary<string, PopMenuEventHandler>)choices.End())
					.WrapAround(gear);
				ps.AddClass("EditGears");
			}).Commit();
		}

		private static void RedoEv(jQueryEvent e) {
			if (MinionEdit.FocusOrFlash) MinionEdit.ActiveFocus.RedoEv(e);
		}

		private static void UndoEv(jQueryEvent e) {
			if (MinionEdit.FocusOrFlash) MinionEdit.ActiveFocus.UndoEv(e);
		}

		private static void PasteEv(jQueryEvent e) {
			if (MinionEdit.CanvasOrFlash) MiCanvasEdit.FlashWindowEv(e);
		}

		private static void UploadImgEv(jQueryEvent e) {
			if (MinionEdit.CanvasOrFlash) MiCanvasEdit.FlashWindowEv(e);
		}

		private static void PagesEv(jQueryEvent e) {
			if (MinionEdit.CanvasOrFlash) MiCanvasEdit.FlashWindowEv(e);
		}

		private static void CopySlideEv(jQueryEvent e) {
			if (MinionEdit.CanvasOrFlash) MiCanvasEdit.FlashWindowEv(e);
		}

		private static void ColorizeBgEv(jQueryEvent e) {
			if (MinionEdit.CanvasOrFlash) MiCanvasEdit.FlashWindowEv(e);
		}

		private static void AddNewBgEv(jQueryEvent e) {
			if (MinionEdit.CanvasOrFlash) MiCanvasEdit.FlashWindowEv(e);
		}

		private static void CuratingOffEv(jQueryEvent e) {
			if (MinionEdit.CanvasOrFlash) MiCanvasEdit.FlashWindowEv(e);
		}
	}
}
