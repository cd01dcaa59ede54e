/*
 * Editing layer for minions. The static part tracks the one minion under the mouse as ActiveFocus
 * and binds the mask event names to MiMask. It runs keyboard and menu actions against the focused
 * minion, flashing the window when nothing is focused. Each instance feeds its jQuery UI drag
 * callbacks to a fresh MiMover per gesture and reorders its element among its siblings. It
 * rebuilds the parent's Children from DOM order and saves by passing SaveAw up to the top minion.
 * Undo and redo repaint a stored buffer and save it with the value true, so the save adds no new
 * undo step.
 */
using Nsb.Classes;
using System.Runtime.CompilerServices;
using jQueryApi;
using Minions.Classes;
using Sytenex.Classes;
using System.Collections.Generic;
using System.Html;
using System.Serialization;
using System;
using Awaiter;

namespace MinionsEdit.Classes {
	[IgnoreNamespace]
	public class MinionEdit:Minion {
		#region Static

		[AlternateSignature]
		public static string ReplaceText(string html, string content) => ReplaceText(html, content, null);

		/// <summary>
		/// The HTML is attached to the body, content is set on the elements matching selector
		/// (".GigC" when null), the outer HTML is read, and the temporary element is removed.
		/// </summary>
		public static string ReplaceText(string html, string content, string selector) {
			selector = selector ?? ".GigC";
			var el = jQuery.FromHtml(html).AppendTo(Document.Body);
			el.Find(selector).Plugin<Jewl>().SetContent(content);
			var result = DomElement.OuterHtml(el);
			el.Remove();
			return result;
		}

		public const string GigMe = "GigMe";
		public const string DotGigMe = ".GigMe";
		/// <summary>
		/// MouseOverEv gives focus only to minions rendered at least this many pixels wide.
		/// </summary>
		public const double MinSize = 20; // Ignore tiny gigs

		public const string MaskOnEv = "MaskOnEv";
		public const string MaskOffEv = "MaskOffEv";
		public const string MaskSleepEv = "MaskSleepEv";
		public const string MaskWakeEv = "MaskWakeEv";
		public const string MaskRubberbandEv = "MaskRubberbandEv";

		public const string UploadImgEv = "UploadImgEv";
		public const string PageManagerEv = "PageManagerEv";

		private static MinionEdit _activeFocus;

		public static Dictionary EditKeys;

		/// <summary>
		/// While true, mouse over and out leave the focus and mask as they are.
		/// </summary>
		public static bool MaskSleeping = false;

		public static MinionEdit GetMinionById(string id) {
			return (MinionEdit)Minion.GetMinionById(id); }

		public static MinionEdit GetMinionFromEl(jQueryObject el) {
			return GetMinionById(el.GetAttribute("id"));
		}

		/// <summary>
		/// When the target has no resolvable ".Gig" ancestor the catch returns null, so callers
		/// must allow for null, as MouseOverEv does with "?.".
		/// </summary>
		public static MinionEdit GetMinionFromEv(jQueryEvent e) {
			try {
				return GetMinionFromEl(jQuery.FromElement(e.Target).Closest(".Gig"));
			} catch {
				Script.Literal("debugger");
				return null;
			}
		}

		/// <summary>
		/// Binds the mask event names to MiMask handlers once per page, before any MinionEdit is
		/// used, so Evo.Trigger with these names reaches them.
		/// </summary>
		static MinionEdit() {
			Evo.Bind(MaskOnEv, new Evo().Fn((Action<MinionEdit>)MiMask.MaskOn));
			Evo.Bind(MaskOffEv, new Evo().Fn((Action)MiMask.MaskOff));
			Evo.Bind(MaskSleepEv, new Evo().Fn((Action)MiMask.MaskSleep));
			Evo.Bind(MaskWakeEv, new Evo().Fn((Action<MinionEdit>)MiMask.MaskWake));
			Evo.Bind(MaskRubberbandEv, new Evo().Fn((Action<MinionEdit>)MiMask.MaskRubberband));

			Evo.Bind(PageManagerEv, new Evo().Fn((Action<jQueryEvent>)PagesEv));

			MiKeyMap.InstallEvents();
		}

		#endregion Static

		readonly jQueryObject _snapToNone = (jQueryObject)Script.Literal("jQuery()");
		/// <summary>
		/// Built per instance so the drag callbacks act on this minion; Draggable hands them to the
		/// element.
		/// </summary>
		readonly Dictionary _dragOptions;

		private bool _dropTarget;
		private MiMover _mx;

