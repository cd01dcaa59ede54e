/*
 * Builds one page of property widgets inside a panel's container. A page holds a series of inline
 * boxes. Label, BoxWidth and Append act on the most recently opened box, and NewBox starts another
 * one. Appended properties are initialized against the page and registered by label so they can
 * find each other, and saves are flagged on the owning panel.
 */
using jQueryApi;
using Nsb.Classes;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiPropPage : Cluster {
        const string WidgetCss = @"
.MiEPPage {
    display: block;
    postion: absolute;
    top: 0;
    left: 0;
    right: 0;
    bottom: 0;
}
.MiEPEnder {
    display: block;
    clear: both;
    width: 1px;
    height: 10px;
}
.MiEPBox {
    display: inline-block;
    clear: both;
    width: 120px;
    min-height: 120px;
    vertical-align: top;
}
.MiEPLabel {
    color: lightblue;
    font-weight: bold;
    text-align: center;
    margin: 5px 0 2px 0;
}
        ";

        private readonly jQueryObject _container;
        private readonly MiPropPanel _panel;
        private jQueryObject _widget;
        readonly Dictionary<string, MiProperty> _allProps;
        /// <summary>
        /// Runs once and adds the page styles to the document before the first page is built.
        /// </summary>
        static MiPropPage() {
            DomElement.AddStyle(WidgetCss);
        }

        private MiPropPage(MiPropPanel panel, jQueryObject container) {
            _allProps = new Dictionary<string, MiProperty>();
            _panel = panel;
            _container = container;
            Element = jQuery.FromHtml("<div class='MiEPPage'/>").AppendTo(_container).Show();
            // Opens the first box so that Append and Label have a target.
            NewBox();
        }
        public string Units {
            get {
                return _panel.Units;
            }
        }
        public MiPropPage Append(MiProperty prop) {
            prop.Initialize(this);
            // Initialize appends the element to the page, and this append then moves it into the
            // current box.
            _widget.Append(prop.Element);
            return this;
        }
        public static MiPropPage Ev(MiPropPanel panel, jQueryObject container) {
            // Clears any earlier page and end markers from the container, so the container holds
            // one page at a time.
            jQuery.Select(".MiEPPage,.MiEPEnder", container).Remove();
            return new MiPropPage(panel, container);
        }

        public void QueSave() {
            // Flags the panel for saving and signals the focused item to mask its rubberband.
            _panel.QueSave = true;
            Evo.Trigger(MinionEdit.MaskRubberbandEv, MinionEdit.ActiveFocus);
        }

        public MiPropPage NewBox() {
            _widget = jQuery.FromHtml("<div class='MiEPBox'/>").AppendTo(Element);
            return this;
        }
        public MiPropPage Label(string label) {
            jQuery.FromHtml("<div class='MiEPLabel'/>")
                .AppendTo(_widget)
                .Html(label);
            return this;
        }
        public MiPropPage BoxWidth(int w) {
            _widget.CSS(new Dictionary("width", w));
            return this;
        }
        public MiPropPage Ender() {
            // Goes into the container rather than the page, and its clear rule ends the row of
            // boxes.
            _container.Append(jQuery.FromHtml("<div class='MiEPEnder'/>"));
            return this;
        }

        public void AddProp(string key, MiProperty value) {
            // Keys are lower-cased, so labels that differ only in case share a slot and the later
            // one replaces the earlier.
            _allProps[key.ToLowerCase()] = value;
        }

        public MiProperty GetProp(string key) {
            return _allProps[key.ToLowerCase()];
        }
    }
}
