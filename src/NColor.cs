/*
 * Holds one color as integer red, green and blue plus a fractional alpha, and formats it as rgb()
 * or rgba() text. Parse fills the channels from rgb() or rgba() text, or from hex text of 3, 4, 6
 * or 8 digits. The single-channel setters return the instance so calls can be chained, as in
 * Parse(x).A(0.5).ToRgba().
 */
using System;
using System.Runtime.CompilerServices;
using Nsb.Classes;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class NColor {
        public int Blue, Green, Red;
        /// <summary>
        /// Defaults to opaque.
        /// </summary>
        public double Alpha = 1;
        public string ToRgba() {
            return string.Format("rgba({0}, {1}, {2}, {3})", Red, Green, Blue, Alpha);
        }
        public string ToRgb() {
            return string.Format("rgb({0}, {1}, {2})", Red, Green, Blue);
        }
        public NColor R(int c) {
            Red = c;
            return this;
        }
        public NColor G(int c) {
            Green = c;
            return this;
        }
        public NColor B(int c) {
            Blue = c;
            return this;
        }
        public NColor A(double a) {
            Alpha = a;
            return this;
        }

        static string[] Capture(string c, RegularExpression re, string groups) {
            if (!re.Test(c)) {
                throw new Exception("Unrecognized color format");
            }
            // Replaces the matched text with an array literal built from the groups, such as
            // "['255','0','0','1']", and evaluates it to get the parts.
            return (string[])Script.Eval(c.ReplaceRegex(re, groups));
        }

        public NColor Parse(string c) {
            c = c.Trim();
            // Opaque black is used when the text matches no branch or a match fails.
            string[] v = new string[] { "0", "0", "0", "1" };
            try {
                if (c.IndexOf("rgba") == 0) {
                    v = Capture(c, (RegularExpression)Script.Literal("/^rgba\\((\\d+),\\s*(\\d+),\\s*(\\d+),\\s*([.\\d]+)\\)$/"), "['$1','$2','$3','$4']");
                } else if (c.IndexOf("rgb") == 0) {
                    v = Capture(c, (RegularExpression)Script.Literal("/^rgb\\((\\d+),\\s*(\\d+),\\s*(\\d+)\\)$/"), "['$1','$2','$3','1']");
                } else if (c.IndexOf("#") == 0) {
                    if (c.Length == 7) {
                        v = Capture(c, (RegularExpression)Script.Literal("/^#([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])$/i"), "['$1','$2','$3','1']");
                    } else if (c.Length == 4) {
                        // Each digit is doubled, so "#0a3" reads as 00, aa and 33, giving 0, 170
                        // and 51.
                        v = Capture(c, (RegularExpression)Script.Literal("/^#([\\dA-F])([\\dA-F])([\\dA-F])$/i"), "['$1$1','$2$2','$3$3','1']");
                    } else if (c.Length == 9) { // RGBA 
                        // Eight digits are read alpha first: "#80FF0000" gives red 255 and alpha
                        // 128/255, cut to "0.50".
                        v = Capture(c, (RegularExpression)Script.Literal("/^#([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])([\\dA-F][\\dA-F])$/i"), "['$2','$3','$4','$1']");
                        v[3] = (Number.ParseInt(v[3], 16) / 255).ToString().Substr(0, 4);
                    } else if (c.Length == 5) {
                        v = Capture(c, (RegularExpression)Script.Literal("/^#([\\dA-F])([\\dA-F])([\\dA-F])([\\dA-F])$/i"), "['$2$2','$3$3','$4$4','$1$1']");
                        v[3] = (Number.ParseInt(v[3], 16) / 255).ToString().Substr(0, 4);
                    }
                }
            }
            catch (Exception e) {
                // Failures are logged, and parsing continues with the defaults.
                Inform.Debug("Failed to convert color {0} : {1}", c, e);
            }
            // Hex text parses the channels in base 16 and all other text in base 10. The alpha
            // part is decimal in every branch.
            int radix = (c.Substr(0,1) == "#") ? 16 : 10;
            Red = (int)Number.ParseInt(v[0], radix);
            Green = (int)Number.ParseInt(v[1], radix);
            Blue = (int)Number.ParseInt(v[2], radix);
            Alpha = Number.ParseDouble(v[3]);
            return this;
        }
    }
}
