/*
 * xUnit tests for hovering and the edit keys on a fresh Page: hover masks and the sizer, B and F
 * to send a minion back or front among its siblings, Delete or Backspace with a question and
 * shift+Delete without one, ctrl+C and ctrl+V, ctrl+R to repaint and ctrl+E to edit. They read the
 * markup through Dump, the printed output of Do, and the saved JSON in Blob and in the
 * home.json.bak backup under Pages. A key pressed with no minion focused prints FlashWindow.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MinionsEdit.Tests {
	public class HoverTests {
		[Fact]
		public void HoverShowsTheMasksAndLeavingHidesThem() {
			var page = new Page();
			page.Do("hover #hello");
			var hello = page.Dump("#hello");
			Assert.Equal(2, Regex.Matches(hello, "class=\"MinionMask\"").Count);
			Assert.Contains("class=\"MinionSizer\"", hello);
			// The masks sit outside the 1px border: 1 + 3 px up and left.
			Assert.Contains("top: -4px; left: -4px; width: 202px; height: 62px;", hello);
			page.Do("leave #hello");
			Assert.DoesNotContain("MinionMask", page.Dump("#hello"));
			// Once the focus is gone, F has no minion to move and only flashes.
			Assert.Contains("FlashWindow", page.Do("key F"));
		}

		[Fact]
		public void NarrowMinionsAndSleepingMasksShowNothing() {
			var page = new Page();
			page.Do("hover #dot");
			Assert.DoesNotContain("MinionMask", page.Dump("#dot"));
			// After a right click the masks sleep, so hovering #box shows none.
			page.Do("hover #hello", "rightclick #hello", "hover #box");
			Assert.DoesNotContain("MinionMask", page.Dump("#box"));
			// Hovering a hidden minion does not rebuild its hidden mask over and over.
			page = new Page();
			// The ctrl+E editor takes the minion's JSON in .Content, and display none hides
			// #hello.
			page.Do("hover #hello", "key ctrl+E", "type .Content {\"id\": \"hello\", \"css\": {\"display\": \"none\"}, \"dim\": {\"width\": 200, \"height\": 60}}", "click .OkBtn");
			Assert.DoesNotContain("error", page.Do("hover #hello"));
			page.Do("leave #hello", "hover #box");
			Assert.Contains("MinionMask", page.Dump("#box"));
		}
	}

	public class EditKeysTests {
		/// <summary>
		/// Every id in the blob, in written order, which also gives the sibling order.
		/// </summary>
		static string[] Order(string blob) => Regex.Matches(blob, "\"id\": \"(\\w+)\"").Select(m => m.Groups[1].Value).ToArray();

		[Fact]
		public void BackAndFrontReorderTheSiblingsAndSave() {
			var page = new Page();
			page.Do("hover #hello", "key B");
			Assert.Equal(new[] { "canvas", "hello", "box", "inner", "dot" }, Order(page.Blob));
			page.Do("key F");
			Assert.Equal(new[] { "canvas", "box", "inner", "dot", "hello" }, Order(page.Blob));
		}

		[Fact]
		public void DeleteAsksFirstAndShiftDeleteRemovesAtOnce() {
			var page = new Page();
			page.Do("hover #hello", "key Delete");
			Assert.Contains("Remove for sure?", page.Dump(".Ask"));
			page.Do("click .CancelBtn");
			Assert.Contains("id=\"hello\"", page.Dump("#canvas"));
			// Backspace asks the same question as Delete, and OK confirms it.
			page.Do("hover #hello", "key Backspace", "click .OkBtn");
			Assert.DoesNotContain("id=\"hello\"", page.Dump("#canvas"));
			Assert.DoesNotContain("\"hello\"", page.Blob);
			page.Do("hover #inner", "key shift+Delete");
			Assert.DoesNotContain("id=\"inner\"", page.Dump("#canvas"));
			Assert.DoesNotContain("\"inner\"", page.Blob);
		}

		[Fact]
		public void CopyAndPasteGiveANewMinionWithNewIds() {
			var page = new Page();
			page.Do("hover #hello", "key ctrl+C", "leave #hello", "hover #box", "key ctrl+V", "key ctrl+V");
			var box = page.Dump("#box");
			// Matches checks the first of the two pasted copies; each paste gets its own id, so
			// the blob gains two.
			Assert.Matches("<div class=\"Gig Pasted\" id=\"m\\w+\"[^>]*top: 40px; left: 40px; width: 200px; height: 60px;[^>]*><div><div class=\"GigC\">Hello</div></div>", box);
			Assert.Single(Regex.Matches(page.Dump("#canvas"), "id=\"hello\""));
			Assert.Equal(2, Regex.Matches(page.Blob, "\"id\": \"m\\w+\"").Count);
			// A repaint of the unchanged data keeps the children pasted since it was painted.
			page.Do("key ctrl+R");
			Assert.Equal(2, Regex.Matches(page.Dump("#box"), "id=\"m\\w+\"").Count);
		}

		[Fact]
		public void RepaintRebuildsTheFocusedMinionAndDropsTheFocus() {
			var page = new Page();
			page.Do("hover #hello", "key ctrl+R");
			Assert.DoesNotContain("MinionMask", page.Dump("#hello"));
			Assert.Contains("FlashWindow", page.Do("key F"));
		}

		[Fact]
		public void WithNothingFocusedEachKeyFlashesAndChangesNothing() {
			var page = new Page();
			var before = page.Dump("#canvas");
			// Eight keys give eight flashes, since none of them found a minion to act on.
			var output = page.Do("key B", "key F", "key Delete", "key shift+Delete", "key ctrl+C", "key ctrl+V", "key ctrl+R", "key ctrl+E");
			Assert.Equal(8, Regex.Matches(output, "FlashWindow").Count);
			Assert.DoesNotContain("error", output);
			Assert.Equal(before, page.Dump("#canvas"));
			Assert.False(File.Exists(Path.Combine(page.Pages, "demo", "home.json.bak")));
		}
	}

	public class SavingTests {
		[Fact]
		public void ASaveWritesThePageWithABackupUnlessNothingChanged() {
			var page = new Page();
			var loaded = page.Blob;
			page.Do("hover #hello", "key F");
			// F leaves the order as it was loaded, so nothing is written and no backup exists.
			Assert.False(File.Exists(Path.Combine(page.Pages, "demo", "home.json.bak")));
			page.Do("key B");
			// The backup holds the file as it was before this save.
			Assert.Equal(loaded, File.ReadAllText(Path.Combine(page.Pages, "demo", "home.json.bak")));
			Assert.NotEqual(loaded, page.Blob);
		}
	}
}
