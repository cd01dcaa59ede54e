using System;
using System.Globalization;
using System.Html;
using System.Serialization;
using jQueryApi;
using Nsb.Classes;

namespace Minions.Classes {
	/// <summary>A point on the page; top and left in the JSON.</summary>
	public class Pos : Record {
		public Pos() {
			Top = 0;
			Left = 0;
		}

		public double Top { get { return Num("top"); } set { Set("top", value); } }
		public double Left { get { return Num("left"); } set { Set("left", value); } }

		public static Pos Clone(Pos p) {
			return new Pos { Top = p.Top, Left = p.Left };
		}

		public static explicit operator Pos(jQueryPosition p) {
			return new Pos { Top = p.Top, Left = p.Left };
		}
	}

	public class Dimension : Record {
		public Dimension() {
			width = 0;
			height = 0;
		}

		public double width { get { return Num("width"); } set { Set("width", value); } }
		public double height { get { return Num("height"); } set { Set("height", value); } }
	}

	/// <summary>
	/// A minion's data. A fixed minion's pos and dim are pixels; a relative one's are pixels at a parent of
	/// absoluteParentWidth by absoluteParentHeight, so it scales with its parent.
	/// </summary>
	public class MinionData : Record {
		public string id { get { return Get<string>("id"); } set { Set("id", value); } }
		public string parentId { get { return Get<string>("parentId"); } set { Set("parentId", value); } }
		public string groupId { get { return Get<string>("groupId"); } set { Set("groupId", value); } }
		public string clusterId { get { return Get<string>("clusterId"); } set { Set("clusterId", value); } }
		public string html { get { return Get<string>("html"); } set { Set("html", value); } }
		public string classNames { get { return Get<string>("classNames"); } }
		public bool relative { get { return Get<object>("relative") is true; } set { Set("relative", value); } }
		public double absoluteParentWidth { get { return Num("absoluteParentWidth"); } set { Set("absoluteParentWidth", value); } }
		public double absoluteParentHeight { get { return Num("absoluteParentHeight"); } set { Set("absoluteParentHeight", value); } }
		public double tilt { get { return Num("tilt"); } }
		public Dictionary css { get { return Get<Dictionary>("css") ?? Set<Dictionary>("css", new Dictionary()); } set { Set("css", value); } }
		public Pos pos { get { return Get<Pos>("pos") ?? Set("pos", new Pos()); } set { Set("pos", value); } }
		public Dimension dim { get { return Get<Dimension>("dim") ?? Set("dim", new Dimension()); } set { Set("dim", value); } }
		public Dictionary<string, MinionData> minions { get { return Get<Dictionary<string, MinionData>>("minions"); } set { Set("minions", value); } }
		public dynamic actions { get { return Get<object>("actions"); } }
	}

	public class MiCanvasData : Record {
		public MinionData minion { get { return Get<MinionData>("minion"); } set { Set("minion", value); } }
	}

	public class MiCanvas {
		public MiCanvasData CanvasData = new MiCanvasData();
	}

	/// <summary>
	/// A box on the page: its data, and its element, a div.Gig with the minion's id, html, css, place and
	/// size, inside its parent's element. The minions of a page form a tree under its top minion.
	/// </summary>
	public class Minion {
		static readonly Dictionary<string, Minion> Registry = new Dictionary<string, Minion>();

		Minion _top;
		MiCanvas _canvas;
		string _partitionKey;
		string _rowKey;
		MinionData _painted;

		public MinionData Data;
		public jQueryObject Element;
		public Minion Parent;
		public Dictionary<string, Minion> Children;
		public bool Editing;
		public bool Unsaved;

		public string Id {
			get { return Data.id; }
		}

		public Minion TopMinion {
			get { return _top ?? this; }
		}

		/// <summary>The page's keys; the minions under the top one share it.</summary>
		public string PartitionKey {
			get { return _partitionKey ?? (TopMinion == this ? null : TopMinion.PartitionKey); }
			set { _partitionKey = value; }
		}

		public string RowKey {
			get { return _rowKey ?? (TopMinion == this ? null : TopMinion.RowKey); }
			set { _rowKey = value; }
		}

		public MiCanvas TheCanvas {
			get { return _canvas ?? (TopMinion == this ? _canvas = new MiCanvas() : TopMinion.TheCanvas); }
			set { _canvas = value; }
		}

		public string Units {
			get { return "px"; }
		}

		public static Minion GetMinionById(string id) {
			return id == null ? null : Registry[id];
		}

		public virtual Minion NewMinion(Minion top) {
			return new Minion().SetTop(top);
		}

		public Minion SetTop(Minion top) {
			_top = top;
			return this;
		}

		public Minion SetData(MinionData data) {
			Data = data;
			Registry[data.id] = this;
			return this;
		}

		public Minion AddTo(Minion parent) {
			Parent = parent;
			_top = _top ?? parent.TopMinion;
			if (parent.Children == null)
				parent.Children = new Dictionary<string, Minion>();
			parent.Children[Id] = this;
			return this;
		}

		public void BecomeCanvas(MiCanvas canvas) {
			TheCanvas = canvas;
			_top = null;
		}

		public virtual Minion Load() {
			return Paint();
		}

		/// <summary>The data with its children's live data, in page order.</summary>
		public MinionData LiveData {
			get {
				if (Children != null) {
					var kids = new Dictionary<string, MinionData>();
					Element.Children(".Gig").Each((i, el) => {
						var m = GetMinionById(el.ID);
						if (m != null && m.Parent == this)
							kids[m.Id] = m.LiveData;
					});
					Data.minions = kids;
				}
				return Data;
			}
		}

