namespace Geometry;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;

using TORVITRO;

public class Document2 {
	// Its members stand in Document2.Members.cs, the piece of the built Document2; this constructor is joined into the one in CadSoft.Cad.Document.cs.
	public Document2() {
		sheets = new RecordCollection();
		sheets.Store(this);
		sheets.SubscribeAdded(new ItemEventHandler(this.OnSheetAdded));
		sheets.SubscribeRemoved(new ItemEventHandler(this.OnSheetRemoved));
		notifyEnabled = true;
		selection = new List<Shape3D>();
	}
}
