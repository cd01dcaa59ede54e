/*
 * Edits a color property through a clickable color table, with an opacity select attached for the
 * same property. Picking a color keeps the current alpha, so color and opacity change
 * independently.
 */
using jQueryApi;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiColorWidget : MiProperty {
        public MiColorWidget(string label, string propName) : base(label, propName) {
            Element
                .Append(ColorPickerTable(label)
                    .AddClass("MiEPProp")
                    .Click(ClickEv)
                );
        }
        protected override string WidgetValue {
            get {
                jQueryObject e = jQuery.FromElement(Event.Target);
                string v = e.GetAttribute("title");
                // The swatch titled none maps to "remove". Any other title, such as "transparent"
                // or a color, passes through unchanged.
                return (v == "none") ? "remove" : v;
            }
        }
        protected override string LiveValue {
            get {
                return base.LiveValue;
            }
            set {
                double alpha = new NColor().Parse(base.LiveValue ?? "rgba(0,0,0,1)").Alpha;
                // For example a live "rgba(10,20,30,0.4)" and a pick of "#ff0000" give "rgba(255,
                // 0, 0, 0.4)". The values "remove" and "transparent" are sent as they are.
                base.LiveValue = value == "remove" || value == "transparent" ? value : new NColor().Parse(value).A(alpha).ToRgba();
            }
        }
        public override MiProperty Initialize(MiPropPage page) {
            base.Initialize(page);
            Element.Append(new MiAlphaWidget("Opacity", PropName)
                .SetDefault("1")
                .Initialize(page)
                .Element
                );
            return this;
        }
    }
}
