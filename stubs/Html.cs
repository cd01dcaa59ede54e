// Stand-in for Script#'s System.Html: Document, Window and Element over the stand-in browser's DOM
// (AngleSharp). One Element object per DOM node, keeping the expando fields and event handlers a node had.
using System.Runtime.CompilerServices;
using AngleSharp.Dom;
using ScriptSharp;

namespace System.Html {
	public sealed class Element {
		static readonly ConditionalWeakTable<INode, Element> All = new ConditionalWeakTable<INode, Element>();

		internal readonly INode Node;
		internal readonly Dictionary Fields = new Dictionary();
		internal readonly Collections.Generic.List<Handler> Handlers = new Collections.Generic.List<Handler>();
		internal Dictionary DragOptions, DropOptions;
		internal bool DragDisabled;

		Element(INode node) {
			Node = node;
		}

		internal static Element Of(INode node) => node == null ? null : All.GetValue(node, n => new Element(n));

		internal IElement Dom => Node as IElement;

		/// <summary>
		/// The document node reads "#document" here, while in a browser a document has no tagName;
		/// that string is its nodeName.
		/// </summary>
		public string TagName => Dom?.TagName ?? "#document";

		public string ID => Dom?.Id ?? "";
	}

	internal sealed class Handler {
		public string Type, Namespace, Selector;
		public jQueryApi.jQueryEventHandler Fn;
	}

	public static class Document {
		public static Element Body => Element.Of(Browser.Doc.Body);
	}

	public sealed class Window {
		internal readonly Dictionary Fields = new Dictionary();

		public static Window Self { get; internal set; } = new Window();

		public static ScriptConsole Console { get; } = new ScriptConsole();

		public static int SetTimeout(Action fn, int ms) => Browser.SetTimeout(fn, ms);
	}

	/// <summary>window.console and window.localStorage.</summary>
	public sealed class ScriptConsole {
		public void Log(string text) => Browser.Print(text);
	}

	public static class LocalStorage {
		public static string GetItem(string key) => Browser.Storage.TryGetValue(key, out var v) ? v : null;

		public static void SetItem(string key, string value) => Browser.Storage[key] = value;
	}
}
