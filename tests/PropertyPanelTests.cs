/*
 * These tests open the property panel by hovering and right-clicking a minion, then pick a tab by
 * its 1-based position: colors, border, font, layer, relative, remove. Each change is checked in
 * the minion's style. Some are also checked in home.json, which is written when the panel closes
 * after a change, not at the moment of the change. Box2 reaches the rows of the border tab's
 * second box, and Style pulls out the first style attribute in a dump, which is the minion's own.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MinionsEdit.Tests {
	public class PropertyPanelTests {
		/// <summary>
		/// Selects the rows of the second panel box; :nth-child on this picks one row.
		/// </summary>
		const string Box2 = ".MiEPBox:nth-child(2) > div";

		/// <summary>
		/// The hover comes first so the right-click has a focused minion.
		/// </summary>
		static Page Open(string id, string tab) {
			var page = new Page();
			page.Do("hover #" + id, "rightclick #" + id, "click .MiEPTabs li:nth-child(" + tab + ")");
			return page;
		}

		static string Style(Page page, string id) => Regex.Match(page.Dump("#" + id), "style=\"([^\"]*)\"").Groups[1].Value;

		[Fact]
		public void RightClickOpensThePanelBesideTheMinionAndShiftLeavesItToTheBrowser() {
			var page = new Page();
			// With nothing focused the panel closes at once and hovering works again.
			Assert.DoesNotContain("error", page.Do("rightclick #hello"));
			// With no hovered minion, neither the panel nor its .Glass overlay stays open.
			Assert.Equal("", page.Dump(".MiEditPanel") + page.Dump(".Glass"));
			page.Do("hover #hello", "rightclick #hello shift");
			// Shift+right-click leaves the hover mask on and opens no panel.
			Assert.Contains("MinionMask", page.Dump("#hello"));
			Assert.Equal("", page.Dump(".MiEditPanel"));
			page.Do("rightclick #hello");
			var panel = page.Dump(".MiEditPanel");
			// The panel sits beside hello's right edge: left 40 plus width 200 gives 240, and it
			// opens at 242.
			Assert.Contains("style=\"top: 40px; left: 242px;\"", panel);
			Assert.Matches(">colors<.*>border<.*>font<.*>layer<.*>relative<.*>remove<", panel);
			// A click on the glass overlay closes the panel.
			page.Do("click .Glass");
			Assert.Equal("", page.Dump(".MiEditPanel"));
		}

		[Fact]
		public void ThePanelReopensOnTheLastTabAndSavesWhenClosedAfterAChange() {
			var page = Open("hello", "3");
			// The font tab marks hello's current 14 as selected.
			Assert.Contains("<div title=\"14\" class=\"MiEPBorderSelect\">", page.Dump(".MiEPEnum"));
			page.Do("click .MiEPEnum div[title='20']");
			Assert.Contains("font-size: 20pt;", Style(page, "hello"));
			// The change is painted at once but not saved yet.
			Assert.DoesNotContain("20pt", page.Blob);
			// Escape closes the panel, and closing after a change saves.
			page.Do("key Escape");
			Assert.Contains("\"font-size\": \"20pt\"", page.Blob);
			page.Do("hover #hello", "rightclick #hello");
			// Reopening shows the last tab used, not the first.
			Assert.Contains("class=\"MiEPTabOn\">font<", page.Dump(".MiEPTabs"));
		}

		[Fact]
		public void ColorsKeepTheOpacityAndTheOpacityKeepsTheColor() {
			var page = Open("hello", "1");
			// A missing colour is taken as opaque black.
			page.Do("choose .MiEPBox:nth-child(2) select 0.3");
			// With no colour set, the opacity is applied to black.
			Assert.Contains("background-color: rgba(0, 0, 0, 0.3);", Style(page, "hello"));
			page.Do("click .MiEPBox:nth-child(1) td[title='rgb(255, 0, 0)']", "choose .MiEPBox:nth-child(1) select 0.5");
			Assert.Contains("color: rgba(255, 0, 0, 0.5);", Style(page, "hello"));
			page.Do("click .MiEPBox:nth-child(1) td[title='rgb(0, 0, 255)']");
			// The new colour keeps the opacity chosen before.
			Assert.Contains("color: rgba(0, 0, 255, 0.5);", Style(page, "hello"));
			Assert.Contains("<option value=\"0.5\" selected=\"\">50</option>", page.Dump(".MiEPBox:nth-child(1) select"));
			page.Do("click .MiEPBox:nth-child(2) span[title='transparent']", "click .MiEPBox:nth-child(1) span[title='none']");
			Assert.Contains("background-color: transparent;", Style(page, "hello"));
			// Choosing none removes the color property entirely.
			Assert.DoesNotContain(" color:", Style(page, "hello"));
			// Hex colours carry their alpha first: #AARRGGBB and #ARGB.
			page = new Page();
			// #800000ff has alpha 0x80, about 0.5, on blue; #f00f has alpha f, which is 1.
			page.Do("hover #hello", "key ctrl+E", "type .Content {\"id\": \"hello\", \"css\": {\"color\": \"#800000ff\", \"background-color\": \"#f00f\"}, \"dim\": {\"width\": 200, \"height\": 60}}",
				"click .OkBtn", "hover #hello", "rightclick #hello", "click .MiEPTabs li:nth-child(1)");
			Assert.Contains("<option value=\"1\" selected=\"\">100</option>", page.Dump(".MiEPBox:nth-child(2) select"));
			page.Do("click .MiEPBox:nth-child(1) td[title='rgb(255, 0, 0)']");
			// The red picked in the panel keeps the alpha of 0.5 from the hex colour.
			Assert.Contains("color: rgba(255, 0, 0, 0.5);", Style(page, "hello"));
		}

		[Fact]
		public void BorderWidthStyleRoundingAndPaddingFollowTheRules() {
			var page = Open("box", "2");
			Assert.Contains("<div title=\"0\" class=\"MiEPBorderSelect\">", page.Dump(".MiEPEnum"));
			page.Do("click .MiEPEnum div[title='3']");
			// A width on a borderless minion also sets a solid style and a black colour.
			Assert.Contains("border-style: solid; border-color: rgba(0,0,0,1); border-width: 3px;", Style(page, "box"));
			page.Do("click .MiEPEnum div[title='0']");
			Assert.Contains("border-style: none;", Style(page, "box"));
			// A width of 0 switches the style to none.
			Assert.Contains("<option value=\"none\" selected=\"\">", page.Dump(Box2 + ":nth-child(4) select"));
			page.Do("click .MiEPEnum div[title='2']");
			// A nonzero width brings the solid style back.
			Assert.Contains("border-style: solid;", Style(page, "box"));
			page.Do("choose " + Box2 + ":nth-child(4) select dashed");
			Assert.Contains("border-style: dashed;", Style(page, "box"));
			page.Do("choose " + Box2 + ":nth-child(5) select 12");
			// The radius is written with the browser-prefixed forms too.
			Assert.Contains("-moz-border-radius: 12px; -webkit-border-radius: 12px; border-radius: 12px;", Style(page, "box"));
			page.Do("choose " + Box2 + ":nth-child(7) select 4");
			Assert.Contains("padding-top: 4px;", Style(page, "box"));
			page.Do("choose " + Box2 + ":nth-child(7) select 0");
			// A padding of 0 removes the property rather than writing 0px.
			Assert.DoesNotContain("padding-top", Style(page, "box"));
			Assert.Contains("<option value=\"0\" selected=\"\">0</option>", page.Dump(Box2 + ":nth-child(7) select"));
		}

		[Fact]
		public void RelativeAndFixedKeepTheMinionInPlaceAndRemoveAsksFirst() {
			var page = Open("hello", "5");
			// The relative tab converts at once and closes the panel.
			Assert.Equal("", page.Dump(".MiEditPanel"));
			// Percentages of the 800 by 600 canvas: 40/600, 40/800, 200/800 and 60/600.
			Assert.Contains("top: 6.666666666666667%; left: 5%; width: 25%; height: 10%;", Style(page, "hello"));
			Assert.Matches("\"id\": \"hello\",\\s*\"relative\": true", page.Blob);
			page.Do("hover #hello", "rightclick #hello");
			Assert.Contains(">fixed<", page.Dump(".MiEPTabs"));
			page.Do("click .MiEPTabs li:nth-child(5)");
			// The same tab, now labelled fixed, turns the percentages back into the same px.
			Assert.Contains("top: 40px; left: 40px; width: 200px; height: 60px;", Style(page, "hello"));
			Assert.Matches("\"id\": \"hello\",\\s*\"relative\": false", page.Blob);
			page.Do("hover #hello", "rightclick #hello", "click .MiEPTabs li:nth-child(6)");
			// Remove asks for confirmation, and only OK deletes the minion.
			Assert.Contains("Remove for sure?", page.Dump(".Ask"));
			page.Do("click .OkBtn");
			Assert.Equal("", page.Dump("#hello"));
		}
	}
}