		public virtual Minion Paint() {
			if (Element == null)
				Element = jQuery.FromHtml("<div class='Gig'/>").AppendTo(Parent == null ? jQuery.FromElement(Document.Body) : Parent.Element);
			_painted = Data;
			Element.Attribute("id", Id).Attribute("style", "").Html(Data.html ?? "");
			if (Data.classNames != null)
				Element.AddClass(Data.classNames);
			MapCss(Data, Element, Data.css);
			PaintMetrics();
			Children = new Dictionary<string, Minion>();
			if (Data.minions != null)
				foreach (var kv in Data.minions)
					NewMinion(TopMinion).SetData(kv.Value).AddTo(this).Paint();
			if (Editing) {
				if (Parent != null)
					Draggable();
				Droppable();
			}
			return this;
		}

		public virtual void RePaint(Evo evo) {
			if (Data == _painted)
				Data = LiveData;
			Paint();
		}

		/// <summary>Repaints the whole page; with page content as the value, shows that content.</summary>
		public void RePaintCanvas(Evo evo) {
			var top = TopMinion;
			if (evo.Value is string content) {
				var data = ((MiCanvasData[])Json.Parse(content))[0];
				top.TheCanvas.CanvasData = data;
				top.SetData(data.minion);
			}
			top.RePaint(evo);
		}

		double RefWidth {
			get { return Data.absoluteParentWidth > 0 ? Data.absoluteParentWidth : Parent.Element.GetWidth(); }
		}

		double RefHeight {
			get { return Data.absoluteParentHeight > 0 ? Data.absoluteParentHeight : Parent.Element.GetHeight(); }
		}

		static string Pct(double v, double of) {
			return v / of * 100 + "%";
		}

		/// <summary>Places and sizes the element: pixels when fixed, percents of the parent when relative.</summary>
		public void PaintMetrics() {
			var d = Data;
			if (d.relative && Parent != null)
				Element.CSS(new Dictionary(
					"position", "absolute",
					"top", Pct(d.pos.Top, RefHeight),
					"left", Pct(d.pos.Left, RefWidth),
					"width", Pct(d.dim.width, RefWidth),
					"height", Pct(d.dim.height, RefHeight)));
			else
				Element.CSS(new Dictionary(
					"position", "absolute",
					"top", d.pos.Top,
					"left", d.pos.Left,
					"width", d.dim.width,
					"height", d.dim.height));
			Type.SetField(Element[0], "tilt", Number.IsNaN(d.tilt) ? 0 : d.tilt);
		}

		/// <summary>Shown pixels per data unit, across and down.</summary>
		public double[] GetScales() {
			return new[] { Element.GetWidth() / Data.dim.width, Element.GetHeight() / Data.dim.height };
		}

		public Minion ReProportion(double fx, double fy) {
			var d = Data;
			d.pos.Left *= fx;
			d.pos.Top *= fy;
			d.dim.width *= fx;
			d.dim.height *= fy;
			return this;
		}

		/// <summary>Makes the minion relative to the parent, staying where it shows.</summary>
		public Minion ConvertToRelativeMetrics(Minion parent) {
			if (!Data.relative) {
				Data.absoluteParentWidth = parent.Element.GetWidth();
				Data.absoluteParentHeight = parent.Element.GetHeight();
				Data.relative = true;
				PaintMetrics();
			}
			return this;
		}

		/// <summary>Makes the minion fixed in pixels, staying where it shows.</summary>
		public Minion ConvertToFixedMetrics(Minion parent) {
			if (Data.relative) {
				ReProportion(parent.Element.GetWidth() / RefWidth, parent.Element.GetHeight() / RefHeight);
				Data.relative = false;
				PaintMetrics();
			}
			return this;
		}

		/// <summary>Shrinks a fixed minion to fit inside the one given, and moves it inside: where it was when keepPlace, else to the corner.</summary>
		public Minion ResizeFixedMetrics(Minion into, bool keepPlace = true) {
			var d = Data;
			double w = into.Element.GetWidth(), h = into.Element.GetHeight();
			var f = Math.Min(1, Math.Min(w / d.dim.width, h / d.dim.height));
			if (f < 1) {
				d.dim.width *= f;
				d.dim.height *= f;
			}
			d.pos.Left = keepPlace ? Math.Max(0, Math.Min(d.pos.Left, w - d.dim.width)) : 0;
			d.pos.Top = keepPlace ? Math.Max(0, Math.Min(d.pos.Top, h - d.dim.height)) : 0;
			return this;
		}

		/// <summary>The nearest fixed minion at or above this one.</summary>
		public Minion AbsoluteParent() {
			var m = this;
			while (m.Data.relative && m.Parent != null)
				m = m.Parent;
			return m;
		}

		public static void MapCss(MinionData data, jQueryObject el, Dictionary css) {
			if (css != null)
				el.CSS(css);
		}

		/// <summary>A font size in points, as a number: "14pt" reads 14, "16px" reads 12.</summary>
		public static string PtStr(string size) {
			var n = Number.ParseDouble(size);
			if (Number.IsNaN(n))
				return size;
			return Formulas.Round(size.EndsWith("px") ? n * 0.75 : n, 1).ToString(CultureInfo.InvariantCulture);
		}

		public void AddClass(string className) {
			Element.AddClass(className);
		}

		public void Destroy() {
			if (Children != null)
				foreach (var kv in Children)
					kv.Value.Destroy();
			Element.Remove();
			if (Parent != null)
				Type.DeleteField(Parent.Children, Id);
			if (Registry[Id] == this)
				Type.DeleteField(Registry, Id);
		}

		protected virtual void Draggable() {
		}

		protected virtual void Droppable() {
		}
	}
}
