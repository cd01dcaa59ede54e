using System.Runtime.CompilerServices;

namespace MinionsEdit.Classes {
	/// <summary>The start: the page calls it with its partition and row key.</summary>
	[IgnoreNamespace]
	public class EditPage {
		public EditPage(string partitionKey, string rowKey) {
			var canvas = new MiCanvasEdit();
			canvas.PartitionKey = partitionKey;
			canvas.RowKey = rowKey;
			MiCanvasEdit.PrimaryCanvasEdit = canvas;
			canvas.Load();
			MiPageGear.InstallPageGear();
		}
	}
}
