using System;
using System.Collections.Generic;
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Model;
using SoltaNor.Core.Nodes;
using SoltaNor.Persistence;
using System.Windows.Forms;

namespace SoltaNor.Ext.Visual
{
   /// <summary>
   /// Stellt eine Visualisierung für einen Knoten bereit.
   /// </summary>
   public class NodeVisualization : IExtension<INode>, IStorable
   {
      #region Konstanten

      /// <summary>
      /// ID für NodeVisualization.
      /// </summary>
      public const string EXT_ID = "DNVisual:VisualNode";

      #endregion Konstanten

      #region Felder

      private readonly static Graphics graphicsForTextMeasurement;
      private float posX = 16;
      private float posY = 16;
      private float clientWidth = 64;
      private float clientHeight;
      private float captionWidth;
      private bool useCaptionWidth;
      private bool deletable = true;
      private bool movable = true;
      private bool showName = true;
      private float minWidth;
      private float minHeight;
      private INode node;

      #endregion Felder

      #region Events

      /// <summary>
      /// Tritt auf, wenn für den darzustellenden Bereich im Client-Bereich des Knotens einer neue graphische Repräsentation dargestellt werden soll.
      /// </summary>
      public event PaintEventHandler CustomAreaPaint;

      /// <summary>
      /// Tritt auf, wenn der graphischen Repräsentation des Nutzerdefinierten Bereichs des Knotens gezeichnet werden soll.
      /// </summary>
      public event EventHandler CustomAreaRepaint;
      /// <summary>
      /// Tritt auf, wenn die graphische Repräsentation des Knotens neu gezeichnet werden soll.
      /// </summary>
      public event EventHandler NodeRepaint;

      #endregion Events

      #region Konstruktion und statische Methoden

