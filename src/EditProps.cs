/*
 * Opens a text-area dialog for editing a minion's properties as JSON and parses the edited text
 * back into an object. EditDAw stores the incoming object, opens the dialog through the Await
 * chain, and then calls FullEv so the box holds the whole pretty-printed object. Verify and
 * Complete both pass the text through RePkg. Destroy removes the help overlay and the body F1
 * handler when the dialog ends. The help overlay opens from F1 or the [help] link and loads its
 * text asynchronously.
 */
using System;
using System.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Html;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using Uri = Nsb.Classes.Uri;
using MinionApi;
using MinionApi.Css;
using Awaiter;

namespace MinionsEdit.Classes {

    [IgnoreNamespace, PreserveName, PreserveCase]
    public class EditProps : Ask {

        public void EditDAw(Await awp, dynamic cssD) {

            // The untouched input is kept so that FullEv can show the whole object, not only its
            // css part.
            _src = cssD; // for 'full' mode

            // If the input has a css member, only that member is edited in the short form;
            // otherwise the input itself is used.
            cssD = cssD?.css ?? cssD;

            const short width = 340;
            const short height = 380;

            var k = cssD ?? Rx.Literal("{}");

            var customSize = new Dictionary {
                {"width",width.ToPx()},
                {"height",height.ToPx()},
            };

            // Builds the short form: the outer braces, the line breaks next to them and every tab
            // are stripped, leaving one bare property per line.
            var txt = Rx.PrettyJson((object)k, "\t")
                .ReplaceRegex(@"/^{[\r\n]*|[\r\n]*}$|\t/g", "")
                ;


            awp.TextAreaAw(new Dictionary {
                {"Msg","Edit minion properties"},
                {"Value",txt},
                {"Css",customSize},
                {"Attr",new Dictionary{{"wrap","off"}}},
                {"Customize",(Action)this.CustomStuff},
                {"Verify",new ActionB(result=>{
                    // RePkg is used here only to check the text; a parse error jumps to the catch,
                    // and returning false keeps the dialog open.
                    try {
						RePkg(result);
						// On success the help overlay and the body key handler are removed before
						// the dialog closes.
						this.Destroy();
                        return true;
                    } catch(Exception x) {
                        Script.Alert("Invalid css : "+x);
                        return false;
                    }
                })},
                // back result normally async
                {"Complete",new ActionO(result=>{
                    // The parsed object becomes the awaited result.
                    return this.RePkg(result);
                })},
                {"Finally",(Action)this.Destroy},
            });

            // Runs right after the dialog is built, so the short-form text is replaced at once by
            // the full JSON and _full is set to true.
            FullEv(null);
        }

		/// <summary>
		/// In short mode, lines without a trailing comma get one, and the text is wrapped in
		/// braces. For example, "a": 1 and "b": 2 on two lines become "a": 1, then "b": 2. That is
		/// then parsed as {"a": 1, "b": 2}. In full mode only trailing commas and whitespace are
		/// tidied.
		/// </summary>
		object RePkg(string txt) {
            if (_full==false)
                txt = txt.ReplaceRegex(@"/([^,])\s*?\n/g", "$1,\n");
            txt = txt.ReplaceRegex(@"/[,\s]+?\n/g", ",\n");
            // Removes the comma left after the last property, which JSON does not allow.
            txt = txt.ReplaceRegex(@"/[,\s]+$/g", "");
            if (_full)
                return Json.Parse(txt);
            return Json.Parse("{"+txt+"}");
		}

        void CustomStuff() {

            // The old namespaced handler is unbound first, so opening the dialog again does not
            // stack handlers. A mousedown outside the dialog acts as Cancel.
            Cluster.HiderElement.Unbind("mousedown.swallowed").Bind("mousedown.swallowed",
                (e) => {
                    CancelBtn.Click();
                });

            jQuery.FromObject(Document.Body)
                .Bind("keydown.EditCssExamples", (e) => {
                    // Key code 112 is F1; the handler stays on the body until Destroy unbinds it.
                    if (e.Which == 112) // F1
                        ExamplesEv(e);
                });

            jQuery.FromHtml("<span/>").AppendTo(Element)
                .CSS(new Dictionary {
                    {"position","absolute"},
                    {"top",15},
                    {"right",15},
                    {"cursor","pointer"},
                    {"color","blue"},
                })
                .Html("[help]")
                .Click(ExamplesEv)
                ;
        }

		// Old json vs. complete Minions props.
		dynamic _src;
		/// <summary>
		/// False for the short css-only text and true once FullEv has put in the whole object;
		/// RePkg reads it to choose its parsing.
		/// </summary>
		bool _full;
		void FullEv(jQueryEvent e) {
            _full = true;
            jQuery.Select(".Content", Element).Value(Rx.PrettyJson(_src ?? Rx.Literal("{}")));
		}

        void ExamplesEv(jQueryEvent e) {

            // Cancelling the event stops the browser's own F1 action.
            DomElement.CancelEvent(e);

            const short width = 500;
            const short height = 600;
            var hlpId = "EditCssHelpTxt";

            // The overlay is placed over the top centre of the dialog; Escape inside it closes
            // only the overlay.
            var hoverhlp = jQuery.FromHtml("<div id='EditCssExamples' class='AboveHider Corners20'/>")
                .InsertAfter(base.Element)
                .CSS(new Dictionary {
                    { "position", "absolute" },
                    { "width", width },
                    { "height", height },
                    {"border","5px solid green"},
                    {"background","#FFC"},
                })
                .Bind("keydown", (keyEvent) => {
                    if (keyEvent.Which == (int)Key.Escape)
                        CloseHelpEv(keyEvent);
                })
                .Plugin<Jewl>().Position(new Dictionary {
                    {"my","top center"},
                    {"at","top center"},
                    {"of",base.Element},
                })
                ;

			jQuery.FromHtml("<span/>").AppendTo(hoverhlp)
                .CSS(new Dictionary {
                    {"position","absolute"},
                    {"top",12},
                    {"right",10},
                    {"cursor","pointer"},
                    {"color","blue"},
                })
                .Html("close")
                .Click(CloseHelpEv);

            jQuery.FromHtml("<textarea id='"+hlpId+"'/>").AppendTo(hoverhlp)
                .CSS(new Dictionary {
                    { "position", "absolute" },
                    { "top", 34 }, { "right", 8 }, { "bottom", 10 }, { "left", 8 },
                    { "color", "black" },
                    { "border", "none" },
                    { "padding", "3px 5px" },
                });

            // Applies the Keys filtering to key events inside the overlay.
            Keys.FilterAll(hoverhlp);

            // The help text loads asynchronously. On a load error the chain is aborted and the
            // text area stays empty.
            new Await()
                .LoadText("EditCssHelp", Uri.Scripts("Data/EditCssHelp.txt"))
                .HandleDl("Blob Load Error", Await.AbortAw)
                .AddDx((a)=>{
                    jQuery.Select("#"+hlpId).Value((string)Await.Files["EditCssHelp"]).Focus();
                })
                .Commit();

        }

		void CloseHelpEv(jQueryEvent e) {
			
			// A null event means the call came from Destroy, so there is no event to cancel.
			if (e!=null)
				DomElement.CancelEvent(e);

            jQuery.Select("#EditCssExamples").Remove();

			// restore the focus to the main edit box
            jQuery.Select(".Content",Element).Focus();
		}

		void Destroy() {

			CloseHelpEv(null);

            jQuery.FromObject(Document.Body).Unbind("keydown.EditCssExamples");
		}
	}
}
