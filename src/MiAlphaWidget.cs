/*
 * Edits only the alpha channel of a color property with a select labelled 0 to 100, whose option
 * values are the fractions from AlphaValues. Reading parses the live color and selects its alpha.
 * Writing rebuilds the color with the chosen alpha and keeps red, green and blue.
 */
using System.Runtime.CompilerServices;
using jQueryApi;
using Nsb.Classes;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiAlphaWidget : MiSelectWidget {
        string _color;
        public MiAlphaWidget(string label, string propName) : base(label, propName, AlphaValues) {
            // Adds a percent sign after the select, since the option labels run from 0 to 100.
            jQuery.Select("select", Element).After("%&nbsp;");
        }
        protected override string LiveValue {
            get {
                _color = GetLive(PropName, "rgba(0,0,0,1)");
                // For example "rgba(0,0,0,0.5)" gives "0.5", which selects the option labelled 50.
                WidgetValue = new NColor().Parse(_color).Alpha.ToString();
                return WidgetValue;
            }
            set {
                _color = GetLive(PropName, "rgba(0,0,0,1)");
                _color = new NColor().Parse(_color).A(Number.ParseDouble(WidgetValue)).ToRgba();
                new Evo()
                    .SetValue(PropName, _color)
                    .Evoke(MinionEdit.ActiveFocus.SetCssEvo)
                    .Response(delegate(Evo evo) {
                        WidgetValue = new NColor().Parse((string)evo.Value).Alpha.ToString();
                    })
                    .Fire();
                QueSave();
            }
        }
    }
}
