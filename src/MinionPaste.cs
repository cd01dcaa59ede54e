/*
 * Copies minion data into local storage under CopyBuffer, and pastes minion data into a target
 * minion. Each pasted item gets fresh ids through a static old-to-new map, which every constructor
 * resets, so references among the items of one paste stay linked. Pasting runs as chained Await
 * steps: each item is created, painted with its metrics converted between relative and absolute
 * layout, and passed to the target's paste action. The buffer is then rewritten and the target
 * saved.
 */
using Awaiter;
using jQueryApi;
using Minions.Classes;
using MinionsEdit.Classes;
using Nsb;
using Nsb.Classes;
using System.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Html;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
	[IgnoreNamespace]
	public class MinionPaste {
		private static Dictionary<string, string> _reIds;
		private readonly MinionEdit _whereTo;
		private bool _noOffset;

		public MinionPaste(MinionEdit whereTo) {
			_whereTo = whereTo;
			ReIdReset();
		}

		/// <summary>
		/// Stored as a one-item list, the same shape that Paste reads back.
		/// </summary>
		public static void Copy(MinionEdit mm) {
			MinionData md = mm.LiveData;
			List<MinionData> grplst = new List<MinionData>();
			grplst.Add(md);
			Storage.SetLocal("CopyBuffer", grplst);
			Cluster.GlassOff();
		}

		public MinionPaste NoOffset() {
			_noOffset = true;
			return this;
		}

		public void PasteEv(jQueryEvent e) {
			var grplst = (List<MinionData>)Storage.GetLocal("CopyBuffer");
			Paste(grplst);
		}

		public static void PasteMinion(MinionEdit mm, string minionData) {
			new MinionPaste(mm).NoOffset()
				.Paste(minionData);
		}

		public static void PasteRawAw(Await awp, MinionEdit mm, string minionData) {
			MinionPaste mp = new MinionPaste(mm);
			new Await().AddAw(new Action<Await, string>(mp.PasteAw), minionData).AddDx(aw => {
				awp.Result = aw.Result;
				mm.SaveAsync();
			}).Commit(awp);
		}

		public void Paste(List<MinionData> grplst) {
			if (grplst != null) {

				// A buffer that comes back as JSON text is parsed, and a lone object is wrapped in
				// a one-element array.
				if (Type.GetScriptType(grplst) == "string") grplst = (List<MinionData>)Json.Parse((string)(object)grplst);

				if (!jQuery.IsArray(grplst))
					grplst = (List<MinionData>)Script.Literal("[{0}]", grplst);

				Await aw = new Await();
				// A single item loses its group, parent and cluster ids. With several items, these
				// ids are remapped together, so links among them survive.
				if (grplst.Count == 1) {
					MinionData md = grplst[0];
					md.groupId = null;
					md.parentId = null;
					md.clusterId = null;
				}
				foreach (MinionData i in grplst) {
					PasteClosure(aw, i);
				}
				// Items were changed in place, so the buffer keeps their new ids and tops, and the
				// next paste offsets from the latest copy.
				aw.AddDx(a => Storage.SetLocal("CopyBuffer", grplst))
				.AddDx(a => _whereTo.SaveAsync())
				.Commit();
			}
		}

		private void PasteClosure(Await awp, MinionData item) {
			awp.AddDl(aw => PasteAw(aw, item));
		}

		[AlternateSignature]
		public void Paste(MinionData md) => Paste(new List<MinionData> { md });

		[AlternateSignature]
		public void Paste(string snapshot) => Paste(jQuery.IsArray(Json.Parse(snapshot)) ? (List<MinionData>)Json.Parse(snapshot) : new List<MinionData> { (MinionData)Json.Parse(snapshot) });

		[AlternateSignature]
		public void PasteAw(Await awp, string minionData) => PasteAw(awp, (MinionData)Json.Parse(minionData));

		public void PasteAw(Await awp, MinionData md) {
			if (Type.GetScriptType(md) == "string") md = (MinionData)Json.Parse((string)(object)md);
			// The 10 is added only when an element with the source id already sits inside the
			// target's absolute parent; for example, pasting the original twice gives tops 10 and
			// 20 lower.
			if (!_noOffset && jQuery.Select("#" + md.id, _whereTo.AbsoluteParent().Element).Length > 0) {
				// Position copy from origin
				md.pos.Top += 10;
			}
			// ReIds
			md.id = ReId(md.id);
			if (md.parentId != null) md.parentId = ReId(md.parentId);
			if (md.groupId != null) md.groupId = ReId(md.groupId);
			if (md.clusterId != null) md.clusterId = ReId(md.clusterId);
			ReIdChildren(md);

			// Create and paint new minion, fixing metrics after its size is settled
			MinionEdit nmm = (MinionEdit)_whereTo.NewMinion(_whereTo.TopMinion).SetData(md).AddTo(_whereTo);
			if (nmm.Data.relative) {
				if (_whereTo.Data.relative) {
					// Rel -> Rel: No conversion necessary
				} else {
					// Rel -> Abso: Calculate to abso from rel
					nmm.ReProportion(nmm.Data.absoluteParentWidth / nmm.AbsoluteParent().Data.dim.width, nmm.Data.absoluteParentHeight / nmm.AbsoluteParent().Data.dim.height);
					Inform.Debug("Rel->Abso w1={0}, w2={1}", nmm.Data.absoluteParentHeight, nmm.AbsoluteParent().Data.dim.height);
				}
				nmm.Paint();
			} else {
				if (_whereTo.Data.relative) {
					// Abso -> Rel: Calculate to rel from abso
					nmm.ResizeFixedMetrics(_whereTo, false).Paint().ConvertToRelativeMetrics(_whereTo);
				} else {
					// Abso -> Abso: Only update measures
					nmm.ResizeFixedMetrics(_whereTo).Paint();
				}
			}
			MinionData parentd = _whereTo.Data;
			// The paste action is script text, evaluated into a function; its errors are logged
			// and the paste still completes.
			if (parentd.actions != null && parentd.actions.paste != null) {
				// Run the parent's paste action if there is one
				try {
					Action<Minion, MinionData> fn = (Action<Minion, MinionData>)Script.Eval(parentd.actions.paste);
					fn(nmm, parentd);
				} catch (Exception ex) {
					Inform.Error("Failed paste action: {0}", ex);
				}
			}
			// Callers such as PasteRawAw read the new minion from this result.
			awp.Result = nmm;
			awp.Done();
		}

		public static void ReIdReset() {
			_reIds = new Dictionary();
		}

		/// <summary>
		/// The same old id maps to the same new id until reset, so a parentId equal to an earlier
		/// item's id gets that item's new id.
		/// </summary>
		public static string ReId(string id) {
			if (!Type.HasField(_reIds, id)) _reIds[id] = Formulas.NewId;
			return _reIds[id];
		}

		public static void ReIdChildren(MinionData md) {
			List<string> oldIds = new List<string>();
			if (md.minions != null) {
				foreach (KeyValuePair<string, MinionData> i in md.minions) {
					oldIds.Add(i.Key);
					i.Value.id = ReId(i.Value.id);
					md.minions[i.Value.id] = i.Value;
					ReIdChildren(i.Value);
				}
			}
			// Old keys are removed only after the loop; when there are no children, nothing is
			// deleted.
			foreach (var key in oldIds) Type.DeleteField(md.minions, key);
		}
	}
}
