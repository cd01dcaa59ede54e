/*
 * Builds a popup panel for editing the focused minion's styles, with tabs on the left and the
 * chosen tab's controls on the right. Only one panel is kept, in `_instance`. `Ev` creates it on
 * demand and puts the mask to sleep, and `ShowEv` places it beside the focused minion and clicks
 * the tab chosen last. `_currentTabIdx` is static, so that choice outlives the panel. Destroying
 * the panel clears the instance, lets the mask wake, and saves the focused minion if `QueSave` is
 * set.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Html;
using jQueryApi;
using Minions;
using Minions.Classes;
using Nsb.Classes;

namespace MinionsEdit.Classes
{
    [IgnoreNamespace]
    public class MiPropPanel : PanelPopup
    {
        /// <summary>
        /// Injected once by the static constructor, together with the colour picker styles.
        /// </summary>
        const string PanelCss = @"
.MiEditPanel {
    width: 360px;
    min-height: 180px;
    background-color: rgba(0,0,0,.85);
    border: 1px solid white;
    font-family: calibri,arial;
    font-size: 10pt;
    line-height: 100%;
    -moz-border-radius: 8px;
    -webkit-border-radius: 8px;
    border-radius: 8px;
}
.MiEPLeft {
    position: absolute;
    top: 5px;
    left: 8px;
    width: 80px;
    bottom: 5px;
    background-color: rgba(255,255,255,.2);
} 
.MiEPRight {
    position: relative;
    top: 5px;
    left: 93px;
    right: 8px;
    xbottom: 5px;
    padding: 3px 5px;
    color: white;
    background-color: transparent;
    font-family: calibri,arial;
    font-size: 10pt;
}
.MiEPTabs {
    list-style-type: none;
    padding: 1px 3px;
}   
.MiEPTabs li {
    color: white;
    text-align: center;
    -moz-border-radius-topleft: 3px:
    -webkit-border-top-left-radius: 3px;
    border-top-left-radius: 3px;
    -moz-border-radius-bottomleft: 3px:
    -webkit-border-bottom-left-radius: 3px;
    border-bottom-left-radius: 3px;
}
.MiEPTabs li:hover {
    background-color: rgba(200,200,100,.5);
    cursor: default;
}
.MiEPTabOn {
    color: #FFA;
    background-color: rgba(173,216,230,.5);
}
        ";

        /// <summary>
        /// When true, `DestroyEv` calls `SaveAsync` on the minion that has focus at that moment.
        /// </summary>
        public bool QueSave;
        private MinionEdit _mm;
        private readonly jQueryObject _tabs;
        private readonly jQueryObject _tabsBox;
        private readonly jQueryObject _content;
        /// <summary>
        /// Counts `Tab` calls, so each tab's index follows the order of creation: colors 0, border
        /// 1, font 2, layer 3, relative or fixed 4, remove 5.
        /// </summary>
        private int _tabIdx;
        private readonly Dictionary<string, jQueryObject> _tabPanels;
        private static int _currentTabIdx;

        static MiPropPanel()
        {
            AddStyle(PanelCss);
            AddStyle(MiColorPicker.PickerCss);
        }
        public MiPropPanel()
        {
            _tabPanels = new Dictionary<string, jQueryObject>();
            _Element.AddClass("MiEditPanel");
            _tabsBox = jQuery.FromHtml(@"<div class='MiEPLeft'/>").AppendTo(_Element);
            _content = jQuery.FromHtml(@"<div class='MiEPRight'/>").AppendTo(_Element);
            _tabs = jQuery.FromHtml(@"<ul class='MiEPTabs'/>").AppendTo(_tabsBox);
            // Refocus must run before the tabs are built, since the relative/fixed choice reads
            // _mm; with no focused element ShowEv closes the panel.
            Refocus();
            // Each tab's own highlight handler from `Tab` runs before the handler added here,
            // because jQuery runs click handlers in the order they were bound.
            Tab("colors", "object colors").Click(ColorsTabEv);
            Tab("border", "object background colors").Click(BorderTabEv);
            Tab("font", "font type and size").Click(FontTabEv);
            Tab("layer", "layer properties").Click(LayerTabEv);
            // The null check makes the panel show "relative" when nothing has focus.
            if (_mm?.Data.relative != true)
                Tab("relative", "make size relative to containing object")
                    .Click(DestroyEv).Click(MinionEdit.ActiveMakeRelativeEv);
            else
                Tab("fixed", "make size fixed")
                    .Click(DestroyEv).Click(MinionEdit.ActiveMakeFixedEv);
            // Deletes whatever minion has focus when the tab is clicked, after closing the panel.
            Tab("remove", "remove the selected object").Click(DestroyEv).Click(MinionEdit.ActiveDeleteMinionEv);
        }
        /// <summary>
        /// Reads from the current active focus rather than from `_mm`, so it follows focus changes
        /// made after `Refocus`.
        /// </summary>
        public string Units { get { return MinionEdit.ActiveFocus.Units; } }

        jQueryObject Tab(string text, string title)
        {
            // The index is copied into a local so each click handler keeps its own tab number.
            var ti = _tabIdx++;
            var tab = jQuery.FromHtml("<li/>");
            tab.AppendTo(_tabs).Html(text).Attribute("title", title).Click(
                e => {
                    jQuery.Select(".MiEPTabOn").RemoveClass("MiEPTabOn");
                    tab.AddClass("MiEPTabOn");
                    // Only the four property tabs are remembered. Because `ShowEv` clicks the
                    // remembered tab, remembering an action tab would re-run delete or the size
                    // switch each time the panel opens.
                    if (ti <= 3)
                        _currentTabIdx = ti;
                }
                );
            return tab;
        }
        private static MiPropPanel _instance;
        
        public static void Ev(jQueryEvent e)
        {
            // A shift right-click is not cancelled, so the browser's own handling of the event is
            // left alone.
            if (e.ShiftKey) return;
            CancelEvent(e);
            // The mask sleeps while the panel is open; `DestroyEv` lets it wake again.
            MinionEdit.MaskSleeping = true;
            if (_instance == null)
                _instance = new MiPropPanel();
            _instance.ShowEv(e);
        }

        public void ShowEv(jQueryEvent e)
        {
            Refocus();
            if (_mm != null)
            {
                // The panel goes to the right of the minion's outer box. For an offset left of 100
                // and an outer width of 200, its left is 300; fractions are dropped by the int
                // casts.
                var offs = (Pos)_mm.Element.GetOffset();
                _Element.CSS(new Dictionary(
                    "top", (int)offs.Top,
                    "left", (int)(offs.Left + _mm.Element.GetOuterWidth())))
                    .Show()
                    .Find("li").Eq(_currentTabIdx).Trigger("click");
            }
            else
            {
                // With nothing focused, the panel closes instead of showing.
                DestroyEv(e);
            }
        }
        protected override void DestroyEv(jQueryEvent e)
        {
            // Cleared first, so the next `Ev` builds a fresh panel.
            _instance = null;
            MinionEdit.MaskSleeping = false;
            base.DestroyEv(e);
            if (QueSave)
                MinionEdit.ActiveFocus.SaveAsync();
        }
        private void Refocus()
        {
            if (MinionEdit.ActiveFocus != null)
            {
                _mm = MinionEdit.ActiveFocus;
            }
            else
            {
                _mm = null;
            }
        }

        /// <summary>
        /// Each property tab builds its page into `_content` through `MiPropPage`, and the chain
        /// ends with `Ender`.
        /// </summary>
        void ColorsTabEv(jQueryEvent e)
        {
            MiPropPage.Ev(this, _content)
                .Append(new MiColorWidget("Text", "color"))
                .NewBox()
                .Append(new MiColorWidget("Background", "background-color"))
                .Ender();
        }
        void BorderTabEv(jQueryEvent e)
        {
            MiPropPage.Ev(this, _content)
                .Append(new MiColorWidget("Border", "border-color"))
                .NewBox()
                .Label("width")
                .Append(new MiBorderWidthWidget("BorderWidth", "border-width", 0, 9))
                .Label("")
                .Append(new MiBorderStyleWidget("style", "border-style", new Dictionary(
                    "none", "none",
                    "solid", "solid",
                    "dotted", "dotted",
                    "dashed", "dashed",
                    "inset", "inset",
                    "outset", "outset",
                    "groove", "groove",
                    "ridge", "ridge",
                    "double", "double"
                    )))
                .Append(new MiBorderRadius("rounding", MiProperty.DictOf(0, 50)))
                .Label("padding")
                .Append(new MiPxWidget("top", "padding-top", MiProperty.DictOf(0, 50)))
                .Append(new MiPxWidget("left", "padding-left", MiProperty.DictOf(0, 50)))
                .Append(new MiPxWidget("right", "padding-right", MiProperty.DictOf(0, 50)))
                .Append(new MiPxWidget("bottom", "padding-bottom", MiProperty.DictOf(0, 50)))
                .Ender();
        }
        void FontTabEv(jQueryEvent e)
        {
            MiPropPage.Ev(this, _content)
                .Append(new MiFontSizeWidget("FontSize", "font-size", 7, 72))
                .Ender();
        }
        /// <summary>
        /// Builds a page with no widgets on it.
        /// </summary>
        void LayerTabEv(jQueryEvent e)
        {
            MiPropPage.Ev(this, _content)
            .Ender();
        }
    }
}
