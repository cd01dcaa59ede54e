/*
 * Sets the border style like any other select property, then refreshes the widget labelled
 * BorderWidth on the same page so it shows the width that now applies.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiBorderStyleWidget : MiSelectWidget {
        public MiBorderStyleWidget(string label, string propName, Dictionary<string, string> values) : base(label, propName, values) {
        }

        protected override string LiveValue {
            get {
                return base.LiveValue;
            }
            set {
                base.LiveValue = value;
                TriggerUpdate("BorderWidth");
            }
        }
    }
}
