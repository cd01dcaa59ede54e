/*
 * Sets the border width from a row of numbered pixel cells and keeps the border style and color
 * consistent with it. Zero hides the border and any other width makes it visible. After writing,
 * it refreshes the widget labelled style.
 */
using Nsb.Classes;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiBorderWidthWidget : MiEnumWidget {
        public MiBorderWidthWidget(string label, string propName, int st, int en) : base(label, propName, st, en) {
        }

        protected override string LiveValue {
            get {
                return base.LiveValue;
            }
            set {
                string sty = this.GetLive("border-style", "solid");
                // A "none" style would hide a nonzero width, so it is treated as solid.
                sty = (sty == "none") ? "solid" : sty;
                string col = this.GetLive("border-color", MiProperty.DefaultCss["border-color"]);
                this.SetLive("border-style", Number.ParseInt(value) == 0 ? "none" : sty);
                this.SetLive("border-color", col);
                base.LiveValue = value;
                TriggerUpdate("style");
            }
        }

        public override MiProperty Initialize(MiPropPage page) {
            // Set before the base call, which keeps units that are already set and then reads the
            // live value.
            Units = "px";
            base.Initialize(page);
            return this;
        }
    }
}
