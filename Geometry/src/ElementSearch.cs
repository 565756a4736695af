/*
 * Walks WPF element trees by hand through the slots of common container types: a Decorator's
 * child, a ContentControl's content, a headered control's header and a Panel's children.
 * FindNamedElement returns the first element, depth-first, whose name matches.
 * FindDescendantsOfType gathers elements of a type, and CloneFromXaml copies an element by
 * round-tripping it through XAML. The remaining internal methods each forward a single framework
 * call and ignore their two trailing int arguments, except SetPreviewKeyHandler, which uses them
 * to pick its action.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

using System.Net;
using System.IO;
using System.Xml;

using TORVITRO;
using PririTra.Script;


namespace Geometry{
        public static class ElementSearch {
                public static Window MainWindow;
		/// <summary>
		/// The HeaderedContentControl test starts a new if chain, so a HeaderedContentControl,
		/// which is also a ContentControl, has its content searched before its header. Items of an
		/// ItemsControl other than its header are not visited. When an accessor's value is not a
		/// FrameworkElement, the as cast gives null, and the recursive call with null matches no
		/// branch and returns null, so the search moves on.
		/// </summary>
		public static FrameworkElement FindNamedElement(FrameworkElement element, string name) {
			if (element is Decorator){
                                if (SplineCurve.GetChild((Decorator)element, 16, 77) != null){ FrameworkElement child = SplineCurve.GetChild((Decorator)element, 714, 663) as FrameworkElement; if (child != null && PolylineVisual3D.StringEquals(SplineTool.GetElementName(child, 516, 593), name, 563, 601)) { return child;} else {FrameworkElement found = ElementSearch.FindNamedElement(child, name); if (found != null){ return found; }}}
                        }else if (element is ContentControl){
                                if (PririTra.Script.Arc.GetContent((ContentControl)element, 319, 378) != null){ FrameworkElement child = PririTra.Script.Arc.GetContent((ContentControl)element, 592, 533) as FrameworkElement; if (child != null && PolylineVisual3D.StringEquals(SplineTool.GetElementName(child, 107, 62), name, 239, 133)) { return child;} else {FrameworkElement found = ElementSearch.FindNamedElement(child, name); if (found != null){ return found; }}}
			} if (element is HeaderedContentControl) {
				if (CompositeShape.GetHeader((HeaderedContentControl)element, 357, 361) != null) {FrameworkElement child = CompositeShape.GetHeader((HeaderedContentControl)element, 579, 591) as FrameworkElement; if (child != null && PolylineVisual3D.StringEquals(SplineTool.GetElementName(child, 993, 948), name, 703, 725)) { return child;} else {FrameworkElement found = ElementSearch.FindNamedElement(child, name); if (found != null){ return found; }}}
                        } else if (element is HeaderedItemsControl) {
                               if (global::Geometry.NumericComparer.GetHeader((HeaderedItemsControl)element, 53, 48) != null) {FrameworkElement child = global::Geometry.NumericComparer.GetHeader((HeaderedItemsControl)element, 747, 750) as FrameworkElement; if (child != null && PolylineVisual3D.StringEquals(SplineTool.GetElementName(child, 823, 866), name, 498, 408)) { return child;} else {FrameworkElement found = ElementSearch.FindNamedElement(child, name); if (found != null){ return found; }}}
                        }
                        else if (element is Panel) {
                                // Panel children are matched directly on Name. Each child's
                                // subtree is searched before the next sibling, so the first hit in
                                // child order wins.
                                foreach (FrameworkElement child in ((Panel)element).Children) {
                                        if (child != null) {
                                                if (child.Name == name){ return child;} else {FrameworkElement found = ElementSearch.FindNamedElement(child, name); if (found != null){ return found; }}
                        }}}
                        return null;
		}
                /// <summary>
                /// Returns an empty list rather than null when nothing matches. A match is added
                /// without searching beneath it, so an element of the wanted type nested inside
                /// another is not collected. For a Grid holding a Border of the requested type that
                /// wraps a second such Border, only the outer one is returned.
                /// </summary>
                public static System.Collections.Generic.List<FrameworkElement> FindDescendantsOfType(FrameworkElement element, Type type) {
                        System.Collections.Generic.List<FrameworkElement> result = new System.Collections.Generic.List<FrameworkElement>();
			if (element is Decorator){
                                if (SplineCurve.GetChild((Decorator)element, 421, 504) != null){ FrameworkElement child = SplineCurve.GetChild((Decorator)element, 980, 905) as FrameworkElement; if (child != null && ScriptSession.AreTypesEqual(MillTool.GetObjectType(child, 403, 387), type, 424, 452)) { result.Add(child);} else {result.AddRange(ElementSearch.FindDescendantsOfType(child, type)); }}
                        }else if (element is ContentControl){
                                if (PririTra.Script.Arc.GetContent((ContentControl)element, 65, 4) != null){ FrameworkElement child = PririTra.Script.Arc.GetContent((ContentControl)element, 645, 704) as FrameworkElement; if (child != null && ScriptSession.AreTypesEqual(MillTool.GetObjectType(child, 373, 357), type, 1020, 912)) { result.Add(child); }else {result.AddRange(ElementSearch.FindDescendantsOfType(child, type)); }}
			} if (element is HeaderedContentControl) {
				if (CompositeShape.GetHeader((HeaderedContentControl)element, 126, 114) != null) {FrameworkElement child = CompositeShape.GetHeader((HeaderedContentControl)element, 111, 99) as FrameworkElement; if (child != null && ScriptSession.AreTypesEqual(MillTool.GetObjectType(child, 732, 716), type, 417, 461)) { result.Add(child); } else {result.AddRange(ElementSearch.FindDescendantsOfType(child, type)); }}
                        } else if (element is HeaderedItemsControl) {
                               if (global::Geometry.NumericComparer.GetHeader((HeaderedItemsControl)element, 801, 804) != null) {FrameworkElement child = global::Geometry.NumericComparer.GetHeader((HeaderedItemsControl)element, 763, 766) as FrameworkElement; if (child != null && ScriptSession.AreTypesEqual(MillTool.GetObjectType(child, 234, 250), type, 854, 826)) { result.Add(child); } else {result.AddRange(ElementSearch.FindDescendantsOfType(child, type)); }}
                        }
                        else if (element is Panel) {
                                foreach (FrameworkElement child in ((Panel)element).Children) {
                                        if (child != null) {
                                                // The Panel branch compares exact runtime types, so
                                                // subclasses of the requested type are not matched
                                                // here.
                                                if (child.GetType() == type){ result.Add(child);} else {result.AddRange(ElementSearch.FindDescendantsOfType(child, type));}
                        }}}
                        return result;
		}
                /// <summary>
                /// The result is a new element tree built by XamlReader. The cast throws
                /// InvalidCastException if the XAML root is not a UIElement.
                /// </summary>
                public static UIElement CloneFromXaml(UIElement element){
			string xaml = PathRenderer2.SaveXaml(element, 26, 35);
			StringReader stringReader = new StringReader(xaml); //you can use string, TextReader, StreamReader inputs
			XmlReader xmlReader = PendingSplit.CreateReader(stringReader, 120, 11);
			return (UIElement)System.Windows.Markup.XamlReader.Load(xmlReader);
		}
                internal static int RectangleLeft(ref System.Drawing.Rectangle rectangle, int key1, int key2) {
			return rectangle.X;
		}
                internal static int AddItem(ItemCollection items, object item, int key1, int key2) {
			return items.Add(item);
		}
                internal static void SetPreviewKeyHandler(UIElement element, System.Windows.Input.KeyEventHandler handler, int key1, int key2) {
			// Only when the XOR of the keys is 99, for instance 96 and 3, is the handler removed
			// from PreviewKeyDown. Any other pair adds it to PreviewKeyUp.
			if ((key2 ^ key1) == 99) {
				element.PreviewKeyDown -= handler;
			} else {
				element.PreviewKeyUp += handler;
			}
		}
                internal static void SetContentType(WebRequest request, string contentType, int key1, int key2) {
			request.ContentType = contentType;
		}
                /// <summary>
                /// Returns true when the handle is signalled within the timeout and false when it
                /// times out. Timeout.Infinite (-1) waits without limit.
                /// </summary>
                internal static bool WaitForHandle(WaitHandle handle, int millisecondsTimeout, int key1, int key2) {
			return handle.WaitOne(millisecondsTimeout);
		}
                /// <summary>
                /// Throws NullReferenceException when text is null.
                /// </summary>
                internal static int GetStringLength(string text, int key1, int key2) {
			return text.Length;
		}
}
}
