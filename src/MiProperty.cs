/*
 * Base class for property editor widgets that read and write CSS on the focused item through evo
 * messages. A subclass builds its controls, overrides WidgetValue to read and show the control's
 * value, and may override LiveValue to convert units. Initialize binds the widget to its page and
 * syncs it once from the live CSS. After that, each click or change runs ClickEv, which copies the
 * control's value into LiveValue; the setter writes it to the item, reads it back into the control
 * and queues a save. Initialize must run first, because QueSave and TriggerUpdate use the page it
 * sets.
 */
using jQueryApi;
using Nsb.Classes;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiProperty : Cluster {
        protected readonly string PropName;
        protected readonly string Label;
        protected string DefaultValue;
        protected jQueryEvent Event;

        [AlternateSignature]
        protected virtual string GetLive(string propName) => GetLive(propName, null);

        /// <summary>
        /// Reads a CSS value from the focused item through its getter evo. It falls back to
        /// defaultValue when the response is not a string.
        /// </summary>
        protected virtual string GetLive(string propName, string defaultValue) {
            // v is returned after Fire, so only a response delivered during Fire replaces the
            // default.
            string v = defaultValue;
            new Evo()
                .SetValue(propName, null)
                .Evoke(MinionEdit.ActiveFocus.GetCssEvo)
                .Response(delegate (Evo evo) {
                    v = evo.Value as string ?? v;
                })
                .Fire();
            return v;
        }
        protected virtual double GetScale() {
            // Stays 1.0 unless a response arrives during Fire.
            double scale = 1.0;
            new Evo()
                .Evoke(MinionEdit.ActiveFocus.GetScaleEvo)
                .Response(delegate (Evo evo) {
                    scale = (double)evo.Value;
                })
                .Fire();
            return scale;
        }

        [AlternateSignature]
        protected virtual void SetLive(string propName, Dictionary value) {
            new Evo()
                .SetValue(propName, value)
                .Evoke(MinionEdit.ActiveFocus.SetCssEvo)
                .Fire();
            QueSave();
        }

        protected virtual void SetLive(string propName, string value) {
            new Evo()
                .SetValue(propName, value)
                .Evoke(MinionEdit.ActiveFocus.SetCssEvo)
                .Fire();
            QueSave();
        }
        protected jQueryObject Target;
        protected string Units;
        const string PropertyCss = @"
.MiProperty {
    position: relative;
    display: block;
}
        ";
        public static Dictionary<string, string> DefaultCss = new Dictionary("border-color", "rgba(0,0,0,1)");
        static MiProperty() {
            DomElement.AddStyle(PropertyCss);
        }
        protected MiProperty(string label, string propName) {
            Label = label;
            PropName = propName;
            Element = jQuery.FromHtml("<div class='MiProperty'/>");
        }
        protected virtual string WidgetValue {
            get {
                // Subclasses must override the getter. The setter here does nothing.
                throw new Exception("Must be overriden");
            }
            set {
            }
        }

        protected virtual string LiveValue {
            get {
                // Returns an empty string when no response arrives during Fire. A response also
                // updates the control.
                string tmpValue = "";
                new Evo()
                    .SetValue(PropName, null)
                    .Evoke(MinionEdit.ActiveFocus.GetCssEvo)
                    .Response(delegate(Evo evo) {
                        WidgetValue = tmpValue = (string)evo.Value;
                    })
                    .Fire();
                return tmpValue;
            }
            set {
                new Evo()
                    .SetValue(PropName, value)
                    .Evoke(MinionEdit.ActiveFocus.SetCssEvo)
                    .Fire();
                // Reading back shows the value the item actually kept, not the value that was
                // sent.
                WidgetValue =  LiveValue;
                QueSave();
            }
        }
        MiPropPage _page;
        public virtual MiProperty Initialize(MiPropPage page) {
            _page = page;
            Element.AppendTo(_page.Element);
            // Units set before Initialize take precedence over the page's units.
            Units = Units ?? page.Units;
            // Registering by label lets sibling widgets reach this one through TriggerUpdate.
            page.AddProp(Label, this);
            EndBuild();
            return this;
        }

        private void EndBuild() {
            // The read is done for its effect of syncing the control with the live CSS.
            string v = LiveValue;
        }

        public MiProperty SetDefault(string defaultValue) {
            DefaultValue = defaultValue;
            return this;
        }

        public MiProperty SetUnits(string units) {
            switch (units) {
                case "autoPt":
                    // "autoPt" picks percent for relative items and points otherwise, using the
                    // item focused at call time.
                    Units = MinionEdit.ActiveFocus.Data.relative ? "%" : "pt"; 
                    break;
                default:
                    Units = units;
                    break;
            }
            return this;
        }
        protected void ClickEv(jQueryEvent e) {
            Event = e;
            Target = jQuery.FromElement(e.Target);
            // The control's value reaches the item through the LiveValue setter.
            LiveValue = WidgetValue;
        }

        #region AlphaValues

        static int[] _opacityList;
        static int[] OpacityList {
            get {
                if (_opacityList == null) {
                    // Built lazily once and shared, holding the values 0 to 100.
                    _opacityList = new int[101];
                    for (int i = 0; i < 101; i++) {
                        _opacityList[i] = i;
                    }
                }
                return _opacityList;
            }
        }
        static Dictionary<string, string> _alphaValues;
        public static Dictionary<string, string> AlphaValues {
            get {
                if (_alphaValues == null) {
                    _alphaValues = new Dictionary();
                    foreach (int i in OpacityList) {
                        // Maps each percent label to its fraction in ascending order, so "25" maps
                        // to "0.25".
                        _alphaValues[i.ToString()] = (i / 100.0).ToString();
                    }
                }
                return _alphaValues;
            }
        }

        #endregion

        protected static jQueryObject ColorPickerTable(string label) {
            string p = "";
            // A header with the label and two swatches titled none and transparent, followed by
            // the shared color grid. The titles become the picked values.
            p += "<div class='MiColorPicker'>";
            p += "<div>" + label + " ";
            p += "<span class='Transparent' title='none'>x</span>";
            p += "<span class='Transparent' title='transparent'>&#9744;</span>";
            p += "</div>";
            p += MiColorPicker.Html;
            p += "</div>";
            return jQuery.FromHtml(p).CSS(new Dictionary("width", 112));
        }
        public static Dictionary<string, string> DictOf(int st, int en) {
            Dictionary<string, string> d = new Dictionary();
            for (int i = st; i <= en; i++) {
                // For example DictOf(1, 3) maps "1", "2" and "3" to themselves.
                d[i.ToString()] = i.ToString();
            }
            return d;
        }

        public void TriggerUpdate(string label) {
            // The lookup by label ignores case, and nothing happens when it yields null.
            MiProperty p = _page.GetProp(label);
            if (p != null) p.Update();
        }

        public void Update() {
            // Pulls the live value into the control.
            WidgetValue = LiveValue;
        }

        protected void QueSave() {
            _page.QueSave();
        }
    }
}
