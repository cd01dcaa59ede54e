using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Nsb.Classes;

namespace MinionsEdit.Classes {
	/// <summary>The saved states of each page, by page key, and where undo and redo stand among them.</summary>
	[IgnoreNamespace]
	public static class Undo {
		sealed class History {
			public readonly List<UndoItem> Items = new List<UndoItem>();
			public int At = -1;
		}

		static readonly Dictionary<string, History> Pages = new Dictionary<string, History>();

		static History Of(string key) {
			return Pages[key] ?? (Pages[key] = new History());
		}

		/// <summary>A new state drops the states that redo would have gone to.</summary>
		public static void Save(UndoItem item, string key) {
			var h = Of(key);
			h.Items.RemoveRange(h.At + 1, h.Items.Count - h.At - 1);
			h.Items.Add(item);
			h.At = h.Items.Count - 1;
		}

		public static bool HasPrior(string key) {
			return Of(key).At > 0;
		}

		/// <summary>Undo and redo move through the history, so the page gear is built again to match.</summary>
		public static UndoItem Prior(string key) {
			var h = Of(key);
			var item = HasPrior(key) ? h.Items[--h.At] : null;
			Evo.Trigger(EvoEvents.RedrawPageGear);
			return item;
		}

		public static bool HasNext(string key) {
			var h = Of(key);
			return h.At < h.Items.Count - 1;
		}

		public static UndoItem Next(string key) {
			var h = Of(key);
			var item = HasNext(key) ? h.Items[++h.At] : null;
			Evo.Trigger(EvoEvents.RedrawPageGear);
			return item;
		}
	}
}