		public MinionEdit() {
			Editing = true;
			_dragOptions = new Dictionary(
				"start", (Action<jQueryEvent, jQueryUiObject>)DragStart,
				"drag", (Action<jQueryEvent, jQueryUiObject>)DragDrag,
				"stop", (Action<jQueryEvent, jQueryUiObject>)DragStop);
		}

		// Chain of minions: TopMinion -> this.Parent -> ... -> this
		// TheCanvas is only presented at the ActiveFocus Time
		// TopMinion is who will saved. TheCanvas only exists there.
		// Set TopMinion must be called for each of a bunch of chained minions which are like an array of Minion

		public MinionEdit TopMinionEdit => (MinionEdit)TopMinion;

		public bool DropTarget {
			get { return _dropTarget; }
			set { _dropTarget = value; }
		}

		public static MinionEdit ActiveFocus {
			get { return _activeFocus; }
			private set { _activeFocus = value; }
		}

		/// <summary>
		/// These static accessors give null when nothing has focus.
		/// </summary>
		public static MinionEdit ActiveParent => (MinionEdit)(_activeFocus?.Parent);

		public static Dictionary<string,Minion> ActiveChildren => _activeFocus?.Parent.Children;

		public static MinionData ActiveData => _activeFocus?.LiveData;

		public static MiCanvas ActiveCanvas => _activeFocus?.TheCanvas;

		public static MiCanvasData ActiveCanvasData => ActiveCanvas?.CanvasData;

		jQueryObject ParentElement => Parent == null ? null : Parent.Element;

