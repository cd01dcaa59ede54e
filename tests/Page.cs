using System;
using System.IO;
using ScriptSharp;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MinionsEdit.Tests {
	/// <summary>The sample page opened in the stand-in browser, as the example opens it, on a copy of its pages folder.</summary>
	sealed class Page {
		readonly Func<string, string> _act;
		public readonly string Pages = Path.Combine(Path.GetTempPath(), "minions-" + Guid.NewGuid().ToString("N"));
		public readonly string Opening;

		public Page() {
			Directory.CreateDirectory(Path.Combine(Pages, "demo"));
			File.Copy(Path.Combine(AppContext.BaseDirectory, "pages", "demo", "home.json"), Path.Combine(Pages, "demo", "home.json"));
			_act = PageHost.Open("MinionsEdit", "MinionsEdit.Classes.EditPage", Pages, "demo", "home", out Opening);
		}

		/// <summary>Carries out the actions, one a line, and gives what the page printed.</summary>
		public string Do(params string[] actions) {
			var output = "";
			foreach (var a in actions)
				output += _act(a);
			return output;
		}

		public string Dump(string selector) => Do("dump " + selector);

		public string Blob => File.ReadAllText(Path.Combine(Pages, "demo", "home.json"));
	}
}
