using System;
using System.Collections.Generic;
using jQueryApi;

namespace Sytenex.Classes {
	/// <summary>
	/// Snapping, as a jQuery plugin: SnapCollect gathers the edges of the other boxes, then SnapPos and
	/// SnapDim pull a moving box's edges onto those within reach. The tilt helpers size a tilted box.
	/// </summary>
	public class SnapTo : jQueryObject {
		const double Reach = 8;
		static readonly List<double> Xs = new List<double>();
		static readonly List<double> Ys = new List<double>();

		public void SnapCollect(string selector) {
			SnapDump();
			jQuery.Select(selector).Each((i, el) => {
				var box = jQuery.FromElement(el);
				if (!box.Is(":visible"))
					return;
				var at = box.GetOffset();
				Xs.Add(at.Left);
				Xs.Add(at.Left + box.GetOuterWidth());
				Ys.Add(at.Top);
				Ys.Add(at.Top + box.GetOuterHeight());
			});
		}

		/// <summary>How far the nearest edge within reach is from any of the points, or 0.</summary>
		static double Pull(List<double> edges, double reach, params double[] points) {
			double best = 0, bestDistance = reach + 1;
			foreach (var p in points)
				foreach (var edge in edges)
					if (Math.Abs(edge - p) <= reach && Math.Abs(edge - p) < bestDistance) {
						bestDistance = Math.Abs(edge - p);
						best = edge - p;
					}
			return best;
		}

		/// <summary>The box's left and top, moved so that an edge lies on a collected one.</summary>
		public double[] SnapPos(double left, double top, double width, double height) {
			return new[] { left + Pull(Xs, Reach, left, left + width), top + Pull(Ys, Reach, top, top + height) };
		}

		/// <summary>The box's right and bottom, moved onto a collected edge within reach (and not past half the box).</summary>
		public double[] SnapDim(double right, double bottom, double reachX, double reachY) {
			return new[] { right + Pull(Xs, Math.Min(Reach, reachX), right), bottom + Pull(Ys, Math.Min(Reach, reachY), bottom) };
		}

		public double SnapToTilt(int tilt) {
			return Math.Round(tilt / 15.0) * 15;
		}

		public double SnapToTiltW(double tilt, double width, double height) {
			var a = tilt * Math.PI / 180;
			return Math.Abs(width * Math.Cos(a)) + Math.Abs(height * Math.Sin(a));
		}

		public double SnapToTiltH(double tilt, double width, double height) {
			var a = tilt * Math.PI / 180;
			return Math.Abs(width * Math.Sin(a)) + Math.Abs(height * Math.Cos(a));
		}

		public void SnapDump() {
			Xs.Clear();
			Ys.Clear();
		}
	}
}