		/// <summary>
		/// Guard for the Active* handlers: flashes the window as feedback and returns false when no
		/// minion is focused.
		/// </summary>
		public static bool FocusOrFlash {
			get {
				if(ActiveFocus==null) {
					Cluster.FlashWindow();
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Like FocusOrFlash, but also fails when the focused minion has no top minion to save
		/// through.
		/// </summary>
		public static bool CanvasOrFlash {
			get {
				if(ActiveFocus==null || ActiveFocus.TopMinionEdit == null) {
					Cluster.FlashWindow();
					return false;
				}
				return true;
			}
		}

		public bool HasFocus => ActiveFocus == this;

		public string SnapShot {
			get {
				var data = LiveData;
				return Rx.PrettyJson(data);
			}
		}

		/// <summary>
		/// Shift-clicks are ignored.
		/// </summary>
		public static void PagesEv(jQueryEvent e) {
			if(!e.ShiftKey) {
				Cluster.GlassOff();		// Just in case it was left on
				Evo.TryEv("Pages","Ev",e);
			}
		}

		/// <summary>
		/// Starts SaveAw without waiting for it to finish.
		/// </summary>
		internal void SaveAsync() {
			new Evo().Evoke(SaveAw).Fire(Await.AsyncAw);
		}

		public override Minion NewMinion(Minion top) {
			return new MinionEdit().SetTop(top);
		}

		#region Events

		/// <summary>
		/// After the DOM move, Resort rebuilds this minion's parent's Children in the new element
		/// order.
		/// </summary>
		public void Insert(Minion before, Minion after) {
			before.Element.InsertBefore(after.Element);
			new Evo().FireWith(Resort);
		}

		public void CopyMinion(bool group) {
			MinionPaste.Copy(this);
		}

		/// <summary>
		/// The mask is hidden first in both cases; without immediate, RequireResultAw ends the
		/// chain unless the dialog answer is true, so Cancel deletes nothing.
		/// </summary>
		public virtual void DeleteMinion(bool immediate) {
			Evo.Trigger(MaskOffEv);
			if(immediate)
				DeleteNow();
			else
				new Await().AddAw(new Ask().OkCancelAw,"Remove for sure?")
					.AddAw(DomElement.RequireResultAw,true)
					.AddDx((Await a)=> {DeleteNow();})
					.Commit();
		}

		void DeleteNow() {
			Destroy();
			SaveAsync();			// Save Parent
		}

		protected override void Draggable()
		{
			Element.Plugin<Jewl>().Draggable(_dragOptions);
		}
		protected override void Droppable() {
			MiDrop.MakeDroppable(this);
		}

		/// <summary>
		/// Removes this minion's Id key from the parent's Children and clears Parent; nothing is
		/// saved.
		/// </summary>
		private void RemFromParent()
		{
			if (Parent != null)
			{
				Type.DeleteField(Parent.Children, Id); 
			}
			Parent = null;
		}

		/// <summary>
		/// The mask sleeps for the whole drag, and the new MiMover is kept in _mx for DragDrag and
		/// DragStop.
		/// </summary>
		void DragStart(jQueryEvent e, jQueryUiObject ui) {
			Inform.Debug("MinionEdit.DragStart({0})",Id);
			Evo.Trigger(MaskSleepEv);
			Evo.Trigger(MaskRubberbandEv,this);
			_mx = new MiMover().SnapDragStart(e,ui);
		}

		void DragDrag(jQueryEvent e, jQueryUiObject ui) {
			_mx.SnapDragDrag(e);
		}

		void DragStop(jQueryEvent e, jQueryUiObject ui) {
			Inform.Debug("MinionEdit.DragStop()" );
			// MiMover finishes the move before the mask wakes and the save runs.
			_mx.SnapDragStop(e);
			Evo.Trigger(MaskWakeEv,this);
			// Only when the window has a TestRepaintAll field does a delayed full canvas repaint
			// run before the mask is shown again.
			if(Type.HasField(Window.Self, "TestRepaintAll"))
				Window.SetTimeout(()=> {
					new Evo().FireWith(RePaintCanvas);
					Evo.Trigger(MaskOnEv, this);		// Move it, then reveal it.
				}, 1);

			new Evo().FireWith(Save);
		}

		public void RePaintAndSave(Evo evo) {
			RePaint(evo);
			new Evo().FireWith(Save);
		}

		/// <summary>Shows an undo step and writes it, with no new undo step (the value true).</summary>
		void RePaintCanvasAndSave(Evo evo) {
			RePaintCanvas(evo);
			new Evo().Evoke(TopMinionEdit.SaveAw).SetValue(true).Fire(Await.AsyncAw);
		}

		public void CenterInParent() {
			// Center this in its parent.   Called *after* paint to ensure the you have the right sizes in the page when you calc it.
			// size of the thing to be centered must be in %
			var p = (MinionEdit)Parent;
			// The id check keeps a minion from being centered on itself.
			if(p!=null && p.Id != this.Id) {
				Element.Plugin<Jewl>().Position(new Dictionary(
					"my", "center center",
					"at", "center center",
					"of", p.Element));
			}
		}

		/// <summary>
		/// Removes the element with its contents and detaches it from the parent; the change is not
		/// saved here.
		/// </summary>
		public MinionEdit Erase() {
			Element.Empty().Remove();
			RemFromParent();
			return this;
		}

		public MinionEdit RestoreFrom(string snapshot) {
			Evo.Trigger(MaskOffEv,this);
			// The empty placeholder marks the element's place among its siblings, so after
			// repainting it is put back there and the placeholder is removed.
			var did = jQuery.FromHtml("<div/>").InsertAfter(Element);
			Element.Empty();
			var redata = (MinionData)Json.Parse(snapshot);
			SetData(redata).Paint();
			Element.InsertBefore(did);
			did.Remove();
			return this;
		}

		public static void MouseOverEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			if(!MaskSleeping) {
				var me = GetMinionFromEv(e);
				// Ignore small minions. Good for things like toolbars.
				if(me?.Element.GetWidth() >= MinSize) {
					ActiveFocus = me;
					Evo.Trigger(MaskOnEv,ActiveFocus);
				}
			}
		}

		public static void MouseOutEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			if(!MaskSleeping) {
				Evo.Trigger(MaskOffEv);
				ActiveFocus = null;
			}
		}

		public void UndoEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			// The page's PartitionKey selects the undo history; a null result, such as at the
			// start of the history, leaves the page unchanged.
			var u = (UndoItem)Undo.Prior(PartitionKey);
			if(u!=null)
				new Evo().SetValue(u.Buffer).FireWith(RePaintCanvasAndSave);
		}

		public void RedoEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			var u = (UndoItem)Undo.Next(PartitionKey);
			if(u!=null)
				new Evo().SetValue(u.Buffer).FireWith(RePaintCanvasAndSave);
		}

