/*
 * Draws the editing outline and resize handle around the focused minion, and a separate marker
 * over drop targets. One pair of mask divs and one sizer are shared by all minions. They are moved
 * into the focused minion's element, sized to its outer box, and parked hidden under body when
 * turned off. `CreateMask` rebuilds them and resets `_once`, so the next `ReMask` attaches the
 * handle image and its mousedown handler again. `MinionEdit.MaskSleeping` blocks `MaskOn`;
 * `MaskOff` clears it, and `MaskSleep` sets it again afterwards.
 */
using System.Runtime.CompilerServices;
using System;
using System.Html;
using jQueryApi;
using Minions;
using Minions.Classes;
using Nsb.Classes;
using Uri = Nsb.Classes.Uri;

namespace MinionsEdit.Classes
{
    [IgnoreNamespace]
    public static class MiMask
    {
        private static jQueryObject _mask1;
        private static jQueryObject _mask2;
        private static jQueryObject _sizer;
        private static Pos _pos;
        private static double _wd;
        private static double _ht;
        /// <summary>
        /// Becomes true once the sizer has its image and mousedown handler, so repeated `ReMask`
        /// calls don't add them again.
        /// </summary>
        private static bool _once;
        private static readonly Dictionary Css = new Dictionary(
            "position", "absolute",
            "border", "2px dotted #f444f4",
            "color", "transparent",
            "background-color", "transparent",
            "margin", 0,
            "padding", 0);
        private static readonly Dictionary Sizercss = new Dictionary(
            "position", "absolute",
            "width", 10,
            "height", 10,
            "color", "transparent",
            "margin", 0,
            "padding", 0,
            "text-align", "center",
            "z-index", 1);

        static MiMask()
        {
            CreateMask();
        }
        /// <summary>
        /// Removes every existing mask and sizer from the document first, so a rebuild never leaves
        /// a stray copy behind.
        /// </summary>
        private static void CreateMask()
        {
            _once = false;
            jQuery.Select(".MinionSizer").Remove();
            jQuery.Select(".MinionMask").Remove();
            _mask1 = jQuery.FromHtml("<div class='MinionMask'/>").CSS(Css);
            _mask2 = jQuery.FromHtml("<div class='MinionMask'/>").CSS(Css).CSS(new Dictionary(
                    "border-color", "#f4f444",
                    "border-style", "solid"));
            // The sizer lives inside `_mask1`, so it moves and hides together with that mask.
            _sizer = jQuery.FromHtml("<div class='MinionSizer'/>").CSS(Sizercss).AppendTo(_mask1);
        }

