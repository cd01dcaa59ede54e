/*
 * Supplies CSS and markup for a 27-cell colour grid: each red level (0, 128 or 255) gets a row of
 * nine green-blue mixes, and each cell's title and background are its rgb() text.
 */
using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
	/// <summary>The colour cells of the property panel's pickers; each cell's title is its colour.</summary>
	[IgnoreNamespace]
	public static class MiColorPicker {
		public const string PickerCss = @"
.MiColorPicker table {
    border-collapse: collapse;
}
.MiColorPicker td {
    width: 10px;
    height: 10px;
    padding: 0;
    cursor: default;
}
        ";

		public static string Html {
			get {
				int[] levels = { 0, 128, 255 };
				string p = "<table>";
				// Rows follow red; within a row blue changes fastest, so the first row's second
				// cell is rgb(0, 0, 128).
				foreach (int r in levels) {
					p += "<tr>";
					foreach (int g in levels)
						foreach (int b in levels) {
							string c = "rgb(" + r + ", " + g + ", " + b + ")";
							p += "<td title='" + c + "' style='background-color: " + c + "'></td>";
						}
					p += "</tr>";
				}
				return p + "</table>";
			}
		}
	}
}
