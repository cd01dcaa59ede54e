/*
 * A numbered-cell picker for font size that writes sizes with a pt suffix and highlights the cell
 * nearest the live size.
 */
using System;
using System.Runtime.CompilerServices;
using jQueryApi;
using Minions.Classes;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiFontSizeWidget : MiEnumWidget {
        public MiFontSizeWidget(string label, string propName, int st, int en) : base(label, propName, st, en) {
            // Reads the focused item here, so a focused item must exist when the widget is built.
            SetUnits("autoPt");
        }
        protected override string WidgetValue {
            get {
                return Target.GetHtml();
            }
            set {
                double size = Number.ParseDouble(value);
                // Rounds to the nearest cell, so "14.6" gives 15. A value that is not a number
                // gives 0.
                size = Math.Round(Number.IsNaN(size) ? 0 : size);
                jQuery.Select(".MiEPBorderSelect", Element)
                    .RemoveClass("MiEPBorderSelect");
                Element.Find("div[title='" + size + "']")
                    .AddClass("MiEPBorderSelect");
            }
        }
        protected override string LiveValue {
            get {
                return Minion.PtStr(base.LiveValue);
            }
            set {
                // The clicked cell's number, such as "16", is written as "16pt".
                base.LiveValue = value + "pt";
            }
        }
    }
}
