using System;
using System.Runtime.CompilerServices;
using jQueryApi;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiFontSizeWidget : MiEnumWidget {
        public MiFontSizeWidget(string label, string propName, int st, int en) : base(label, propName, st, en) {
            SetUnits("autoPt");
        }
        protected override string WidgetValue {
            get {
                // No units are added here; the LiveValue setter appends "pt".
                return Target.GetHtml();
            }
            set {
                double dd = Number.ParseDouble(value);
                double ddd = Number.IsNaN(dd) ? 0 : dd;
                dd = Math.Round(ddd);
                jQuery.Select(".MiEPBorderSelect", Element)
                    .RemoveClass("MiEPBorderSelect");
                Element.Find("div[title='" + dd + "']")
                    .AddClass("MiEPBorderSelect");
            }
        }
        protected override string LiveValue {
            get {
                // The live size passes through Minion.PtStr before it reaches the widget.
                return global::Minions.Classes.Minion.PtStr(base.LiveValue);
            }
            set {
                base.LiveValue = value + "pt";
            }
        }
    }
}
