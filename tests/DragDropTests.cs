/*
 * xUnit tests that feed a fresh Page gesture strings such as hover, drag, mousedown, mousemove and
 * key through Do, then read inline styles from Dump and saved positions and sizes from Blob. A
 * drag moves a minion and saves where it lands, snapping to near edges unless alt is held. A
 * resize changes width and height with the same snapping and a lower limit. A drop onto another
 * minion opens a list of copy, move inside, move only and cancel, and Escape undoes a drag, resize
 * or drop in progress.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MinionsEdit.Tests {
	public class DragTests {
		/// <summary>
		/// Cuts the run of top, left, width and height out of the element's style, so other
		/// attributes do not matter; without such a run it gives an empty string.
		/// </summary>
		static string Hello(Page page) => Regex.Match(page.Dump("#hello"), "top: [^;]+; left: [^;]+; width: [^;]+; height: [^;]+;").Value;

		/// <summary>
		/// Finds the minion's id in the blob, skips lazily across lines to the first pos object
		/// after it, and returns top and left rounded to two places, so a saved 16.666666666666664
		/// reads 16.67.
		/// </summary>
		internal static string SavedPos(Page page, string id) =>
			Regex.Match(page.Blob, "\"id\": \"" + id + "\",(?:.|\\n)*?\"pos\": \\{\\s*\"top\": ([\\d.]+),\\s*\"left\": ([\\d.]+)").Groups is var g ? Round(g[1].Value) + "," + Round(g[2].Value) : null;

		static string Round(string n) => System.Math.Round(double.Parse(n, System.Globalization.CultureInfo.InvariantCulture), 2).ToString(System.Globalization.CultureInfo.InvariantCulture);

		[Fact]
		public void DraggingMovesSnapsToTheNearEdgeAndSaves() {
			var page = new Page();
			page.Do("hover #hello", "drag #hello 20 13");
			// The bottom edge (53 + 62) lies 5 px from the inner minion's bottom (110): it snaps there.
			Assert.Equal("top: 48px; left: 60px; width: 200px; height: 60px;", Hello(page));
			Assert.Equal("48,60", SavedPos(page, "hello"));
		}

		[Fact]
		public void AltDragsWithoutSnapping() {
			var page = new Page();
			page.Do("hover #hello", "drag #hello 20 13 alt");
			// Unsnapped, the minion lands at its start of 40,40 moved 13 down and 20 right.
			Assert.Equal("top: 53px; left: 60px; width: 200px; height: 60px;", Hello(page));
			Assert.Equal("53,60", SavedPos(page, "hello"));
		}

		[Fact]
		public void ARelativeMinionSavesItsPlaceInItsOwnUnits() {
			var page = new Page();
			page.Do("hover #inner", "drag #inner 30 0 alt");
			Assert.Contains("left: 16.666666666666664%;", page.Dump("#inner"));
			Assert.Equal("20,50", SavedPos(page, "inner"));
			// From the parent's corner too.
			page.Do("drag #inner -50 -20 alt", "drag #inner 30 10 alt");
			Assert.Equal("10,30", SavedPos(page, "inner"));
		}

		[Fact]
		public void EscapeDuringADragPutsTheMinionBack() {
			var page = new Page();
			// Escape comes while the button is still down, so the assertion also covers a later
			// mouseup leaving the minion where it started.
			page.Do("hover #hello", "mousedown #hello", "mousemove 100 100", "key Escape", "mouseup");
			Assert.Equal("top: 40px; left: 40px; width: 200px; height: 60px;", Hello(page));
			// Later drags still snap to it: the dot's left edge, 245, snaps to its right edge at 242.
			page.Do("leave #hello", "drag #dot -455 -455");
			Assert.Contains("left: 242px;", page.Dump("#dot"));
		}
	}

	public class ResizeTests {
		static string Size(Page page) => Regex.Match(page.Dump("#hello"), "width: [^;]+; height: [^;]+;").Value;

		[Fact]
		public void TheSizerResizesSavesAndLeavesTheMinionDraggable() {
			var page = new Page();
			page.Do("hover #hello", "mousedown .MinionSizer", "mousemove 400 300", "mouseup");
			Assert.Equal("width: 358px; height: 258px;", Size(page));
			Assert.Matches("\"width\": 358,\\s*\"height\": 258", page.Blob);
			page.Do("drag #hello 100 100 alt");
			// The alt drag from 40,40 by 100,100 shows that the minion still moves after the sizer
			// was used.
			Assert.Contains("top: 140px; left: 140px;", page.Dump("#hello"));
		}

		[Fact]
		public void ResizeSnapsAndKeepsTheMinimumSize() {
			var page = new Page();
			// The right edge would land at 297, 3 px from the box's left edge at 300.
			page.Do("hover #hello", "mousedown .MinionSizer", "mousemove 297 150", "mouseup");
			Assert.Equal("width: 258px; height: 108px;", Size(page));
			page.Do("hover #hello", "mousedown .MinionSizer", "mousemove 10 10", "mouseup");
			// Pulling the sizer far up and left stops at the minimum of 20 by 10.
			Assert.Equal("width: 20px; height: 10px;", Size(page));
		}

		[Fact]
		public void EscapeDuringAResizePutsTheOldSizeBack() {
			var page = new Page();
			page.Do("hover #hello", "mousedown .MinionSizer", "mousemove 400 300", "key Escape");
			Assert.Equal("width: 200px; height: 60px;", Size(page));
		}
	}

	public class DropTests {
		static Page DropHelloIntoInner(params string[] then) {
			var page = new Page();
			// Without alt, the drop onto #inner opens the MiPopChoice list, which each caller then
			// answers.
			page.Do("hover #hello", "drag #hello 300 20");
			page.Do(then);
			return page;
		}

		[Fact]
		public void AMinionDraggedOverAnotherMarksIt() {
			var page = new Page();
			page.Do("hover #hello", "mousedown #hello", "mousemove 341 61");
			Assert.Matches("<div class=\"Gig DropOver\" id=\"inner\".*<div class=\"DropMask\"[^>]*>♥</div>", page.Dump("#inner"));
		}

		[Fact]
		public void CopyIntoThisPutsACopyInsideAndTheOriginalBack() {
			var page = DropHelloIntoInner("click .MiPopChoice li:nth-child(1) a");
			Assert.Matches("id=\"m\\w+\"[^>]*><div><div class=\"GigC\">Hello", page.Dump("#inner"));
			Assert.Contains("top: 40px; left: 40px;", page.Dump("#hello"));
			Assert.DoesNotContain("DropMask", page.Dump("#canvas"));
			Assert.Equal("40,40", DragTests.SavedPos(page, "hello"));
			Assert.Matches("\"id\": \"m\\w+\"", page.Blob);
		}

		[Fact]
		public void MoveIntoThisPutsItInsideAndRemovesTheOriginal() {
			var page = DropHelloIntoInner("click .MiPopChoice li:nth-child(2) a");
			Assert.Matches("id=\"m\\w+\"[^>]*><div><div class=\"GigC\">Hello", page.Dump("#inner"));
			Assert.Equal("", page.Dump("#hello"));
			Assert.DoesNotContain("\"hello\"", page.Blob);
			Assert.Matches("\"id\": \"m\\w+\"", page.Blob);
		}

		[Fact]
		public void MoveButDontPutInsideLeavesItWhereItWasDropped() {
			var page = DropHelloIntoInner("click .MiPopChoice li:nth-child(3) a");
			// The minion stays where the drop left it: 40 + 20 = 60 down and 40 + 300 = 340
			// across.
			Assert.Contains("top: 60px; left: 340px;", page.Dump("#hello"));
			Assert.DoesNotContain("GigC\">Hello", page.Dump("#inner"));
		}

		[Fact]
		public void CancelAndEscapePutEverythingBack() {
			foreach (var choice in new[] { "click .MiPopChoice li:nth-child(4) a", "key Escape" }) {
				var page = DropHelloIntoInner(choice);
				Assert.Contains("top: 40px; left: 40px;", page.Dump("#hello"));
				Assert.DoesNotContain("GigC\">Hello", page.Dump("#inner"));
				Assert.Equal("", page.Dump(".MiPopChoice"));
				Assert.Equal("40,40", DragTests.SavedPos(page, "hello"));
			}
		}

		[Fact]
		public void AltDropsAndDropsOnTheOwnParentAskNothing() {
			var page = new Page();
			page.Do("hover #hello", "drag #hello 300 20 alt");
			Assert.Equal("", page.Dump(".MiPopChoice"));
			Assert.Contains("top: 60px; left: 340px;", page.Dump("#hello"));
			// Dragging #inner inside the minion that already holds it asks nothing.
			page.Do("hover #inner", "drag #inner 10 10");
			Assert.Equal("", page.Dump(".MiPopChoice"));
			Assert.DoesNotContain("DropMask", page.Dump("#canvas"));
		}
	}
}
