/*
 * These tests drive the minion editor's dialogs through a Page: each action string goes to the
 * open page, and Dump returns the page's HTML under a selector. Blob reads the home.json file the
 * page saves to. The JSON tests open the properties dialog on #hello with ctrl+E. They check what
 * OK, Cancel, the dimmed #Hider and F1 help do to the painted minion and to the saved file. The
 * text test checks the double click that opens the inline text box.
 */
using Xunit;

namespace MinionsEdit.Tests {
	public class JsonEditorTests {
		/// <summary>
		/// This typed text replaces hello's data with red text at 10, 10 and a size of 100 by 30,
		/// which the tests look for in the style and the file.
		/// </summary>
		const string NewData = "type .Content {\"id\": \"hello\", \"css\": {\"color\": \"rgba(255, 0, 0, 1)\"}, \"pos\": {\"top\": 10, \"left\": 10}, \"dim\": {\"width\": 100, \"height\": 30}}";

		/// <summary>
		/// Hovering first gives ctrl+E a minion to act on, so the dialog opens on hello.
		/// </summary>
		static Page Edit() {
			var page = new Page();
			page.Do("hover #hello", "key ctrl+E");
			return page;
		}

		[Fact]
		public void OkWithValidJsonReplacesTheDataRepaintsAndSaves() {
			var page = Edit();
			var dialog = page.Dump(".Ask");
			Assert.Contains("Edit minion properties", dialog);
			// The dialog shows the data as tab-indented JSON with the relative flag written out.
			Assert.Contains("\"id\": \"hello\",\n\t\"relative\": false,", dialog);
			page.Do(NewData, "click .OkBtn");
			Assert.Contains("id=\"hello\" style=\"color: rgba(255, 0, 0, 1); position: absolute; top: 10px; left: 10px; width: 100px; height: 30px;\"", page.Dump("#hello"));
			Assert.Contains("\"color\": \"rgba(255, 0, 0, 1)\"", page.Blob);
			// After OK, both the dialog and its dimmed backdrop are gone.
			Assert.Equal("", page.Dump(".Ask") + page.Dump("#Hider"));
			// The edited data of the children is painted and saved too.
			page.Do("hover #box", "key ctrl+E", "type .Content {\"id\": \"box\", \"css\": {}, \"dim\": {\"width\": 300, \"height\": 200}, \"minions\": {\"inner\": {\"id\": \"inner\", \"css\": {\"color\": \"rgba(255, 0, 0, 1)\"}, \"html\": \"Edited\"}}}", "click .OkBtn");
			Assert.Contains("style=\"color: rgba(255, 0, 0, 1);", page.Dump("#inner"));
			Assert.Contains("\"html\": \"Edited\"", page.Blob);
		}

		[Fact]
		public void InvalidJsonAlertsAndCancelOrTheDimmedAreaCloseUnchanged() {
			var page = Edit();
			// The alert leaves the dialog open with the broken text still in it.
			Assert.Contains("alert: Invalid css : SyntaxError", page.Do("type .Content {broken", "click .OkBtn"));
			Assert.Contains("{broken", page.Dump(".Ask"));
			page.Do("click .CancelBtn");
			Assert.Equal("", page.Dump(".Ask"));
			page.Do("hover #hello", "key ctrl+E", NewData, "mousedown #Hider");
			Assert.Equal("", page.Dump(".Ask"));
			// Closing from the dimmed area drops the typed data: hello keeps its opening 40, 40
			// and 200 by 60, and the file gains no red.
			Assert.Contains("top: 40px; left: 40px; width: 200px; height: 60px;", page.Dump("#hello"));
			Assert.DoesNotContain("\"color\": \"rgba(255, 0, 0, 1)\"", page.Blob);
		}

		[Fact]
		public void HelpShowsTheHelpTextAndLeavesNothingBehindTheDialog() {
			var page = Edit();
			page.Do("key F1");
			Assert.Contains("Each line of the editor is one property", page.Dump("#EditCssExamples"));
			page.Do("key Escape");
			Assert.Equal("", page.Dump("#EditCssExamples"));
			// The span in the dialog opens the same help as F1.
			page.Do("click .Ask span");
			Assert.Contains("EditCssHelpTxt", page.Dump("#EditCssExamples"));
			page.Do("click #EditCssExamples span", "key F1", "click .CancelBtn");
			Assert.Equal("", page.Dump("#EditCssExamples"));
			// With the dialog closed, F1 opens no help.
			page.Do("key F1");
			Assert.Equal("", page.Dump("#EditCssExamples"));
		}
	}

	public class TextEditorTests {
		[Fact]
		public void ASecondDoubleClickWithinHalfASecondEditsTheTextAndSaves() {
			var page = new Page();
			// The 600 ms wait is longer than half a second, so the second double click starts the
			// count again and edits nothing.
			page.Do("dblclick #inner .GigC", "wait 600", "dblclick #inner .GigC");
			Assert.Equal("", page.Dump(".BoxEdit"));
			page.Do("dblclick #inner .GigC");
			Assert.Contains("<textarea>Inside</textarea>", page.Dump(".BoxEdit"));
			page.Do("type .BoxEdit>textarea New text", "click .BoxEditStore");
			Assert.Contains("<div><div class=\"GigC\">New text</div></div>", page.Dump("#inner"));
			Assert.Contains("\"html\": \"<div><div class=\\\"GigC\\\">New text</div></div>\"", page.Blob);
		}
	}
}
