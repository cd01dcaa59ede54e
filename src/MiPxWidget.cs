/*
 * A pixel-size select that writes values with a px suffix and treats zero as removing the
 * property.
 */
using jQueryApi;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiPxWidget : MiSelectWidget {
        public MiPxWidget(string label, string propName, Dictionary<string, string> values) : base(label, propName, values) {
        }
        protected override string WidgetValue {
            get {
                string v = _sel.GetValue();
                // For example "3" gives "3px", while "0" gives "remove".
                return Number.ParseInt(v) == 0 ? "remove" : v + "px";
            }
            set {
                // Strips units so "4px" matches the option "4"; a value with no number selects "0".
                double v = Number.ParseInt(value);
                value = Number.IsNaN(v) ? null : v.ToString();
                _sel.Value(value ?? "0");
            }
        }
    }
}
