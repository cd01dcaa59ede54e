/*
 * Creates new items on a canvas from JSON templates. Each template gets a fresh id and is pasted
 * into the target through an awaiter chain. Once pasted, the item is centered in its parent, its
 * position is stored back into its data, and the item is saved. The static event handlers target
 * the primary canvas editor, and both item kinds do nothing when that editor is null.
 */
using jQueryApi;
using Awaiter;
using Nsb.Classes;
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiNewItem {
        readonly MinionEdit _whereTo;

        public MiNewItem(MinionEdit whereTo) {
            _whereTo = whereTo;
        }

        public void AddItem(string data) {
            MinionPaste mc = new MinionPaste(_whereTo);
            // The continuation added by AddDx receives the paste result once PasteAw completes.
            new Await().AddAw(mc.PasteAw, data).AddDx(delegate (Await aw) {
                MinionEdit mm = aw.Result as MinionEdit;
                // Built before centering, so its size ratios come from the item as first pasted.
                MiModifier mi = new MiModifier(mm);
                mm.CenterInParent();
                // Must follow CenterInParent so that the stored position is the centered one. For
                // relative items the position is scaled by the ratios.
                mi.SnagLivePosition();
                mm.SaveAsync();
            }).Commit();
        }

        /// <summary>
        /// Bound to a DOM event. The event argument itself is not used.
        /// </summary>
        public static void AddTextItemEv(jQueryEvent e) {
            new MiNewItem(MiCanvasEdit.PrimaryCanvasEdit).AddTextItem();
        }

        public void AddTextItem() {
            if (MiCanvasEdit.PrimaryCanvasEdit != null) {
                // Text item template: fixed font, text color, one-pixel border and padding,
                // relative layout and sample text. The id is spliced in from Formulas.NewId, so
                // each call produces a distinct item.
                string data = "{\r\n\t                    \"id\": \"" + Formulas.NewId + "\",\r\n\t                    \"css\": {\r\n\t\t                    \"font-family\": \"Calibri\",\r\n\t\t                    \"font-size\": \"14pt\",\r\n\t\t                    \"color\": \"rgb(255, 204, 0)\",\r\n\t\t                    \"border-style\": \"solid\",\r\n\t\t                    \"border-color\": \"rgba(0,0,0,1)\",\r\n\t\t                    \"border-width\": \"1px\",\r\n                            \"padding-top\": \"1px\",\r\n                            \"padding-left\": \"1px\",\r\n                            \"padding-right\": \"1px\",\r\n                            \"padding-bottom\": \"1px\"\r\n\t                    },\r\n                        \"scale\": 0.5,\n\t                    \"dim\": {\r\n\t\t                    \"width\": 150,\r\n\t\t                    \"height\": 14\r\n\t                    },\r\n\t                    \"pos\": {\r\n\t\t                    \"top\": 112.5,\r\n\t\t                    \"left\": 20\r\n\t                    },\r\n\t                    \"relative\": true,\r\n                        \"hasFont\": true,\r\n\t                    \"html\": \"<div><div class=\\\"GigC\\\">new text</div></div>\",\r\n\t                    \"hasHeight\": true,\r\n\t                    \"type\": \"TextItem\",\r\n\t                    \"classNames\": \"TextItem\",\r\n\t                    \"floated\": false,\r\n\t                    \"embedded\": false,\r\n\t                    \"tilt\": 0,\r\n                        \"absoluteParentWidth\": 200,\n                        \"absoluteParentHeight\": 267.27\n                    }";
                AddItem(data);
            }
        }

        public static void AddButtonEv(jQueryEvent e) {
            new MiNewItem(MiCanvasEdit.PrimaryCanvasEdit).AddButton();
        }
        public void AddButton() {
            // Button template with absolute layout and no font flag. It is built before the canvas
            // check, unlike the text item's template.
            string data = "{\r\n\t                    \"id\": \"" + Formulas.NewId + "\",\r\n\t                    \"css\": {\r\n\t\t                    \"font-family\": \"Calibri\",\r\n\t\t                    \"font-size\": \"16pt\"\r\n\t                    },\r\n                        \"scale\": 1,\n\t                    \"dim\": {\r\n\t\t                    \"width\": 80,\r\n\t\t                    \"height\": 30\r\n\t                    },\r\n\t                    \"pos\": {\r\n\t\t                    \"top\": 112.5,\r\n\t\t                    \"left\": 20\r\n\t                    },\r\n\t                    \"relative\": false,\r\n                        \"hasFont\": false,\r\n\t                    \"html\": \"<div><button class='GigC'>button</button></div>\",\r\n\t                    \"hasHeight\": true,\r\n\t                    \"type\": \"Button\",\r\n\t                    \"classNames\": \"Button\",\r\n                        \"absoluteParentWidth\": 320,\n                        \"absoluteParentHeight\": 480\n                    }";
            if (MiCanvasEdit.PrimaryCanvasEdit != null)
                AddItem(data);
        }
    }
}
