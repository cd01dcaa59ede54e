/*
 * Runs one drag or resize gesture on an editable minion. The entry method (SnapDragStart or
 * SnapResizeStart) finds the nearest ".Gig" ancestor of the event target and its MinionEdit. It
 * records the start offset and outer size, recomputed through SnapTo when the element is tilted.
 * Snap positions or sizes are computed against the other ".Gig" elements collected at start.
 * Resizing also writes scaled sizes into the minion's data and repaints it. _working allows one
 * gesture at a time per instance, and Finish clears it and saves the minion.
 */
using Nsb.Classes;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using Minions.Classes;
using Sytenex.Classes;
using jQueryApi;

namespace MinionsEdit.Classes {
	[IgnoreNamespace]
	public sealed partial class MiMover {
		/// <summary>
		/// SnapResizeMove clamps the mouse-derived inner size to these, so dragging past the
		/// element's top-left corner cannot give a zero or negative size.
		/// </summary>
		public const double MinWidth= 20;
		public const double MinHeight= 10;

		/// <summary>
		/// Page offset at gesture start; Dx and Dy are measured from it at drag stop.
		/// </summary>
		public Pos StOff;
		public Dimension StDim = new Dimension();
		public double Dx;
		public double Dy;
		/// <summary>
		/// Holds [left, top] while dragging, [width, height] at resize start, and the SnapDim
		/// result while resizing.
		/// </summary>
		public double[] IPos;

		/// <summary>
		/// Outer minus inner width, e.g. outer 104 and inner 100 gives 4, subtracted from the mouse
		/// position so the stored width excludes borders.
		/// </summary>
		double _bdrX;			// Border width for MinionSize
		double _bdrY;			// Border height for MinionSize
		double _by;

		jQueryObject _element;
		string _fromId;

		MinionEdit _mm;					// Good reference is cheaper
		/// <summary>
		/// Data width per rendered pixel, recomputed on each move; data width 200 shown at 100px
		/// gives 2.
		/// </summary>
		double _pageScaleX;			// Size remembered at resize drag start
		double _pageScaleY;		// Size remembered at resize drag start
		bool _working;			// Only called in the context of a Mover

		MiModifier _mf;			// Tool for manipulating modifier

		/// <summary>
		/// Resize start has no jQuery UI object, so this shape passes null for ui.
		/// </summary>
		[AlternateSignature]
		void Initialize(jQueryEvent e) => Initialize(e, null);

		/// <summary>
		/// Looks the minion up again by the id saved at Initialize, reaching its current element
		/// even if the old one was replaced.
		/// </summary>
		private MinionEdit TheMinionById => MinionEdit.GetMinionById(_fromId);

		/// <summary>
		/// Order matters: _mm must be resolved before MiModifier and MiUiOp.Init receive it.
		/// </summary>
		void Initialize(jQueryEvent e, jQueryUiObject ui) {
			if(_working) {
				throw new Exception("Double use of MiMover");
			}
			_working = true;
			_element = jQuery.FromElement(e.Target).Closest(".Gig");
			_mm = MinionEdit.GetMinionFromEl(_element);
			_mf = new MiModifier(_mm);
			MiUiOp.Init(_mm,e,ui);
			_fromId = _mm.Id;
		}

		void Finish() {
			_working = false;
			_mm.SaveAsync();
		}

		void ReElementById() {
			_mm = TheMinionById;
			_element = _mm.Element;
		}

		public MiMover SnapDragStart(jQueryEvent e, jQueryUiObject ui) {
			Initialize(e,ui);

			// Dropping is disabled on the moving element during the drag and re-enabled in both
			// stop paths.
			_element.Plugin<Jewl>().Droppable(new Dictionary("disabled",true));
			MiUiOp.SetCancel((jQueryEvent a)=> {
				// Cancelling fires mouseup on the minion's current element, which ends the jQuery
				// UI drag.
				Minion.GetMinionById(_fromId).Element.Trigger("mouseup");
			});

			//LESSON. ALWAYS get the outer size & offset with $(".GigMe") at drag start.  Never hack w .Width()+1px BS!!
			StOff = (Pos)_element.GetOffset();
			StDim.width = _element.GetOuterWidth();
			StDim.height = _element.GetOuterHeight();
			// Tilt
			var t = (int)Math.Abs((double)Type.GetField(_element[0], "tilt"));
			if(t>0) {
				var oldW = StDim.width;
				var oldH = StDim.height;
				var tilt = _element.Plugin<SnapTo>().SnapToTilt(t);
				StDim.width = _element.Plugin<SnapTo>().SnapToTiltW(tilt,oldW,oldH);
				StDim.height = _element.Plugin<SnapTo>().SnapToTiltH(tilt,oldW,oldH);
			}
			// Marking the element and its inner Gigs with GigMe keeps them out of the
			// "div.Gig:not(.GigMe)" snap targets.
			_element.AddClass(MinionEdit.GigMe).Find(".Gig").AddClass(MinionEdit.GigMe);
			_element.Plugin<SnapTo>().SnapCollect("div.Gig:not(.GigMe)");
		  return this;
		}

		public void SnapDragDrag(jQueryEvent e) {
	 		var offset = _element.GetOffset();
	 		IPos = _element.Plugin<SnapTo>().SnapPos(offset.Left,offset.Top, StDim.width, StDim.height);
		}

