/*
 * Shows and sets border-radius as a whole pixel count from a select. It writes the prefixed and
 * standard radius properties together, so each rendering engine gets the same value.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using jQueryApi;
using Nsb.Classes;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiBorderRadius : MiSelectWidget {
        public MiBorderRadius(string label, Dictionary<string, string> values) : base(label, "border-radius", values) {
        }
        protected override string LiveValue {
            get {
                // ParseInt drops the unit, so "6px" reads as 6.
                double x = Number.ParseInt(base.GetLive("border-radius", "0"));
                Inform.Debug("MiBorderRadius v={0}, scale={1}", x, GetScale());
                WidgetValue = x.ToString();
                return x.ToString();
            }
            set {
                // An input of "8" or "8px" becomes "8px".
                value = Number.ParseInt(value) + "px";
                Dictionary d = new Dictionary(
                    "-moz-border-radius", value,
                    "-webkit-border-radius", value,
                    "border-radius", value
                );
                SetLive("all", d);
                // Reading back refreshes the select from what the item actually holds.
                WidgetValue = LiveValue;
            }
        }
    }
}
