/*
 * Presents a range of integers as clickable cells, each titled with its number, and highlights the
 * cell that matches the live value.
 */
using jQueryApi;
using System;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiEnumWidget : MiProperty {
        public MiEnumWidget(string label, string propName, int st, int en) : base(label, propName) {
            Element.AddClass("MiEPEnum");
            // Both ends are included. When st is greater than en, no cells are made.
            for (int i = st; i <= en; i++) {
                jQuery.FromHtml("<div/>")
                    .AppendTo(Element)
                    .Attribute("title", i.ToString())
                    .Html(i.ToString())
                    .Click(ClickEv);
            }
        }
        protected override string WidgetValue {
            get {
                // The clicked cell's text plus Units, so "4" and "px" give "4px".
                return Target.GetHtml() + Units;
            }
            set {
                double v = Number.ParseInt(value);
                // ParseInt drops units, so "4px" highlights the cell titled 4. A value with no
                // number highlights 0, and a title with no cell leaves nothing highlighted.
                string title = Number.IsNaN(v) ? "0" : v.ToString();
                jQuery.Select(".MiEPBorderSelect", Element)
                    .RemoveClass("MiEPBorderSelect");
                Element.Find("div[title='" + title + "']")
                    .AddClass("MiEPBorderSelect");
            }
        }
    }
}
