/*
 * Holds event names as string constants, so code that binds an event, such as the page gear
 * redraw, and code that fires it share one key.
 */
using Awaiter;
using jQueryApi;
using Minions.Classes;
using MinionsEdit.Classes;
using Nsb.Classes;
using System.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
	public static class EvoEvents {
		public const string RedrawPageGear = "RedrawPageGear";
		public const string OnPageSave = "OnPageSave";
		public const string SetPageHeight = "SetPageHeight";
	}
}
