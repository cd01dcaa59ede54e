/*
 * Installs the editor's keyboard and mouse handlers under the ".Minion" event namespace, so
 * `RemoveEvents` can drop all of them in two calls. Each keydown is passed with a lazily built key
 * table to `Keys.DoKeys`. Actions that need a focused minion go through `OnFocusDoEvo`, which
 * fires an `Evo` carrying that minion and its `Save` as the response. With nothing focused, the
 * window flashes instead.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Html;
using jQueryApi;
using Minions;
using Nsb.Classes;

namespace MinionsEdit.Classes
{
    [IgnoreNamespace]
    public static class MiKeyMap
    {
        /// <summary>
        /// Built on the first `InstallEvents` call and reused on every later call.
        /// </summary>
        static Dictionary<string, KeyAction> _editKeys;

        public static bool HasFocus { get { return MinionEdit.ActiveFocus != null; } }

        public static void InstallEvents()
        {
            if (_editKeys == null)
                _editKeys = new Dictionary<string, KeyAction>(
                    "B", new KeyAction(e => OnFocusDoEvo(e, evo => MinionEdit.ActiveFocus.ToBack(evo))),
                    "F", new KeyAction(e => OnFocusDoEvo(e, evo => MinionEdit.ActiveFocus.ToFront(evo))),
                    "Ec", new KeyAction(e => OnFocusDoEvo(e, MiMapActions.EditMinionProps)),
                    "8:", new KeyAction(MinionEdit.ActiveDeleteMinionEv),
                    "8:s", new KeyAction(MinionEdit.ActiveDeleteMinionEv),
                    "46:", new KeyAction(MinionEdit.ActiveDeleteMinionEv),
                    "46:s", new KeyAction(MinionEdit.ActiveDeleteMinionEv),
                    "Cc", new KeyAction(MinionEdit.ActiveCopyEv),
                    "Vc", new KeyAction(MinionEdit.ActivePasteEv),
                    "Rc", new KeyAction(MinionEdit.ActiveRepaintEv),
                    "27:", new KeyAction(MiUiOp.AbortEv)
                    );

            jQuery.Document.Bind("keydown.Minion", (e) => {
                Keys.DoKeys(e, _editKeys);
            });

            // `Live` handlers are delegated, so `.Gig` elements added after installation get them
            // too.
            jQuery.Select(".Gig")
                .Live("mouseover.Minion", MinionEdit.MouseOverEv)
                .Live("mouseleave.Minion", MinionEdit.MouseOutEv)
                .Live("contextmenu.Minion", MiPropPanel.Ev)
                .Live("dblclick.Minion", MiMapActions.EditMinionContent);
            // A right-click on the page is passed to the page manager event through `Evo`.
            jQuery.Document.Bind("contextmenu.Minion", e => {
                Evo.Trigger(MinionEdit.PageManagerEv, e);
            });
        }

        public static void RemoveEvents()
        {
            jQuery.Document.Unbind(".Minion");
            // Live handlers must be removed with `Die`; `Unbind` on the document does not remove
            // them.
            jQuery.Select(".Gig").Die(".Minion");
        }

        /// <summary>
        /// Returns true when the caller should stop. In that case the event has already been
        /// cancelled and the window flashed.
        /// </summary>
        public static bool BailNoFocusEv(jQueryEvent e)
        {
            if (!HasFocus)
            {
                DomElement.CancelEvent(e);
                Cluster.FlashWindow();
                return true;
            }
            return false;
        }
        public static void OnFocusDoEvo(jQueryEvent e, System.Action<Evo> fn)
        {
            // The event is cancelled whether or not something has focus, so the key never reaches
            // the browser default.
            DomElement.CancelEvent(e);
            if (MinionEdit.ActiveFocus != null)
            {
                Inform.Debug("OnFocusDoEvo id={0}", MinionEdit.ActiveFocus.Id);
                new Evo()
                    .Response(MinionEdit.ActiveFocus.Save)
                    .SetValue(MinionEdit.ActiveFocus)
                    .Ev(e)
                    .FireWith(fn);
            }
            else
            {
                Cluster.FlashWindow();
            }
        }
    }
}