        /// <summary>
        /// Offsets the mask by the element's border width plus 3. For example, a border-top-width
        /// of "2px" parses to 2, giving 5, which is subtracted from `_pos.Top`. Width and height
        /// are outer sizes, so they include borders and padding.
        /// </summary>
        private static void GetMetrics(jQueryObject el)
        {
            var top = Number.ParseInt(el.GetCSS("border-top-width")) + 3;
            var left = Number.ParseInt(el.GetCSS("border-left-width")) + 3;
            _pos = new Pos();
            _wd = el.GetOuterWidth();
            _ht = el.GetOuterHeight();
            _pos.Top -= top;
            _pos.Left -= left;
        }
        private static void ReMask(Minion mm)
        {
            if (mm != null)
            {
                if (!_once)
                {
                    _sizer.Append(jQuery.FromHtml("<img src='"+Uri.Img("Common/dragger.png")+"' " +
                        "style='position:absolute;top:0;left:0;width:100%;height:100%'/>"))
                        .MouseDown(SizerEv);
                    _once = true;
                }
                GetMetrics(mm.Element);
                // Only the top-left corner radius is read, and it is copied to both masks.
                var radius = new Dictionary<string, string>("border-radius", mm.Element.GetCSS("border-top-left-radius"));
                    _mask1.PrependTo(mm.Element).CSS(new Dictionary(
                        "top", _pos.Top,
                        "left", _pos.Left,
                        "width", _wd,
                        "height", _ht))
                        .Plugin<Jewl>().CopyRadius(radius, 2, "px")
                        .Show();
                // `_mask2` gets the same box as `_mask1`, but with a solid border in a different
                // colour from the dotted one.
                _mask2.PrependTo(mm.Element).CSS(new Dictionary(
                    "top", _pos.Top,
                    "left", _pos.Left,
                    "width", _wd,
                    "height", _ht))
                    .Plugin<Jewl>().CopyRadius(radius, 2, "px")
                    .Show();
                // Puts the 10×10 sizer at the bottom-right corner of the mask. For a 100×40 mask
                // it sits at left 94 and top 34.
                _sizer.CSS(new Dictionary(
                    "top", _ht - 6,
                    "left", _wd - 6));
                // If the mask is still hidden after showing, it is rebuilt and placed again; a
                // hidden element hides its mask too, so then it is left as it is.
                if (!_mask1.Is(":visible") && mm.Element.Is(":visible"))
                {
                    Inform.Error("ReMask not visible id={0}", mm.Data.id);
                    CreateMask();
                    ReMask(mm);
                }
            }
        }
        /// <summary>
        /// Starts a resize of whatever minion has focus when the handler is pressed, not
        /// necessarily the minion the mask was last placed on.
        /// </summary>
        private static void SizerEv(jQueryEvent e)
        {
            if (MinionEdit.ActiveFocus != null)
            {
                new Evo().Evoke(MinionEdit.ActiveFocus.ResizeEvo).Ev(e).Fire();
            }
        }
        public static void MaskOn(MinionEdit mm)
        {
            if (MinionEdit.MaskSleeping) return;
            if (mm != null)
            {
                // Compares DOM nodes. If the mask already sits inside this element it is only
                // shown; otherwise it is moved and measured again.
                if (_mask1.Parent()[0] != mm.Element[0])
                {
                    ReMask(mm);
                }
                else
                {
                    _mask1.Show();
                    _mask2.Show();
                    if (!_mask1.Is(":visible"))
                    {
                        Inform.Error("MaskOn not visible id={0}", mm.Data.id);
                        CreateMask();
                        ReMask(mm);
                    }
                }
            }
            else
                Inform.Debug("MaskOn2");
        }
        public static void MaskOff()
        {
            // Moving the masks to body means the next `MaskOn` finds a different parent and runs a
            // full `ReMask`.
            _mask1.AppendTo(Document.Body).Hide();
            _mask2.AppendTo(Document.Body).Hide();
            MinionEdit.MaskSleeping = false;
        }
        public static void MaskSleep()
        {
            MaskOff();
            MinionEdit.MaskSleeping = true;
        }
        public static void MaskWake(MinionEdit mm)
        {
            System.Diagnostics.Debug.Assert(mm != null, "Requires MinionEdit arg");
            MinionEdit.MaskSleeping = false;
            // `ReMask` runs again after `MaskOn`, so the size is measured anew even when `MaskOn`
            // only had to show the masks.
            MaskOn(mm);
            ReMask(mm);
        }
        public static void MaskRubberband(MinionEdit mm)
        {
            System.Diagnostics.Debug.Assert(mm != null, "Requires MinionEdit arg");
            // Resizes the mask without checking `MaskSleeping`.
            ReMask(mm);
        }

        public static void DropMaskOn(MinionEdit mm, jQueryUiObject ui)
        {
            System.Diagnostics.Debug.Assert(mm != null, "Requires MinionEdit arg");
            Inform.Log("DropOver id={0}:{1}", mm.Element[0].TagName, mm.Id);
            // Every call appends another marker at the element's top-left. `DropMaskOff` removes
            // all of them.
            jQuery.FromHtml("<div class='DropMask'/>")
                .Html("&hearts;")
                .CSS(new Dictionary(
                    "position", "absolute",
                    "top", 0,
                    "left", 0,
                    "color", "red"))
                .AppendTo(mm.Element);
            mm.AddClass("DropOver");
        }
        public static void DropMaskOff(MinionEdit mm, jQueryUiObject ui)
        {
            System.Diagnostics.Debug.Assert(mm != null && ui != null, "Requires MinionEdit and ui arg");
            Inform.Log("DropOut id={0}:{1}", mm.Element[0].TagName, mm.Id);
            // Clears markers and classes across the whole page. The minion and ui arguments are
            // used only for the assert and the log.
            jQuery.Select(".DropMask").Remove();
            jQuery.Select(".DropOver").RemoveClass("DropOver");
        }
    }
}
