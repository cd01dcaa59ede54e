/*
 * Wraps one saved undo buffer string. Parse turns JSON text into a list of minions, and returns
 * null instead of throwing when parsing fails.
 */
using Awaiter;
using jQueryApi;
using Minions.Classes;
using MinionsEdit.Classes;
using Nsb.Classes;
using System.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
	public sealed class UndoItem {
		public string Buffer;
		public UndoItem(string buffer) {
			Buffer = buffer;
		}

		public static List<Minion> Parse(string content) {
			try {
				return (List<Minion>)Json.Parse(content);
			} catch {
				return null;
			}
		}
	}
}
