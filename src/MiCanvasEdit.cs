using Nsb.Classes;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using System.Serialization;
using Awaiter;
using Minions.Classes;
using Sytenex.Classes;
using System.Diagnostics;
using jQueryApi;

namespace MinionsEdit.Classes {
	[IgnoreNamespace]
	public class MiCanvasEdit:MinionEdit {
		/// <summary>
		/// LastSaved holds the serialized form last stored or loaded. Equal content skips the blob
		/// write and the undo entry.
		/// </summary>
		protected static string LastSaved; // Used to avoid unnecessary editor saves

		/// <summary>
		/// Gets or sets the primary canvas edit.
		/// </summary>
		/// <value>
		/// The primary canvas edit.
		/// </value>
		public static MiCanvasEdit PrimaryCanvasEdit {
			get { return _primaryCanvasEdit; }
			set {
				_primaryCanvasEdit = value;
			}
		}

		static MiCanvasEdit _primaryCanvasEdit;

		public override void SaveAw(Evo evo) {
			var awp = evo.TakeAndOwnResponse();
			// The response is taken before anything else so the caller's await completes whether
			// or not a write happens.
			Debug.Assert(awp!=null,"SaveAw awp != null");		// This was called before we got this value for LastSaved so we had wild editing glitches

			Debug.Assert(PartitionKey!=null && RowKey!=null,"MiCanvasEdit.SaveAw PartionKey & RowKey not null");
			var noUndo = evo.Value is true;

			new Await()
			.AddDx((Await a)=> {
				// Serialize early
				var cd = "[" + Json.Stringify(LiveCanvasData,(n,o)=> o,4) + "]";
				if(cd != LastSaved) {
					// When noUndo is true the blob is still written, but no undo step is added.
					if(!noUndo) {
						Undo.Save(new UndoItem(cd), PartitionKey);
						Evo.Trigger(EvoEvents.RedrawPageGear);
					}
					LastSaved = cd;
					Evo.TriggerAw(awp,"StoreBlobAw",new Dictionary(
						"partitionKey",PartitionKey,
						"rowKey",RowKey,
						"content",cd,
						"backup",true));
					Evo.Trigger(EvoEvents.OnPageSave);
				} else
					awp.Done();
			})
			.AddDx((Await a)=> {
				// This step runs after the save step whether or not the content changed.
				Evo.Trigger(EvoEvents.SetPageHeight);
			})
			.Commit();
		}

		public override Minion Load() {
			Debug.Assert(PartitionKey!=null && RowKey!=null,"MiCanvasEdit.LoadAw PartionKey & RowKey not null");
			new Await()
			.AddAw(FileBlobBase.RetrieveBlobStringAw,PartitionKey,RowKey)
			.HandleDl("Blob Load Error",Await.RethrowAw)
			.AddDx((Await aw)=> {
				var content = (string)aw.Result;
				// LastSaved is set to the loaded text so that the first save after load is skipped
				// when nothing changed.
				LastSaved = content;		// So we don't resave, and will get it right in the next edit.
				Undo.Save(new UndoItem(content), PartitionKey);		// The loaded page is the first state undo goes back to.
				LiveCanvasData = ((MiCanvasData[])Json.Parse(content))[0]; // C# useful type name
				Paint();
			})
			.Commit();

			return this;
		}

		public static void FlashWindowEv(jQueryEvent e) {
			Cluster.FlashWindow();
		}

		public MiCanvasData LiveCanvasData {
			get {
				// The live minion tree is copied into the canvas data on every read, so the result
				// always reflects the current edits.
				TheCanvas.CanvasData.minion = (TopMinion ?? this).LiveData;
				return TheCanvas.CanvasData;
			}
			set {
				// Data without a "minion" field is taken as plain minion data, and the canvas is
				// left as it is.
				if(Type.HasField(value, "minion")) {
					TheCanvas.CanvasData = value;
					SetData(TheCanvas.CanvasData.minion);
					BecomeCanvas(TheCanvas);
				} else {
					SetData((MinionData)(dynamic)value);
				}
			}
		}

		public override Minion NewMinion(Minion top) {
			return new MiCanvasEdit().SetTop(top);
		}
	}
}
