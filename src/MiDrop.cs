/*
 * Makes minion edit elements into jQuery UI drop targets for dragged `.Gig` elements and turns
 * each drop into a copy, an insert, a plain move or a cancel. The over and out handlers find the
 * `.Gig` nearest the event target and turn the drop mask on or off through `MiMask`. The drop
 * handler saves the target id and the ui object in static fields, then defers a move, shows a
 * choice popup or just clears the mask. The choice handlers read those fields back later, so only
 * one drop can be pending, and a newer drop overwrites them.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Html;
using jQueryApi;
using Awaiter;
using Minions;
using Nsb.Classes;

namespace MinionsEdit.Classes
{
    [IgnoreNamespace]
    public static class MiDrop
    {
        public static void MakeDroppable(MinionEdit mm)
        {
            // Every element gets the same shared option set, so all targets accept `.Gig` and use
            // the same three handlers.
            mm.Element.Plugin<Jewl>().Droppable(DropOptions);
        }

        /// <summary>
        /// With "pointer" tolerance a drop counts once the pointer is inside the target. With
        /// "greedy", an inner droppable keeps its outer droppables from receiving the same drop, so
        /// nested minions react only once.
        /// </summary>
        private static readonly Dictionary DropOptions = new Dictionary(
            "accept", ".Gig",
            "over", new Action<jQueryEvent, jQueryUiObject>(DropOverEv),
            "out", new Action<jQueryEvent, jQueryUiObject>(DropOutEv),
            "drop", new Action<jQueryEvent, jQueryUiObject>(DropDropEv),
            "tolerance", "pointer",
            "hoverClass", "DropOver",
            "greedy", true
        );

        private static void DropOverEv(jQueryEvent e, jQueryUiObject ui)
        {
            // `Closest` checks the target itself before its ancestors, so a target that is itself
            // a `.Gig` is used directly.
            var targ = jQuery.FromElement(e.Target).Closest(".Gig");
            if (targ.Length == 0)
            {
                Inform.Log("DropOver - err1 id={0}:{1}", e.Target.TagName, e.Target.ID);
                // Pauses in an attached script debugger and then gives up, leaving the mask
                // unchanged.
                Script.Literal("debugger");
                return;
            }
            var targm = MinionEdit.GetMinionFromEl(targ);
            if (targm == null)
            {
                Inform.Log("DropOver - err2 id={0}:{1}", e.Target.TagName, e.Target.ID);
                Script.Literal("debugger");
                return;
            }
            // The event is stored on the ui object, so `MiMask` receives both of them through a
            // single argument.
            ui.e = e;
            MiMask.DropMaskOn(targm, ui);
        }

        private static void DropOutEv(jQueryEvent e, jQueryUiObject ui)
        {
            var targ = jQuery.FromElement(e.Target).Closest(".Gig");
            if (targ.Length == 0)
            {
                Inform.Log("DropOut err1 id={0}:{1}", e.Target.TagName, e.Target.ID);
                Script.Literal("debugger");
                return;
            }
            var targm = MinionEdit.GetMinionFromEl(targ);
            if (targm == null)
            {
                Inform.Log("DropOut err2 id={0}:{1}", e.Target.TagName, e.Target.ID);
                Script.Literal("debugger");
                return;
            }
            // The class is removed from the dragged element, while `DropMaskOff` clears it from
            // every other element on the page.
            ui.draggable.RemoveClass("DropOver");
            ui.e = e;
            MiMask.DropMaskOff(targm, ui);
        }

        // When user drags into a minionedit or its sub-contents
        private static void DropDropEv(jQueryEvent e, jQueryUiObject ui)
        {
            Inform.Debug("DropDropEv()");
            // A drag already cancelled elsewhere leaves here before `_toId` and `_ui` are
            // overwritten.
            if (MiUiOp.cancelled) return;
            var mm = MinionEdit.GetMinionFromEv(e);
            var slider = MinionEdit.GetMinionFromEl(ui.draggable);
            // These are kept because the popup handlers run later and receive only the click
            // event.
            _toId = mm.Id;
            _ui = ui;
            if (e.AltKey)
            {
                // Holding Alt skips the popup and runs the move through `Await`, after the current
                // handler has returned.
                new Await().AddDx(w => DropMove(e)).Commit();
            }
            else if (slider.Parent == null || slider.Parent.Id != mm.Id)
            {
                // The popup appears only when the dragged minion is not already a direct child of
                // the target. Dismissing it goes through `SetCancel`, which does the same as
                // picking "cancel".
                new MiPopChoice(e, new Dictionary(
                    "copy into this", new jQueryEventHandler(DropCopy),
                    "move into this", new jQueryEventHandler(DropInsert),
                    "move but don't put inside", new jQueryEventHandler(DropMove),
                    "cancel", new jQueryEventHandler(DropCancel)
                )).Css(new Dictionary("width", 160))
                    .SetCancel(new jQueryEventHandler(DropCancel))
                    .Position(new Dictionary(
                        "my", "center",
                        "at", "center",
                        "of", mm.Element))
                    ;
            }
            else
                MiMask.DropMaskOff(mm, _ui);
        }

        /// <summary>
        /// Holds the id of the target minion, not the object, so each handler looks it up again
        /// when the choice is made.
        /// </summary>
        private static string _toId;
        private static jQueryUiObject _ui;

        private static void DropInsert(jQueryEvent e)
        {
            // The dragged minion is looked up only to check that it still exists; the content that
            // gets pasted comes from `MiUiOp.Snapshot`.
            var mmSlider = MinionEdit.GetMinionFromEl(_ui.draggable);
            var mmTo = MinionEdit.GetMinionById(_toId);
            MiMask.DropMaskOff(mmTo, _ui);
            if (mmSlider != null)
            {
                // Pastes the snapshot into the target without an offset, then destroys the dragged
                // minion, which turns the copy into a move.
                new MinionPaste(mmTo).NoOffset().Paste(MiUiOp.Snapshot);
                MiUiOp.TheMinion.Destroy();
            }
        }

        private static void DropCopy(jQueryEvent e)
        {
            var mmSlider = MinionEdit.GetMinionFromEl(_ui.draggable);
            var mmTo = MinionEdit.GetMinionById(_toId);
            MiMask.DropMaskOff(mmTo, _ui);
            if (mmSlider != null)
            {
                // Same paste as the insert, but `Restore` is called instead of destroying the
                // dragged minion.
                new MinionPaste(mmTo).NoOffset().Paste(MiUiOp.Snapshot);
                MiUiOp.Restore();
            }
        }

        /// <summary>
        /// Only clears the drop mask and changes nothing else.
        /// </summary>
        private static void DropMove(jQueryEvent e)
        {
            var mmTo = MinionEdit.GetMinionById(_toId);
            MiMask.DropMaskOff(mmTo, _ui);
        }

        private static void DropCancel(jQueryEvent e)
        {
            var mmTo = MinionEdit.GetMinionById(_toId);
            MiMask.DropMaskOff(mmTo, _ui);
            // Undoes the drag through `Restore` after the mask is cleared.
            MiUiOp.Restore();
        }
    }
}