      static NodeVisualization()
      {
         // Get a System.Drawing.Graphics object for text measurement
         Bitmap bmp = new Bitmap(2, 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
         // The bitmap exists only to supply a Graphics context for MeasureString and is never
         // drawn to. It lives for the whole process.
         graphicsForTextMeasurement = Graphics.FromImage(bmp);
      }

      /// <summary>
      /// Misst den nötigen Platz für einen String in einem Font.
      /// </summary>
      /// <param name="text">Der String, für den der Platzbedarf ermittelt werden soll. Darf nicht null sein.</param>
      /// <param name="font">Der Font, in dem der String geschrieben werden soll. Darf nicht null sein.</param>
      public static SizeF MeasureString(string text, Font font)
      {
         SizeF size;
         // One shared Graphics object serves all instances. GDI+ Graphics objects are not
         // thread-safe, so every measurement is serialised through this lock.
         lock (graphicsForTextMeasurement)
         {
            size = graphicsForTextMeasurement.MeasureString(text, font);
         }
         // Sizes are rounded up to whole pixels so that layout widths derived from text are
         // integers. This means text is never clipped.
         return new SizeF((float)Math.Ceiling(size.Width), (float)Math.Ceiling(size.Height));
      }

      public static NodeVisualization GetFrom(INode node)
      {
         // Test if node is null:
         if (node == null) throw new ArgumentNullException("node");

         // Node hat bereits visualisierung, diese zurückgeben:
         if (node.IsExtensionSupported(EXT_ID))
            return (NodeVisualization)node.GetLoadedExtension(EXT_ID);

         // Wenn der Knoten bereits zugeordnet ist, wird versucht, die Visualisierungsinformationen abzurufen. Auf dieser Knotenvisualisierung wird dann eine neue Knotenvisualisierungs-Extension für den Knoten angelehnt.
         if (node.Parent != null && node.Parent.IsExtensionLoaded("DNVisual:VisualGraph"))
         {
            GraphVisualization graphVisualization = (GraphVisualization)node.Parent.GetLoadedExtension("DNVisual:VisualGraph");
            NodeVisualization visual = new NodeVisualization(graphVisualization);
            // Attaching triggers AfterAttaching, which sets node, creates missing port
            // visualizations and lays out the ports before the instance is returned.
            node.AttachExtension(visual);
            return visual;
         }

         // Wenn beide Möglichkeiten fehlschlagen war der Übergebene Knoten falsch:
         throw new InvalidOperationException(Properties.Resources.NodeVisualization_GetFrom_NoGraphVisualization);
      }
   
      /// <summary>
      /// Konstruktor.
      /// </summary>
      /// <param name="graphVisualization">Die Graphenvisualisierung, auf der diese Knotenvisualisierung ruht. Darf nicht null sein.</param>
      public NodeVisualization(GraphVisualization graphVisualization)
      {
         if (graphVisualization == null) throw new ArgumentNullException("graphVisualization");

         GraphVisualization = graphVisualization;
      }
      #endregion Konstruktion und statische Methoden

      #region Eigenschaften

      /// <summary>
      /// Liefert die Hauptvisualisierung.
      /// </summary>
      public GraphVisualization GraphVisualization { get; private set; }

      #endregion Eigenschaften

      #region Events werfen und Hilfsmethoden

      /// <summary>
      /// Löst den <see cref="CustomAreaPaint"/>-Event aus.
      /// </summary>
      /// <param name="g">Zeichnungsoberfläche</param>
      /// <param name="clipR">Zu zeichnender Bereich</param>
      public void OnCustomAreaPaint(Graphics g, RectangleF clipR)
      {
         if (CustomAreaPaint != null)
            CustomAreaPaint(this, new PaintEventArgs(g, new Rectangle((int)clipR.X, (int)clipR.Y, (int)clipR.Width, (int)clipR.Height)));
      }

      /// <summary>
      /// Löst den <see cref="CustomAreaRepaint"/>-Event aus.
      /// </summary>
      public void RepaintCustomArea()
      {
         // Graph or Node is beeing disposed:
         if (node == null) 
            return;

         if (CustomAreaRepaint != null)
            CustomAreaRepaint(this, EventArgs.Empty);
      }

      /// <summary>
      /// Löst den <see cref="NodeRepaint"/>-Event aus.
      /// </summary>
      public void RepaintNode()
      {
         // Graph or Node is beeing disposed:
         if (node == null) 
            return;

         if (NodeRepaint != null)
            NodeRepaint(this, EventArgs.Empty);
      }

      #endregion Events werfen und Hilfsmethoden

      #region Knotenvisualisierung

      /// <summary>
      /// Setzt die Anfangskoordinaten des Knotens.
      /// Diese Funktion ist für die Deserialisierung vorgesehen
      /// </summary>
      /// <param name="x">Der X-Koordinate</param>
      /// <param name="y">Der Y-Koordinate</param>
      public void SetPosition(float x, float y)
      {
         PosX = x;
         PosY = y;
      }

      /// <summary>
      /// Prüft, ob die angegebenen Koordinaten innerhalb des Knotenrechtecks liegen.
      /// </summary>
      /// <param name="x">Auszuwertende X-Koordinate</param>
      /// <param name="y">Auszuwertende Y-Koordinate</param>
      /// <param name="border">Wenn true, dann wird überprüft ob sich der Punkt innerhalb des Rechtecks und gleichzeitig außerhalb des inneren Clientbereichs befindet. Diese Art der Überprüfung wird angewendet, um den linken oder oberen Mausklick auf den Knoten zu ermöglichen</param>
      /// <returns>true, wenn die Prüfung ergibt, dass dies der Fall ist, ansonsten false</returns>
      public bool IsMouseInside(float x, float y, bool border)
      {
         // In border mode only the ring between OuterRectangle and Rectangle counts, which is
         // where the ports lie.
         if (!border)
            return Rectangle.Contains(x, y);
         else
            return OuterRectangle.Contains(x, y) && !Rectangle.Contains(x, y);
      }

      /// <summary>
      /// Gibt den Port unter den angegebenen Koordinaten zurück
      /// </summary>
      /// <param name="x">Die X-Koordinaten</param>
      /// <param name="y">Die Y-Koordinaten</param>
      /// <returns>Den Port</returns>
      public IPort GetPortByMouse(float x, float y)
      {
         PortVisualization pv;
         // The cheap outer-bounds test comes first so ports are only scanned for points near this
         // node. node must be attached, or the enumeration fails.
         if (OuterRectangle.Contains(x, y))
            foreach (IPort p in node.Children)
            {
               if (p.IsExtensionSupported("DNVisual:VisualPort"))
               {
                  pv = (PortVisualization)p.GetExtension("DNVisual:VisualPort");
                  if (pv.IsMouseInside(x, y))
                     return pv.OwnerPort;
               }
            }
         return null;
      }

      /// <summary>
      /// Sortiert die Ports und weist ihnen relative Koordinaten zu.
      /// Diese Funktion muss nach dem Deserialisieren aufgerufen werden.
      /// </summary>
      public void ArrangePorts()
      {
         // Wenn der Knoten an dieser NodeVisualization nicht angelehnt ist, kann diese auch nicht funktionieren:
         if (node == null)
            return;

         // Portliste
         List<PortVisualization> l = new List<PortVisualization>(); // links
         List<PortVisualization> t = new List<PortVisualization>(); // oben
         List<PortVisualization> r = new List<PortVisualization>(); // rechts
         List<PortVisualization> b = new List<PortVisualization>(); // unten
         // minWidth and minHeight must be zero before Rectangle is read below. Otherwise last
         // call's minimums would inflate the rectangle the new spacing is based on.
         minHeight = 0;
         minWidth = 0;

         // Ports sortieren
         PortVisualization portVis;
         int cnt;
         foreach (IPort p in node.Children)
         {
            if (((IExtensible<IPort>)p).IsExtensionSupported("DNVisual:VisualPort"))
            {
               portVis = (PortVisualization)p.GetExtension("DNVisual:VisualPort");
               switch (portVis.Orientation)
               {
                  case PortOrientation.LEFT:
                     l.Add(portVis);
                     break;
                  case PortOrientation.TOP:
                     t.Add(portVis);
                     break;
                  case PortOrientation.RIGHT:
                     r.Add(portVis);
                     break;
                  case PortOrientation.BOTTOM:
                     b.Add(portVis);
                     break;
               }
            }
            else
            {
               // The counter restarts at 0 for each port here, so every auto-placed port gets sort
               // index 0, except trigger ports. Ties are then broken by port name in
               // PortVisSortCompare.
               cnt = 0;
               // The newly attached visualization is not added to any side list, so this port gets
               // no position until the next ArrangePorts call.
               p.AttachExtension(GenerateVisualAutoDescriptor(p, ref cnt));
            }
         }

         // Textpositionen bestimmen
         RectangleF rect = Rectangle;

         l.Sort(PortVisSortCompare);
         t.Sort(PortVisSortCompare);
         r.Sort(PortVisSortCompare);
         b.Sort(PortVisSortCompare);

         // Both are reset again after Rectangle has been read, so each side starts accumulating
         // from zero.
         minHeight = 0;
         minWidth = 0;

         float fact;
         float sum;
         if (l.Count > 0)
         {
            // Spacing is the side length divided into Count + 1 equal gaps, so ports never sit on
            // a corner. For example, a height of 60 with 2 ports gives a spacing of 20, placing
            // ports at 20 and 40. The spacing is widened to 2.5 radii if any port is larger than
            // that.
            fact = rect.Height / (l.Count + 1);
            foreach (PortVisualization pv in l)
               if (pv.Radius * 2.5 > fact)
               fact = pv.Radius * 2.5f;
            sum = fact;
            foreach (PortVisualization pv in l)
            {
               pv.RelPosX = -pv.Radius;
               pv.RelPosY = sum;
               sum += fact;
            }
            // sum ends one spacing past the last port. The decrement and the later "minHeight - 1"
            // in Rectangle make the node just tall enough to keep that trailing gap below the last
            // port.
            sum--;
            if (sum > minHeight)
               minHeight = sum;
         }
         if (t.Count > 0)
         {
            fact = rect.Width / (t.Count + 1);
            foreach (PortVisualization pv in t)
               if (pv.Radius * 2.5 > fact)
               fact = pv.Radius * 2.5f;
            sum = fact;
            foreach (PortVisualization pv in t)
            {
               pv.RelPosX = sum;
               pv.RelPosY = -pv.Radius;
               sum += fact;
            }
            sum--;
            if (sum > minWidth)
               minWidth = sum;
         }
         if (r.Count > 0)
         {
            fact = rect.Height / (r.Count + 1);
            foreach (PortVisualization pv in r)
               if (pv.Radius * 2.5 > fact)
               fact = pv.Radius * 2.5f;
            sum = fact;
            foreach (PortVisualization pv in r)
            {
               pv.RelPosX = rect.Width + pv.Radius;
               pv.RelPosY = sum;
               sum += fact;
            }
            sum--;
            if (sum > minHeight)
               minHeight = sum;
         }
         if (b.Count > 0)
         {
            fact = rect.Width / (b.Count + 1);
            foreach (PortVisualization pv in b)
               if (pv.Radius * 2.5 > fact)
               fact = pv.Radius * 2.5f;
            sum = fact;
            foreach (PortVisualization pv in b)
            {
               pv.RelPosX = sum;
               pv.RelPosY = rect.Height + pv.Radius;
               sum += fact;
            }
            sum--;
            if (sum > minWidth)
               minWidth = sum;
         }
         // Right-side ports are first placed against the current width. If top or bottom ports
         // forced a larger minimum width, they are moved out to that width instead. This must run
         // after all four sides are laid out.
         if (minWidth > 0 && r.Count > 0)
            foreach (PortVisualization pv in r)
            {
               pv.RelPosX = minWidth + pv.Radius + 1;
            }
         // Bottom ports are moved in the same way to the minimum height that the left and right
         // ports demand.
         if (minHeight > 0 && b.Count>0)
            foreach (PortVisualization pv in b)
            {
               pv.RelPosY = minHeight + pv.Radius + 1;
            }
      }

      /// <summary>
      /// Port Visualisierung nach Orientierung und Sortierindex sortieren.
      /// </summary>
      /// <param name="pv1"></param>
      /// <param name="pv2"></param>
      /// <returns></returns>
      private static int PortVisSortCompare(PortVisualization pv1, PortVisualization pv2)
      {
         // Ties on SortIndex fall back to port name so the order is stable across calls. The
         // int.MinValue and int.MaxValue indices of trigger ports keep them first and last on the
         // left side.
         int i = pv1.SortIndex.CompareTo(pv2.SortIndex);
         if (i == 0)
            i = pv1.OwnerPort.Name.CompareTo(pv2.OwnerPort.Name);

         return i;
      }

      /// <summary>
      /// Liefert bzw. setzt die X-Koordinate des Knotens.
      /// </summary>
      public float PosX
      {
         get { return posX; }
         set
         {
            float np = CorrectKoordinate(value);
            // The graph is only marked dirty when the snapped value actually changes. Small drags
            // within the same grid cell therefore do not dirty it.
            if (np != posX)
            {
               posX = np;
               // Setters that touch node throw when called before AfterAttaching or after
               // AfterDetaching, since node is null then.
               if (node.Graph != null)
                  node.Graph.Dirty = true;
            }
         }
      }

      /// <summary>
      /// Liefert bzw. setzt die Y-Koordinate des Knotens.
      /// </summary>
      public float PosY
      {
         get { return posY; }
         set
         {
            float np = CorrectKoordinate(value);
            if (np != posY)
            {
               posY = np;
               if (node.Graph != null)
                  node.Graph.Dirty = true;
            }
         }
      }

      /// <summary>
      /// Rundet zum nächsten Vielfachen von 8, mindestens jedoch auf 16.
      /// </summary>
      /// <param name="value">Der zu rundende Wert</param>
      /// <returns>Der gerundete Wert</returns>
      private static float CorrectKoordinate(float value)
      {
         // Math.Round on a double uses banker's rounding, so halfway values go to the even
         // multiple of 8. For example 20 becomes 16, 28 becomes 32 and 12 becomes 16. The clamp
         // then lifts anything below 16 (including 0 and negatives) up to 16.
         float np = (float)Math.Round(value / 8d) * 8f;
         if (np < 16)
            np = 16;
         return np;
      }

      /// <summary>
      /// Prüft, ob eine neue Position für den Knoten die alte ersetzen würde.
      /// </summary>
      /// <param name="x">X-Koordinate der zu bestimmenden Positon</param>
      /// <param name="y">Y-Koordinate der zu bestimmenden Positon</param>
      /// <returns>true, wenn sich die Position ändern würde, false bei erneuter Positionsdefinition auf die alten Koordinaten.</returns>
      public bool CheckForNewPosition(float x, float y)
      {
         // The comparison is made after snapping, so any point inside the same grid cell counts as
         // unchanged.
         return CorrectKoordinate(x) != posX || CorrectKoordinate(y) != posY;
      }

      /// <summary>
      /// Ermittelt oder setzt, ob für die Breite des Knotenrechtecks die Breite des Knotentitels verwendet werden soll.
      /// </summary>
      public bool UseCaptionWidth
      {
         get { return useCaptionWidth; }
         set { useCaptionWidth = value; }
      }

      /// <summary>
      /// Liefert bzw. setzt die Breite des inneren Knotenrechtecks.
      /// </summary>
      public float ClientWidth
      {
         get
         {
            // With UseCaptionWidth the setter's stored value is ignored in favour of the measured
            // title width.
            if (useCaptionWidth)
               return captionWidth;
            else
               return clientWidth;
         }
         set
         {
            clientWidth = (float)Math.Round(value);
         }
      }

      /// <summary>
      /// Liefert bzw. setzt die Höhe des inneren Knotenrechtecks.
      /// </summary>
      public float ClientHeight
      {
         get { return clientHeight; }
         set
         {
            clientHeight = (float)Math.Round(value);
         }
      }

      /// <summary>
      /// Die Rechteckkoordinaten des Knotens
      /// </summary>
      public RectangleF Rectangle
      {
         get
         {
            // Height is made up of the client height, 8 of border (12 when a custom area exists),
            // plus 16 for the title row. ClientRectangle's vertical offset of 21 or 6 depends on
            // these same numbers.
            float newH = ClientHeight + (CustomArea ? 12 : 8) + (ShowName ? 16 : 0);
            float newW;
            // Die relevante Knotenbreite resultiert aus der Clientbreite, dessen internem Rand, dem Titel, bzw. des oberen Randes
            if (CustomArea)
            {
               // With a custom area, the wider of the title and the client area sets the width.
               // Without one, only the title counts, or just the 12-pixel border when the name is
               // hidden.
               if (ShowName && captionWidth > ClientWidth)
                  newW = 12 + captionWidth;
               else
                  newW = 12 + ClientWidth;
            }
            else
            {
               if (ShowName)
                  newW = 12 + captionWidth;
               else
                  newW = 12;
            }
            if (newW < minWidth - 1)
               newW = minWidth - 1;
            if (newH < minHeight - 1)
               newH = minHeight - 1;

            // The 2 extra pixels in each direction are the outline around the body. OuterRectangle
            // and port placement are based on this rectangle.
            return new RectangleF(posX, posY, newW + 2, newH + 2);
         }
      }

      /// <summary>
      /// Das Knotenrechteck, erweitert um den doppelten größten Portradius.
      /// </summary>
      public RectangleF OuterRectangle
      {
         get
         {
            float n = 0;
            PortVisualization pv;
            foreach (IPort p in node.Children)
            {
               if (p.IsExtensionSupported("DNVisual:VisualPort"))
               {
                  pv = (PortVisualization)p.GetExtension("DNVisual:VisualPort");
                  if (pv.Radius > n)
                     n = pv.Radius;
               }
            }
            RectangleF rect = Rectangle;
            // Inflating by twice the largest radius on every side leaves room for ports centred
            // one radius outside the body. It also gives room for hit-testing around them.
            rect.Inflate(n * 2, n * 2);
            return rect;
         }
      }

      /// <summary>
      /// Das die innere Clientbreite umschließende Rechteck des Knotens
      /// </summary>
      public RectangleF ClientRectangle
      {
         get
         {
            // Sofern vorhanden: Titel, der Clientbereich wird dann unter dem Titel zentriert
            float x = posX + 6 + 1;
            if (showName && captionWidth > ClientWidth)
               x += (captionWidth - ClientWidth) / 2;
            return new RectangleF(x, posY + (ShowName ? 21 : 6) + 1, ClientWidth, ClientHeight);
         }
      }

      /// <summary>
      /// Gibt an, ob ein nutzerdefinierter Bereich vorhanden ist.
      /// </summary>
      public bool CustomArea
      {
         get { return clientHeight > 0; }
      }

      /// <summary>
      /// Methoden-Referenz des Zeichenhandlers.
      /// </summary>
      public NodePaintHandler PaintHandler { get; set; }

      /// <summary>
      /// Liefert den zugehörigen Knoten.
      /// </summary>
      public INode OwnerNode
      {
         get { return node; }
      }

      /// <summary>
      /// Ermittelt oder legt fest, ob der Knoten vom Nutzer gelöscht werden kann 
      /// </summary>
      public bool Deletable
      {
         get { return deletable; }
         set
         {
            deletable = value;
            if (node.Graph != null)
               node.Graph.Dirty = true;
         }
      }

      /// <summary>
      /// Ermittelt oder legt fest, ob der Knoten vom Nutzer verschoben werden kann
      /// </summary>
      public bool IsMovable
      {
         get { return movable; }
         set 
         { 
            movable = value;
            if (node.Graph != null)
               node.Graph.Dirty = true;
         }
      }
     
      /// <summary>
      /// Ermittelt oder legt fest, ob die Knotenbezeichnung angezeigt werden soll
      /// </summary>
      public bool ShowName
      {
         get { return showName; }
         set {
            showName = value;
         }
      }

      /// <summary>
      /// Liefert die Knotenvisualisierung eines Ports
      /// </summary>
      /// <param name="portId">Die ID des Ports</param>
      /// <returns>Die Visualisierung des Ports</returns>
      public PortVisualization GetPortVisualization(string portId)
      {
         if (node == null)
            return null;
         return (PortVisualization)node[portId].GetExtension("DNVisual:VisualPort");
      }

      #endregion Knotenvisualisierung

      #region Hilfsmethoden

      /// <summary>
      /// Erzeugt Portanordnung
      /// </summary>
      /// <param name="p">Der Port, für den eine VisualisierungsMetadaten erzeugt werden soll</param>
      /// <param name="cnt">Zähler für die Anzahl der InPorts, die automatisch links angeordnet werden sollen oder die für die automatische Sortierung genullt wird, wenn ein Aufruf dieser Funktion nicht von Addressierung eines InPorts resultiert.</param>
      /// <returns>Die PortVisualisierung.</returns>
      private static PortVisualization GenerateVisualAutoDescriptor(IPort p , ref int cnt)
      {
         // Ports links anordnen
         if (p is InPort)
         {
            if (p is TriggerInPort) // Trigger-Ports sollen sich immer über den anderen einordnen. Sie sind nur für Ablaufsteuerungen gedacht, dadurch wäre die Gefahr, dass sie von einer Nutzergesteuerten Sortierung an eine falsche Stelle gerückt kommen würden.
            {
               // int.MinValue always sorts before any counter value, keeping trigger inputs at the
               // top of the left side.
               return new PortVisualization(PortOrientation.LEFT, int.MinValue);
            }
            else
            {
               return new PortVisualization(PortOrientation.LEFT, cnt++);
            }
         }
         else if (p is TriggerOutPort) // Trigger-Ports sollen sich immer unter den anderen einordnen. Sie sind nur für Ablaufsteuerungen gedacht, dadurch wäre die Gefahr, dass sie von einer Nutzergesteuerten Sortierung an eine falsche Stelle gerückt kommen würden.
         {
            // Trigger outputs also go to the left side, but int.MaxValue sorts them below every
            // other left port.
            return new PortVisualization(PortOrientation.LEFT, int.MaxValue);
         }
         else // Alle anderen Ports rechts anordnen
         {
            return new PortVisualization(PortOrientation.RIGHT, cnt++);
         }
      }

      private void AttachToSubGraphNode(NSubGraph sgn)
      {
         CustomAreaPaint += new PaintEventHandler(SubGraphCustomPaint);
         sgn.SubGraphLoaded += new EventHandler<SubGraphEventArgs>(UpdateForSubGraph);
         sgn.SubGraphUnloaded += new EventHandler<SubGraphEventArgs>(UpdateForSubGraph);
         // Run once immediately so the client area and ports reflect a subgraph that is already
         // loaded. node must already be set before this call.
         UpdateForSubGraph(node, EventArgs.Empty);

         // A control panel that is already present is kept, so repeated attachment does not add a
         // second one.
         if (!node.IsExtensionSupported("DNVisual:NodeControlPanel"))
         {
            NodeControlPanelExtension l = new NodeControlPanelExtension();
            l.Control = new SubGraphControlPanel((NSubGraph)node);
            l.Control.Dock = DockStyle.Fill;
            node.AttachExtension(l);
         }
      }

      private void DetachFromSubGraphNode()
      {
         NSubGraph sgn = (NSubGraph)node;
         // A new delegate with the same target and method is equal to the subscribed one, so this
         // removes the handler. CustomAreaPaint stays subscribed.
         sgn.SubGraphLoaded -= new EventHandler<SubGraphEventArgs>(UpdateForSubGraph);
         sgn.SubGraphUnloaded -= new EventHandler<SubGraphEventArgs>(UpdateForSubGraph);
      }

      private void UpdateForSubGraph(object sender, EventArgs e)
      {
         NSubGraph sgn = (NSubGraph)node;
         if (sgn.SubGraph != null)
         {
            // The width of 4 plus the measured name leaves 2 pixels of padding on each side of the
            // subgraph name. A height of 0 switches the custom area off, see CustomArea.
            ClientWidth = 4 + MeasureString(sgn.SubGraph.Name, GraphVisualization.PaintProperties.GetFont(ThemeFont.CustomArea)).Width;
            ClientHeight = 18;

         }
         else
            ClientHeight = 0;

         PortVisualization pv;
         foreach (IPort p in node.Children)
         {
            if (p.IsExtensionSupported("DNVisual:VisualPort"))
                pv = (PortVisualization)p.GetExtension("DNVisual:VisualPort");
            else
            {
                pv = new PortVisualization();
                p.AttachExtension(pv);
            } 
            pv.SortIndex = GetSortIndex(p);
            // Orientation is reassigned from port type on every update, so wrapped inputs always
            // go left and everything else right.
            pv.Orientation = (p is InPort) ? PortOrientation.LEFT : PortOrientation.RIGHT;
         }
         // Ports are rearranged after the client size changes because their spacing depends on
         // Rectangle.
         ArrangePorts();

         RepaintNode();
      }
      
      private static int GetSortIndex(IPort port)
      {
         if (port is NSubGraph.WrappingInPort)
         {
            return ((Port)((NSubGraph.WrappingInPort)port).WrappedInPort).SuperSortIndex;
         }
         else if (port is NSubGraph.WrappingOutPort)
         {
            return ((Port)((NSubGraph.WrappingOutPort)port).WrappedOutPort).SuperSortIndex;
         }
         return 0;
      }

      private void SubGraphCustomPaint(object sender, PaintEventArgs e)
      {
         IPaintProperties pp = GraphVisualization.PaintProperties;

         Graphics g = e.Graphics;

         NSubGraph sgn = (NSubGraph)node;
         if (sgn.SubGraph != null)
         {
            IGraph g2 = sgn.SubGraph;
            StringFormat format = new StringFormat();
            format.Trimming = StringTrimming.EllipsisCharacter;
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Center;
            g.DrawString(g2.Name, pp.GetFont(ThemeFont.CustomArea), pp.GetBrush(ThemeColor.CustomAreaForeground), e.ClipRectangle, format);
         }
      }

      #endregion Hilfsmethoden

      #region IExtension<INode>-Member

      /// <summary>
      /// Die ID dieser Extension.
      /// </summary>
      public string Id
      {
         get { return EXT_ID; }
      }

      /// <summary>
      /// Die Methode, die nach dem Anlehnen der Extension an einem Knoten ausgefüht wird.
      /// </summary>
      /// <param name="o">Der Knoten, an dem die Extension angelehnt wurde.</param>
      public void AfterAttaching(INode o)
      {
         node = o;
         int cnt = 0;
         foreach (IPort p in o.Children)
         {
            if (!p.IsExtensionLoaded("DNVisual:VisualPort"))
            {
               p.AttachExtension(GenerateVisualAutoDescriptor(p, ref cnt));
            }
         }

         // The caption must be measured before ArrangePorts, since Rectangle's width, and with it
         // port spacing, depends on captionWidth.
         captionWidth = MeasureString(o.TypeCaption, GraphVisualization.PaintProperties.GetFont(ThemeFont.NodeTitle)).Width;
         ArrangePorts();

         if (o is NSubGraph)
            AttachToSubGraphNode((NSubGraph)o);
      }

      /// <summary>
      /// Die Methode, die nach dem Lösen der Extension von diesem Knoten ausgefüht wird.
      /// </summary>
      /// <param name="n">Der Knoten, von dem die Extension gelößt wurde.</param>
      public void AfterDetaching(INode n)
      {
         if (node != null && node is NSubGraph)
            DetachFromSubGraphNode();
         // Clearing node makes RepaintNode, RepaintCustomArea and ArrangePorts return early
         // afterwards.
         node = null;
      }

      #endregion IExtension<INode>-Member

      #region IStorable-Member

      /// <summary>
      /// Speichert die Visualisierungsinformationen  in einen <see cref="IPropertyWriter"/>
      /// </summary>
      /// <param name="writer">Ziel, in das die Daten geschrieben werden.</param>
      public void OnStore(IPropertyWriter writer)
      {
         // Only position and the edit flags are persisted. ShowName, the client size and port
         // layout are rebuilt from the node at runtime.
         writer.WriteProperty("posX", posX);
         writer.WriteProperty("posY", posY);
         writer.WriteProperty("deletable", deletable);
         writer.WriteProperty("movable", movable);
      }

      /// <summary>
      /// Liest die Visualisierungsinformationen aus einem <see cref="IPropertyReader"/>
      /// </summary>
      /// <param name="reader">Quelle, aus dem die Daten ausgelesen werden.</param>
      public void OnRestore(IPropertyReader reader)
      {
         // Restored values bypass CorrectKoordinate and the Dirty flag. A missing key yields 0,
         // which stays 0 here, whereas setting PosX or PosY would clamp it to 16.
         posX = reader.ReadPropertyAsSingle("posX", 0f);
         posY = reader.ReadPropertyAsSingle("posY", 0f);
         deletable = reader.ReadPropertyAsBoolean("deletable", true);
         movable = reader.ReadPropertyAsBoolean("movable", true);
      }

      /// <summary>
      /// Prüft, ob die gespeicherten Visualisierungsinformationen genutzt werden.
      /// </summary>
      public bool IsUsingStorage
      {
         get { return true; }
      }

      public void AfterRestoring()
      {
      }
      #endregion
   }
}
