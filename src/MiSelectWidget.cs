/*
 * A property widget built on a select element. Each option shows a dictionary key and carries that
 * key's value. Changing the selection runs ClickEv, which writes the selected value to the item.
 */
using jQueryApi;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiSelectWidget : MiProperty {
        protected readonly jQueryObject _sel;
        protected readonly Dictionary<string, string> _values;
        public MiSelectWidget(string label, string propName, Dictionary<string, string> values) : base(label, propName) {
            _values = values;
            // The first key becomes the default. It is looked up in _values whenever a null value
            // is shown.
            DefaultValue = values.Keys[0];
            Element.AddClass("MiEPSelect");
            jQueryObject e = jQuery.FromHtml("<div/>").AppendTo(Element);
            _sel = jQuery.FromHtml("<select/>")
                .AppendTo(e)
                .Change(ClickEv);
            jQuery.FromHtml("<span/>")
                .AppendTo(e)
                .Html(label);
            foreach (KeyValuePair<string, string> kvp in values) {
                jQuery.FromHtml("<option/>")
                    .AppendTo(_sel)
                    .Attribute("value", kvp.Value)
                    .Html(kvp.Key);
            }
        }
        protected override string WidgetValue {
            get {
                string v = _sel.GetValue();
                // A selected "none" maps to "remove".
                return (v == "none") ? "remove" : v;
            }
            set {
                // A null value selects the option for the default key. For example, key "0" in
                // AlphaValues selects the option with value "0".
                _sel.Value(value ?? _values[DefaultValue]);
            }
        }
    }
}
