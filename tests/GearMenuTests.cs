/*
 * These tests drive the gear menu, copy and paste, and undo and redo, and check both the painted
 * canvas and the saved home.json. Choose reads the .PopMenu markup and finds an item by its
 * visible text. Only then does it click #GearsBtn and that item, so the menu must already be in
 * the page. Undo and Redo step between saved states, and any new save empties the redo list.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MinionsEdit.Tests {
	public class GearMenuTests {
		/// <summary>Opens the gear menu and clicks the choice whose text starts so.</summary>
		static string Choose(Page page, string text) {
			var menu = page.Dump(".PopMenu");
			var items = Regex.Matches(menu, "<li[^>]*>(.*?)</li>");
			for (int i = 0; i < items.Count; i++)
				if (Regex.Replace(items[i].Groups[1].Value, "<[^>]+>", "").Contains(text))
					return page.Do("click #GearsBtn", "click .PopMenu li:nth-child(" + (i + 1) + ")");
			throw new Xunit.Sdk.XunitException(text + " is not in the menu: " + menu);
		}

		[Fact]
		public void TheMenuOffersPasteUndoAndRedoOnlyWhenTheyApply() {
			var page = new Page();
			var menu = page.Dump(".PopMenu");
			Assert.DoesNotContain("Paste", menu);
			Assert.DoesNotContain("Undo", menu);
			// The items must appear in this order; .* lets other markup sit between them.
			Assert.Matches("Insert.*Text.*Button.*Add images.*Manage pages.*Copy whole page.*Change page colors.*Change page background.*Turn curating off", menu);
			// Copying makes Paste appear. The key B that follows makes a save, which makes Undo
			// appear.
			page.Do("hover #hello", "key ctrl+C", "key B");
			menu = page.Dump(".PopMenu");
			Assert.Matches("Paste to this page.*Undo", menu);
			Assert.DoesNotContain("Redo", menu);
			// The menu is refreshed in place, so only one gear container is in the page.
			Assert.Single(Regex.Matches(page.Dump("html"), "id=\"PageGearContainer\""));
			Assert.Contains("FlashWindow", Choose(page, "Add images"));
		}

		[Fact]
		public void TextAndButtonAreAddedCentredInThePageAndSaved() {
			var page = new Page();
			// The new text item's 150 px width is 18.75% of 800 and its 14 px height about 2.33%
			// of 600.
			Choose(page, "Text");
			// 150 by 14 at the template's reference size stays 150 by 14 px here, centred in 800 by 600.
			Assert.Matches("class=\"Gig TextItem\" id=\"m\\w+\"[^>]*top: 291px; left: 323px; width: 18.75%; height: 2.33", page.Dump("#canvas>.TextItem"));
			Choose(page, "Button");
			// Centred: (800 − 80) / 2 = 360 and (600 − 30) / 2 = 285.
			Assert.Matches("class=\"Gig Button\"[^>]*top: 285px; left: 360px; width: 80px; height: 30px;\"><div><button class=\"GigC\">button</button>", page.Dump("#canvas>.Button"));
			Assert.Contains("\"type\": \"TextItem\"", page.Blob);
			Assert.Contains("\"type\": \"Button\"", page.Blob);
		}

		[Fact]
		public void UndoAndRedoShowAndWriteTheSavedStatesAndANewSaveDropsTheRedo() {
			var page = new Page();
			page.Do("hover #hello");
			Choose(page, "Text");
			Choose(page, "Button");
			// Undo takes the page back to the save made before the button was added.
			Choose(page, "Undo");
			Assert.NotEqual("", page.Dump("#canvas>.TextItem"));
			Assert.Equal("", page.Dump("#canvas>.Button"));
			Assert.DoesNotContain("\"Button\"", page.Blob);
			// The whole page is painted anew, so nothing keeps the focus.
			Assert.Contains("FlashWindow", page.Do("key F"));
			// Hovering again is needed because the repaint left nothing focused.
			page.Do("hover #hello");
			Choose(page, "Undo");
			Assert.Equal("", page.Dump("#canvas>.TextItem"));
			Assert.DoesNotContain("TextItem", page.Blob);
			// After both additions are undone, no earlier state is left, so Undo drops from the
			// menu.
			Assert.DoesNotContain("Undo", page.Dump(".PopMenu"));
			page.Do("hover #hello");
			Choose(page, "Redo");
			Assert.NotEqual("", page.Dump("#canvas>.TextItem"));
			Assert.Contains("\"TextItem\"", page.Blob);
			Assert.DoesNotContain("\"Button\"", page.Blob);
			// A new save, here from key B, clears what Redo could bring back.
			page.Do("hover #hello", "key B");
			Assert.DoesNotContain("Redo", page.Dump(".PopMenu"));
		}
	}

	public class PasteTests {
		[Fact]
		public void APasteGetsNewIdsAndMovesDownOnThePageOfTheOriginal() {
			var page = new Page();
			page.Do("hover #box", "key ctrl+C", "leave #box", "hover #canvas", "key ctrl+V");
			// The copy of box and its child must both carry fresh, distinct m-ids.
			var copy = Regex.Match(page.Dump("#canvas"), "<div class=\"Gig\" id=\"(m\\w+)\"[^>]*top: 50px; left: 300px;[^>]*><div class=\"Gig\" id=\"(m\\w+)\"");
			Assert.True(copy.Success);
			Assert.NotEqual(copy.Groups[1].Value, copy.Groups[2].Value);
		}

		[Fact]
		public void RelativeAndFixedMinionsConvertToFitWhereTheyLand() {
			var page = new Page();
			// Inner's 120 by 50 px inside hello's 200 by 60 is 120/200 = 60% and 50/60 ≈ 83.33%.
			page.Do("hover #inner", "key ctrl+C", "hover #hello", "key ctrl+V");
			// Relative into fixed: 120 by 50 px stay 120 by 50 px in the 200 by 60 minion.
			Assert.Matches("left: 10%; width: 60%; height: 83.33", page.Dump("#hello>.Gig"));
			// Hello's 200 by 60 scaled by 120/200 to fit inner's width becomes 120 by 36, and
			// 36/50 = 72%.
			page.Do("hover #hello", "key ctrl+C", "hover #inner", "key ctrl+V");
			// Fixed into relative: shrunk to fit, in the corner, then relative to its new parent.
			Assert.Contains("top: 0%; left: 0%; width: 100%; height: 72%;", page.Dump("#inner>.Gig"));
		}

		[Fact]
		public void TheTargetsPasteActionRunsAndAFailingOneIsLogged() {
			var page = new Page();
			page.Do("hover #hello", "key ctrl+C", "hover #box", "key ctrl+V");
			Assert.Contains("class=\"Gig Pasted\"", page.Dump("#box>.Gig"));
			// A failing paste action is logged, but the pasted minion is still added.
			Assert.Contains("error: Failed paste action", page.Do("hover #inner", "key ctrl+V"));
			Assert.Contains("GigC\">Hello", page.Dump("#inner"));
		}
	}
}
