/*
 * Tracks one UI operation on a minion at a time in static state. Init records the minion's id and
 * its snapshot. An abort raised while the operation is active queues a restore, which Finish
 * performs by rolling the minion back to the snapshot and saving it. An abort after Finish only
 * sets cancelled and calls the abort handler.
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
	/// <summary>
	/// This is a helper to restore changes to a minion post a move/resize/redither
	/// </summary>
	[IgnoreNamespace]
	public static class MiUiOp {
		private static string _fromId;
		public static bool cancelled;
		private static jQueryEvent _e;
		private static jQueryUiObject _ui;
		private static bool _active;
		private static bool _queRestore;
		private static jQueryEventHandler _onAbort;
		private static string _snapshot;

		public static MinionEdit TheMinion {
			get { return MinionEdit.GetMinionById(_fromId); }
		}

		public static string Snapshot {
			get { return _snapshot; }
		}


		[AlternateSignature]
		public static void Init(MinionEdit mm, jQueryEvent e) => Init(mm, e, null);

		public static void Init(MinionEdit mm, jQueryEvent e, jQueryUiObject ui) {
			// A second Init before Finish breaks into the debugger, then overwrites the earlier
			// operation's state.
			if (_active) {
				Script.Literal("debugger");
			}
			_active = true;
			_queRestore = false;
			_onAbort = null;
			_e = e;
			_ui = ui;
			cancelled = false;
			_fromId = mm.Id;
			_snapshot = mm.SnapShot;
		}

		public static void SetCancel(jQueryEventHandler fn) {
			_onAbort = fn;
		}

		public static void Finish() {
			_active = false;
			if (_queRestore) Restore();
		}

		public static void Cancel() {
			cancelled = true;
		}

		public static void AbortEv(jQueryEvent e) {
			Inform.Debug("MiUiOp.Abort()");
			Cancel();
			if (_active)
				_queRestore = true;
			if (_onAbort != null) {
				_onAbort(e);
				// Cleared after use, so a handler runs once per SetCancel or Init.
				_onAbort = null;
			}
		}

		public static void Restore() {
			TheMinion.RestoreFrom(_snapshot);
			TheMinion.SaveAsync();
		}
	}
}
