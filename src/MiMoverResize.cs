using System;
using System.Runtime.CompilerServices;
using jQueryApi;
using Nsb.Classes;
using Sytenex.Classes;

namespace MinionsEdit.Classes {
	public sealed partial class MiMover {
		/// <summary>Ends a resize as SnapDragStop ends a drag: the snapped size stays, and the minion can be dragged again.</summary>
		void SnapResizeStop(jQueryEvent e) {
			jQuery.Document.Unbind(".MinionSize");
			ReElementById();
			Script.Literal("{0}.draggable('enable')", _element);
			if (!MiUiOp.cancelled && _pageScaleX > 0)
				SnapResizePaint(Math.Max(IPos[0] - StOff.Left - _bdrX, MinWidth), Math.Max(IPos[1] - StOff.Top - _bdrY, MinHeight));
			_element.Plugin<SnapTo>().SnapDump();
			jQuery.Select(MinionEdit.DotGigMe).RemoveClass(MinionEdit.GigMe);
			MiUiOp.Finish();
			Evo.Trigger(MinionEdit.MaskWakeEv, MinionEdit.GetMinionById(_fromId));
			Finish();
		}
	}
}
