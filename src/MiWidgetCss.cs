/*
 * Holds the styles for color pickers, numbered-cell rows with their hover and selected borders,
 * and select rows. It adds them to the document once, when the class is first used.
 */
using Nsb.Classes;

namespace MinionsEdit.Classes {
    class MiWidgetCss {
        const string WidgetCss = @"
.MiColorPicker {
    display: inline-block;
    margin: 0 3px;
    vertical-align: top;
}
.MiEPEnum {
    clear: both;
    position: relative;
    display: block;
}
.MiEPEnum div {
    display: inline-block;
    padding: 0 1px;
    border: 1px solid transparent;
    vertical-align: top;
}
.MiEPEnum div:hover {
    padding: 0 1px;
    border: 1px solid green;
    cursor: default;
}
.MiEPEnum div.MiEPBorderSelect {
    border: 1px solid #FFD700;
}
.MiEPSelect {
    clear: both;
    position: relative;
    display: block;
}
        ";
        static MiWidgetCss() {
            DomElement.AddStyle(WidgetCss);
        }
    }
}
