using System;

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SoltaNor.Core;
using SoltaNor.Model;
using SoltaNor.Ext.Visual.Properties;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Visual {
	/// <summary>
	/// Extension auf dem SoltaNor, welche für automatische Änderung des visuellen Workspace benötigt wird. Sie übernimmt die Funktion
	/// des Inhaltsverzeichnisses für <see cref="NodeVisualization"/> und setzt diese ins Verhältnis zum <see cref="IGraph"/>. Sie überträgt
	/// den Ladevorgangs, da nur auf diese Weise die optimale Reihenfolge der Operationen gewährleistet werden kann.
	/// </summary>
	public class GraphVisualization : IExtension<IGraph>, IStorable {
		/// <summary>
		/// ID der Extension zum Speichern und Wieder-Laden.
		/// </summary>
		public const string EXT_ID = "DNVisual:VisualGraph";

		private IGraphDocument doc;
		private IGraph graph;
		/// <summary>
		/// Shared between all graphs using the same PaintSettings via paintPropertyCache.
		/// </summary>
		private readonly GraphPaintProperties pp;

		#region Properties

		/// <summary>
		/// Verwaltet das Dokument im Editor, welches dem Graph entspricht.
		/// </summary>
		public IGraphDocument GraphDocument {
			get { return doc; }
			set { doc = value; }
		}

		/// <summary>
		/// Einstellungen für die Gestaltung der Zeichnung. 
		/// </summary>
		public IPaintProperties PaintProperties {
			get { return pp; }
		}

		#endregion

		#region Extension

		/// <summary>
		/// Baut das <see cref="GraphVisualization"/> auf, welches diverse Teilaspekte für das Zeichnen von <see cref="IGraph"/>-Objekten
		/// übernimmt.
		/// </summary>
		public GraphVisualization(PaintSettings ps) {
			// Image-Blending beim Zeichnen per Palette wird mit diesem Cache optimiert
			if (!paintPropertyCache.TryGetValue(ps, out pp))
				paintPropertyCache.Add(ps, pp = new GraphPaintProperties(ps));
		}

		/// <summary>
		/// Wird vom Repaint-Ereignis einer Kind-<see cref="NodeVisualization.CustomAreaRepaint"/>-Extension aufgerufen, damit der zugehörige
		/// <see cref="CustomNode"/> neu gezeichnet wird.
		/// </summary>
		private void RepaintCustomAreaHandler(object sender, EventArgs e) {
			// Wenn kein Dokument oder kein Editor vorhanden ist, braucht nichts gezeichnet werden.
			if ((doc == null) || (doc.Editor == null) || (doc.Editor.Painter == null))
				return;
			// Senders other than NodeVisualization are ignored.
			NodeVisualization visual = sender as NodeVisualization;
			if (visual != null)
				doc.Editor.Painter.PaintNodeCustomArea(visual);
		}

		/// <summary>
		/// Wird von Kind-<see cref="NodeVisualization.NodeRepaint"/>-Extension aufgerufen, damit die zugehörige <see cref="Node"/> neu
		/// gezeichnet wird.
		/// </summary>
		private void NodeRepaintHandler(object sender, EventArgs e) {
			// Wenn kein Dokument oder kein Editor vorhanden ist, braucht nichts gezeichnet werden.
			if ((doc == null) || (doc.Editor == null) || (doc.Editor.Painter == null))
				return;
			// Repaints the whole editor rather than only the node.
			doc.Editor.Painter.Paint(true);
		}
		public string Id { get { return EXT_ID; } }
		public void AfterAttaching(IGraph g) {
			graph = g;
			// Existing children are registered first, then future ones via events, so no node is
			// missed or registered twice.
			CoreTrace.Verbose(602, Resources.GraphVisualization_VisualizationAttached);

			// Arbeite bereits existierende Knoten ab.
			foreach(INode node in g.Children)
				RegisterNode(node);
			// Sorge dafür, dass zukünftige Knoten ebenso abgearbeitet werden.
			g.ChildAdded += new EventHandler<ChildEventArgs<IGraph, INode>>(NodeAddedHandler);
			g.ChildRemoved += new EventHandler<ChildEventArgs<IGraph, INode>>(NodeRemovedHandler);

			// Stellt sicher, dass die visuellen Eigenschaften zugehöriger Nodes wiederhergestellt werden.
			if (g.GraphStorage != null) {
				// Restores visual extensions only after repaint handlers are attached, so restored
				// nodes are already wired.
				g.GraphStorage.RestoreNodeExtensions(g, new string[] { "DNVisual:VisualNode" });
				g.GraphStorage.RestorePortExtensions(g, new string[] { "DNVisual:VisualPort" });
			}
		}

		private void NodeAddedHandler(object sender, ChildEventArgs<IGraph, INode> e) {
			RegisterNode(e.Child);
		}

		private void NodeRemovedHandler(object sender, ChildEventArgs<IGraph, INode> e) {
			UnregisterNode(e.Child);
		}

		private void RegisterNode(INode node) {
			// GetFrom is expected to return the visualization here; a null result would throw on
			// the next line.
			NodeVisualization visual = NodeVisualization.GetFrom(node);
			visual.CustomAreaRepaint += RepaintCustomAreaHandler;
			visual.NodeRepaint += NodeRepaintHandler;
		}

		private void UnregisterNode(INode node) {
			// Checks the loaded state so removing a node never creates its extension just to
			// unsubscribe.
			if (node.IsExtensionLoaded("DNVisual:VisualNode")) {
				NodeVisualization visual = (NodeVisualization)node.GetLoadedExtension("DNVisual:VisualNode");
				visual.CustomAreaRepaint -= RepaintCustomAreaHandler;
				visual.NodeRepaint -= NodeRepaintHandler;
			}
		}

		public void AfterDetaching(IGraph g) {
			// Node subscriptions stay in place; only graph-level events are removed.
			graph.ChildAdded -= NodeAddedHandler;
			graph.ChildRemoved -= NodeRemovedHandler;
			graph = null;
		}

		public void BeforeStoring() { }
		public void AfterRestoring() {
			// Assumes AfterAttaching already ran, since graph is dereferenced directly.
			graph.GraphStorage.RestoreNodeExtensions(graph, new Type[] { typeof(NodeVisualization) });
			graph.GraphStorage.RestorePortExtensions(graph, new Type[] { typeof(PortVisualization) });
		}

		public void OnStore(IPropertyWriter writer) { }
		public void OnRestore(IPropertyReader reader) { }

		public bool IsUsingStorage { get { return false; } }

		#endregion

		#region Funktionen

		internal Bitmap GetBlendetPaletteBitmap(Bitmap bmp, ColorPalette palette) {
			return pp.GetBlendetPaletteBitmap(bmp, palette);
		}

		/// <summary>
		/// Combines node rectangles and input pin positions. With no visualized nodes the result is
		/// left = top = float.MaxValue and a huge negative size.
		/// </summary>
		public RectangleF GetBoundingBox() {
			// Right and bottom start at 0, so the box always reaches at least to the origin on
			// those edges.
			float right = 0, bottom = 0;
			float left = float.MaxValue, top = float.MaxValue;
			foreach(INode node in graph.Children) {
				NodeVisualization o = NodeVisualization.GetFrom(node);
				if (o != null) {
					RectangleF r = o.Rectangle;
					right = Math.Max(right, o.PosX + r.Width);
					bottom = Math.Max(bottom, o.PosY + r.Height);
					left = Math.Min(left, o.PosX);
					top = Math.Min(top, o.PosY);
					foreach(InPort port in node.GetChildrenByType<InPort>()) {
						PortVisualization vs = PortVisualization.GetFrom(port);
						// Assumes every input port has a visualization; GetFrom must not return
						// null here.
						foreach(Pin pin in vs.Pins) {
							right = Math.Max(right, pin.PosX);
							bottom = Math.Max(bottom, pin.PosY);
							left = Math.Min(left, pin.PosX);
							top = Math.Min(top, pin.PosY);
						}
					}
				}
			}
			return new RectangleF(left, top, right - left, bottom - top);
		}
		#endregion

		#region Helper

		/// <summary>
		/// Static and never cleared: entries live for the process and keep their PaintSettings
		/// alive.
		/// </summary>
		private static Dictionary<PaintSettings, GraphPaintProperties> paintPropertyCache = new Dictionary<PaintSettings, GraphPaintProperties>();

		private class GraphPaintProperties : IPaintProperties {
			private PaintSettings ps;
			public GraphPaintProperties(PaintSettings ps) {
				this.ps = ps;
				// Any settings change invalidates every derived cache, disposing cached GDI
				// objects.
				this.ps.Changed += delegate { ClearCaches(); };
			}

			private void ClearCaches() {
				// Palettenfarben refreshen -> palettenabhängige cachings leeren
				paletteCache.Clear();
				foreach(Brush brush in brushCache.Values)
					brush.Dispose();
				brushCache.Clear();
				foreach(Bitmap bmp in bmpCache.Values)
					bmp.Dispose();
				bmpCache.Clear();
			}

			public Color GetColor(ThemeColor color) {
				return ps.GetColor(color);
			}

			private Dictionary<ThemeColor, Brush> brushCache = new Dictionary<ThemeColor, Brush>();
			/// <summary>
			/// Callers receive a shared brush and must not dispose it; it is disposed on the next
			/// settings change.
			/// </summary>
			public Brush GetBrush(ThemeColor color) {
				Brush result;
				if (!brushCache.TryGetValue(color, out result)) {
					brushCache[color] = result = new SolidBrush(ps.GetColor(color));
				}
				return result;
			}

			public Font GetFont(ThemeFont font) {
				return ps.GetFont(font);
			}

			public float GetDimension(ThemeDimension dimension) {
				return ps.GetDimension(dimension);
			}

			public bool PortsOnTop { get { return ps.PortsOnTop; } }

			#region Palettenzugriff

			private Dictionary<ThemePalette, ColorPalette> paletteCache = new Dictionary<ThemePalette, ColorPalette>();
			/// <summary>
			/// Liefert die Farbtabelle für eine Palette.
			/// </summary>
			/// <param name="palette">Nach dieser Palette soll die Farbtabelle aufgebaut werden.</param>
			/// <returns>Farbtabelle der angeforderten Palette.</returns>
			public ColorPalette GetPalette(ThemePalette palette) {
				ColorPalette result;
				if (!paletteCache.TryGetValue(palette, out result))
					paletteCache.Add(palette, result = BuildPalette(palette));
				return result;
			}

			/// <summary>
			/// Gestaltet eine neue Farbtabelle für eine angeforderte Palette.
			/// </summary>
			/// <param name="palette">Nach dieser Palette soll die Farbtabelle aufgebaut werden.</param>
			/// <returns>Neu gestaltete Farbtabelle für die angeforderte Palette.</returns>
			private ColorPalette BuildPalette(ThemePalette palette) {
				Color c1, c2;
				GetPaletteColor(palette, out c1, out c2);
				// Dummy für man erzeugt eine minimale 8Bpp-Map vom PixelFormat Indexed, welche im Anschluss geklont werden kann.
				Bitmap dummy = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
				ColorPalette result = dummy.Palette;
				// Entries returns the palette's own array, so writing into it fills result.
				Color[] entries = result.Entries;
				// Index 0 gets c2 (foreground) and the last index c1 (background); for 256 entries
				// delta is 1/255.
				double delta = 1.0 / (entries.Length - 1);
				for(int i = 0; i < entries.Length; i++)
					entries[i] = BlendColor(c2, c1, delta * i);
				dummy.Dispose();
				return result;
			}

			/// <summary>
			/// Blendet zwei Farben mit einem Blend-Faktor (0.0 bis 1.0).
			/// </summary>
			/// <param name="c1">Erste Farbe der Blend-Operation.</param>
			/// <param name="c2">Zweite Farbe der Blend-Operation.</param>
			/// <param name="blend">Blend-Faktor der zweiten Farbe.</param>
			/// <returns>Geblendete Farbe.</returns>
			private static Color BlendColor(Color c1, Color c2, double blend) {
				// blend = 0 gives c1, 1 gives c2; e.g. R 0 and 255 at 0.5 gives 127, truncated not
				// rounded.
				double k1 = 1.0 - blend;
				return Color.FromArgb(
					(int)(c1.A * k1 + c2.A * blend),
					(int)(c1.R * k1 + c2.R * blend),
					(int)(c1.G * k1 + c2.G * blend),
					(int)(c1.B * k1 + c2.B * blend)
				);
			}

			private void GetPaletteColor(ThemePalette palette, out Color c1, out Color c2) {
				switch(palette) {
					case ThemePalette.Workspace:
						c1 = GetColor(ThemeColor.WorkspaceBackground1);
						c2 = GetColor(ThemeColor.WorkspaceForeground);
						break;
					case ThemePalette.Node:
						c1 = GetColor(ThemeColor.NodeBackground);
						c2 = GetColor(ThemeColor.NodeForeground);
						break;
					case ThemePalette.CustomArea:
						c1 = GetColor(ThemeColor.CustomAreaBackground);
						c2 = GetColor(ThemeColor.CustomAreaForeground);
						break;
					case ThemePalette.Shaddow:
						// Shadow fades from fully transparent to the shadow colour, alpha 0 to its
						// own alpha.
						c1 = Color.FromArgb(0, GetColor(ThemeColor.NodeShaddow));
						c2 = GetColor(ThemeColor.NodeShaddow);
						break;
					default:
						// Any new ThemePalette value must be added here or BuildPalette throws.
						throw new ArgumentOutOfRangeException("palette");
				}
			}
			#endregion

			#region BitmapBlending

			/// <summary>
			/// Konvertiert eine nach dem Palettenverfahren blendbare 8Bpp-Bitmap in eine Bitmap, welche bitweise geblendet werden kann.
			/// Dafür wird die Bitmap nach dem PixelFormat Format32bppArgb konvertiert.
			/// </summary>
			/// <param name="bmp">8Bpp-Bitmap (Palettenblending).</param>
			/// <param name="palette">Palette/Farbtabelle, welche dafür verwendet werden soll.</param>
			/// <returns>Konvertierte Bitmap (32Bpp-Bitmap).</returns>
			internal Bitmap GetBlendetPaletteBitmap(Bitmap bmp, ColorPalette palette) {
				if (bmp == null)
					throw new ArgumentNullException("bmp");
				if (palette == null)
					throw new ArgumentNullException("palette");

				Bitmap result;
				// The cache is keyed by source bitmap only, so the palette given for a cached
				// bitmap is ignored until the settings change.
				if (bmpCache.TryGetValue(bmp, out result))
					return result;
				if (bmp.PixelFormat != PixelFormat.Format8bppIndexed)
					throw new ArgumentException(Visual.Properties.Resources.GraphPaintProperties_GetBlendetPaletteBitmap_InvalidBitmapFormat, "bmp");
				// Manchmal erzeugt das System anscheinend selbst Paletten, welche falsche Farblisten mit falscher Größe enthalten
				// Daher einfach immer ein 8Bit-Index für 256 Einträge vorsehen und wenn die Liste zu groß ist, abschneiden.
				if (palette.Entries.Length < 256)
					throw new ArgumentException(Visual.Properties.Resources.GraphPaintProperties_GetBlendetPaletteBitmap_InvalidPalette, "palette");
				int width = bmp.Width, height = bmp.Height;
				BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
				int stride = bmpData.Stride;
				// Rows are stride bytes apart, which may exceed width due to padding; the copy
				// keeps the padding and the loop skips it.
				Byte[] bytes = new Byte[stride * height];
				Marshal.Copy(bmpData.Scan0, bytes, 0, bytes.Length);
				bmp.UnlockBits(bmpData);

				// Durch die bytes iterieren und in der Palettentabelle nachschauen, Color als int im array speichern.
				int[] bits = new int[width * height];
				Color[] c = palette.Entries;
				for(int i = 0, baseByte, baseIndex, j; i < height; i++) {
					baseByte = i * stride;
					baseIndex = i * width;
					for(j = 0; j < width; j++)
						bits[baseIndex++] = c[bytes[baseByte++]].ToArgb();
				}
				// Result generieren...
				result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				BitmapData result_bmpData = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				Marshal.Copy(bits, 0, result_bmpData.Scan0, bits.Length);
				result.UnlockBits(result_bmpData);
				// The result is owned by this cache and disposed on settings change; callers must
				// not dispose it.
				bmpCache.Add(bmp, result);
				return result;
			}

			private Dictionary<Bitmap, Bitmap> bmpCache = new Dictionary<Bitmap, Bitmap>();
			#endregion
		}
		#endregion
	}
}