		public void SnapDragStop(jQueryEvent e) {
			// The element is refetched by id before use because it may have changed during the
			// drag.
			ReElementById();
			_element.Show();
			// A cancelled drag undoes the setup without moving the element or computing Dx and Dy.
			if(MiUiOp.cancelled) {
				_element.Plugin<SnapTo>().SnapDump();
				_element.Plugin<Jewl>().Droppable(new Dictionary("disabled",false));
				jQuery.Select(MinionEdit.DotGigMe).RemoveClass(MinionEdit.GigMe);
				MiUiOp.Finish();
				Finish();
				return;
			}

	 		var offset = _element.GetOffset();
			// Holding Alt skips snapping and keeps the raw drop position.
			if(!e.AltKey) {
			 	IPos = _element.Plugin<SnapTo>().SnapPos(offset.Left,offset.Top,StDim.width,StDim.height);
			 	_element.Offset((jQueryPosition)(dynamic)new Dictionary("top",IPos[1],"left",IPos[0]));
			} else {
				IPos = new double[] { offset.Left, offset.Top };
			}
			_element.Plugin<SnapTo>().SnapDump();
	 		// Start left 100 and top 50 snapped to 130, 40 gives Dx 30 and Dy -10.
	 		Dx = IPos[0] - StOff.Left; Dy = IPos[1] - StOff.Top;
			_mf.SnagLivePosition();
			_mm.PaintMetrics();
			jQuery.Select(MinionEdit.DotGigMe).RemoveClass(MinionEdit.GigMe);
			_element.Plugin<Jewl>().Droppable(new Dictionary("disabled",false));
			MiUiOp.Finish();
			Finish();
		}

		public MiMover SnapResizeStart(jQueryEvent e) {
			Initialize(e);
			Script.Literal("{0}.draggable('disable')",_element);

			MiUiOp.SetCancel((jQueryEvent a)=> {
				jQuery.Document.Trigger("mouseup");
			});

			Evo.Trigger(MinionEdit.MaskSleepEv);
			Evo.Trigger(MinionEdit.MaskRubberbandEv, _mm);

			// The ".MinionSize" namespace keeps these document handlers apart from other mousemove
			// and mouseup handlers.
			jQuery.Document.Bind("mousemove.MinionSize",SnapResizeMove);
			jQuery.Document.Bind("mouseup.MinionSize",SnapResizeStop);

			DomElement.CancelEvent(e);

			if(_element.Length>0) {
				_mm.GetScales();
				StOff = (Pos)_element.GetOffset();
				StDim.width = _element.GetOuterWidth();
				StDim.height = _element.GetOuterHeight();
				_bdrX = StDim.width - _element.GetWidth();
				_bdrY = StDim.height - _element.GetHeight();
				_by = StDim.height/StDim.width;

				// Tilt
				var t = (int)Math.Abs((double)Type.GetField(_element[0], "tilt"));
				if(t>0) {
					var oldW = StDim.width;
					var oldH = StDim.height;
					var tilt = _element.Plugin<SnapTo>().SnapToTilt(t);		// fix lean to closest tilt unit
					StDim.width = _element.Plugin<SnapTo>().SnapToTiltW(tilt,oldW,oldH);
					StDim.height = _element.Plugin<SnapTo>().SnapToTiltH(tilt,oldW,oldH);
				}
				_element.AddClass(MinionEdit.GigMe).Find(".Gig").AddClass(MinionEdit.GigMe);
				_element.Plugin<SnapTo>().SnapCollect("div.Gig:not(.GigMe)");
				_element.RemoveClass(MinionEdit.GigMe);
				IPos = new[] { StDim.width, StDim.height };
			}
			return this;
		}

		void SnapResizeMove(jQueryEvent e) {
			DomElement.CancelEvent(e);
			if(_element.Length>0) {
				// Recalc & Snap
				if(_mm.Data.relative) {
					_bdrX = _element.GetOuterWidth() - _element.GetWidth();
					_bdrY = _element.GetOuterHeight() - _element.GetHeight();
				}
				var stOf = _element.GetOffset();
				// Mouse pageX 300, element left 150 and border 4 give 146; anything under 20
				// becomes 20.
				var wd = (int)Math.Max(e.PageX-stOf.Left-_bdrX,MinWidth);
				var ht = (int)Math.Max(e.PageY-stOf.Top-_bdrY,MinHeight);
				_pageScaleX = _mm.Data.dim.width/_element.GetWidth();
				_pageScaleY = _mm.Data.dim.height/_element.GetHeight();
				SnapResizePaint(wd, ht);
				var outerWd = _element.GetOuterWidth();
				var outerHt = _element.GetOuterHeight();
				// SnapDim gets the bottom-right corner from the start offset plus the current
				// outer size, and half the outer size.
				IPos = _element.Plugin<SnapTo>().SnapDim(StOff.Left+outerWd,StOff.Top+outerHt,Math.Round(outerWd/2),Math.Round(outerHt/2));
			}
		}

		/// <summary>
		/// A 146px width at scale 1.5 is stored as 219, rounded to two decimals, before the metrics
		/// and rubberband are repainted.
		/// </summary>
		void SnapResizePaint(double wd, double ht) {
			var data = _mm.Data;
			wd *= _pageScaleX;
			ht *= _pageScaleY;
			data.dim.width = Formulas.Round(wd, 2);
			data.dim.height = Formulas.Round(ht, 2);
			_mm.PaintMetrics();
			Evo.Trigger(MinionEdit.MaskRubberbandEv, _mm);
		}
	}
}