		public static void ActiveDeleteMinionEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			// Shift deletes without the confirmation dialog.
			if(FocusOrFlash)
				ActiveFocus.DeleteMinion(e.ShiftKey);
		}

		public static void ActiveCopyEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			if(FocusOrFlash)
				ActiveFocus.CopyMinion(e.ShiftKey);
		}

		public static void ActiveMakeRelativeEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			// A parent is required because the metrics are converted against it.
			if(FocusOrFlash && ActiveFocus.Parent != null) {
				ActiveFocus.ConvertToRelativeMetrics(ActiveFocus.Parent);
				ActiveFocus.SaveAsync();
			}
		}

		public static void ActiveMakeFixedEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			if(FocusOrFlash && ActiveFocus.Parent != null) {
				ActiveFocus.ConvertToFixedMetrics(ActiveFocus.Parent);
				ActiveFocus.SaveAsync();
			}
		}

		public static void ActivePasteEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			if(FocusOrFlash)
				new MinionPaste(ActiveFocus).PasteEv(e);
		}

		public static void ActiveRepaintEv(jQueryEvent e) {
			DomElement.CancelEvent(e);
			if(FocusOrFlash)
				new Evo().FireWith(ActiveFocus.RePaint);
		}

		public void RefreshPageGear(jQueryEvent e) {
		}
		#endregion Events

		#region Visible Actions

		public override void RePaint(Evo evo) {
			// Focus is dropped when the focused minion is this one or this is the top minion being
			// repainted, and the mask is turned off before painting.
			if(ActiveFocus!=null && (ActiveFocus.Id==Id || TopMinion==this))
				ActiveFocus = null;
			Evo.Trigger(MaskOffEv);
			base.RePaint(evo);
		}

		#endregion Visible Actions

		#region ContextMenu Actions

		public void ResizeEvo(Evo evo) {
			Inform.Debug("MinionEdit.ResizeEvo({0})",Id);
			// MiMover binds its own document mouse handlers for the rest of the resize.
			_mx = new MiMover().SnapResizeStart(evo.Event);
		}

		/// <summary>
		/// Unsaved stays true until the save response clears it. Without a PartitionKey the top
		/// minion saves; otherwise SaveMeAw dispatches to this object's SaveAw, which MiCanvasEdit
		/// overrides to store the page. The value false lets that save record an undo step.
		/// </summary>
		public void Save(Evo evo) {
			Unsaved = true;
			if(PartitionKey==null)
				new Evo().Response(a=> {Unsaved=false;}).Evoke(TopMinionEdit.SaveAw).SetValue(false).Fire(Await.AsyncAw);
			else
				new Evo().Response(a=> {Unsaved=false; }).Evoke(SaveMeAw).SetValue(false).Fire(Await.AsyncAw);
		}

		/// <summary>
		/// The base version always delegates upward, so the save runs where the top minion's SaveAw
		/// is overridden.
		/// </summary>
		public virtual void SaveAw(Evo evo) { TopMinionEdit.SaveAw(evo); }
		public void SaveMeAw(Evo evo) { SaveAw(evo); }
		public void ToFront(Evo evo) {
			if(Parent != null) {
				// Appending makes the element the parent's last child, and Resort then moves it to
				// the end of Children as well.
				Element.AppendTo(ParentElement);
				Resort(evo);
			}
		}

		public void ToBack(Evo evo) {
			if(Parent != null) {
				Element.PrependTo(ParentElement);
				Resort(evo);
			}
		}

		public void ToHigher(Evo evo) {
			// Swaps with the next ".Gig" sibling in the DOM only; Children keeps its old order
			// because Resort is not called here.
			Element.Next(".Gig").InsertBefore(Element);
		}

		public void ToLower(Evo evo) {
			Element.Prev(".Gig").InsertAfter(Element);
		}

		/// <summary>
		/// Children is replaced by a new dictionary filled in the order the child ".Gig" elements
		/// appear under the parent element.
		/// </summary>
		public void Resort(Evo evo) {
			if(Parent != null) {
				var md = new Dictionary<string,Minion>();
				ParentElement.Children(".Gig").Each((i,domEl)=> {
					var m = GetMinionFromEl(jQuery.FromElement(domEl));
					md[m.Id] = m;
				});
				Parent.Children = md;
			}
		}

		#endregion ContextMenu Actions

		public void GetScaleEvo(Evo evo) {
			// Rendered width 100 over data width 300 gives 0.3333, kept as 0.333.
			evo.Value = (int)Math.Round(Element.GetWidth() / Data.dim.width * 1000)/1000.0;			// 3 decimals
		}

		public void GetCssEvo(Evo evo) {
			var name = evo.Name;
			evo.Value = Data.css[name] ??  null;
			Inform.Debug("GetCssEvo getting {0}={1}", name, evo.Value);
		}

		public void SetCssEvo(Evo evo) {
			var name = evo.Name;
			Dictionary csv;
			// A string sets one property, and the string "remove" deletes it from the data and
			// clears the inline style; any other value is taken as a dictionary of properties.
			if(Type.GetScriptType(evo.Value) == "string") {		// Silly to do from Labc... but possible
				if("remove" == (string)evo.Value) {
					Type.DeleteField(Data.css, name);
					Element.CSS(name, "");
					Inform.Debug("SetCssEvo removing {0}", name);
					return;
				}
				csv = new Dictionary();
				csv[name] = evo.Value;
			} else
				csv = (Dictionary)evo.Value;
			// The new values are merged into Data.css, and MapCss applies the changed ones to the
			// element.
			jQuery.Extend(Data.css,csv);
			MapCss(Data, Element, csv);
			Inform.Debug("SetCssEvo setting {0}={1}", name, Rx.PrettyJson(csv));
		}
	}
}
