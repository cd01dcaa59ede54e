/*
 * Opening the sample page must report no error and paint each minion from home.json with its CSS
 * and an absolute position. The canvas is 800 by 600 px.
 */
using Xunit;

namespace MinionsEdit.Tests {
	public class OpenPageTests {
		[Fact]
		public void OpeningThePagePaintsItsMinions() {
			var page = new Page();
			Assert.DoesNotContain("error", page.Opening);
			var html = page.Dump("#canvas");
			Assert.Contains("<div class=\"Gig\" id=\"canvas\" style=\"background-color: rgba(255, 255, 255, 1); position: absolute; top: 0px; left: 0px; width: 800px; height: 600px;\">", html);
			// Hello is fixed, so it is placed in px: 40, 40 and 200 by 60.
			Assert.Contains("id=\"hello\" style=\"border-style: solid; border-width: 1px; border-color: rgba(0, 0, 0, 1); font-size: 14pt; position: absolute; top: 40px; left: 40px; width: 200px; height: 60px;\"><div><div class=\"GigC\">Hello</div></div>", html);
			// A relative minion is placed in percents of its parent, from its parent's reference size.
			Assert.Contains("id=\"inner\" style=\"color: rgba(0, 0, 128, 1); position: absolute; top: 10%; left: 6.666666666666667%; width: 40%; height: 25%;\"", html);
		}
	}
}
