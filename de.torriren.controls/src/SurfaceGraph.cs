using System;
using System.Threading;
using System.Threading.Tasks;
using de.torriren.controls.OpenGL;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace de.torriren.controls
{
  /// <summary>
  /// Rendert eine übergebene Datenmatrix als Oberfläche in 3D.
  /// </summary>
  internal class SurfaceGraph : IDisposable
  {
    #region constants

    /// <summary>
    /// Histograms have this many bins; a value maps to bin (value - min) * (HIST_SIZE - 1) / (max -
    /// min), so the maximum lands in the last bin, 999.
    /// </summary>
    private const int HIST_SIZE = 1000;

    #endregion

    #region static fields

    /// <summary>
    /// Used whenever no colour source is set: a 256-step fade from opaque black at position 0 to
    /// opaque white at position 1.
    /// </summary>
    private static readonly IColorSource defColorSource;

    #endregion

    #region ctor and dtor
    static SurfaceGraph()
    {
      var fadeColorSource = new FadeColorSource(256);
      fadeColorSource.SetBasePoints(new[]
        {
          new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
          new ColorBasePoint(1f, 1f, 1f, 1f, 1f)
        });
      defColorSource = fadeColorSource;
    }

    private readonly int[] histogramZ = new int[HIST_SIZE];
    private readonly int[] histogramColor = new int[HIST_SIZE];

    /// <summary>
    /// Erzeugt eine Instanz.
    /// </summary>
    public SurfaceGraph(Display display)
    {
      // Defaults here must match the reset values in MouseController (zoom 20, camera X rotation
      // 40, surface rotation 15).
      CameraPosition = new Vector3(0, -2, 2);
      LightPosition = new Vector4(-2, 1, 3, 0);
      ZoomAngle = 20;
      CameraZRotation = 0;
      CameraXRotation = 40;
      SurfaceZRotation = 15;
      PhysicalWidth = 1f;
      PhysicalHeight = 1f;
      // Limits are fractions of the value range; 0 and 1 colour the full range.
      LowLimit = 0;
      HighLimit = 1;
      UseLight = true;
      UseSpecularReflections = true;

      // The display callbacks are wired before Initialize so that scene setup runs with these
      // defaults.
      this.display = display;
      display.SceneSetup = SceneSetup;
      display.UpdateScene = SceneUpdate;
      display.RenderScene = RenderScene;
      display.Initialize();
    }
    #endregion

    #region informational properties

    public float PhysicalMinimum { get { return physMin; } }

    public float PhysicalMaximum { get { return physMax; } }

    public float ColorDataMinimum { get { return colorMin; } }

    public float ColorDataMaximum { get { return colorMax; } }

    public int[] HistogramZ { get { return histogramZ; } }

    public int[] HistogramColor { get { return histogramColor; } }
    #endregion

    #region set data

    /// <summary>
    /// Order matters: a higher level includes every build step below it, since each Build method
    /// calls the next lower one at its end.
    /// </summary>
    private enum BuildLevel
    {
      None, Vbo, VertexColor, ColorHistogram, Normals, Heights, Surface
    }

    private BuildLevel resumeBuildLevel;
    private bool blockAutoBuild;

    /// <summary>
    /// Between SuspendBuild and ResumeBuild, setters only record the highest build level requested;
    /// the build is run once on resume.
    /// </summary>
    public void SuspendBuild()
    {
      resumeBuildLevel = BuildLevel.None;
      blockAutoBuild = true;
    }

    public void ResumeBuild()
    {
      // Only the highest recorded level is run, which also covers all lower steps; None runs
      // nothing.
      switch (resumeBuildLevel)
      {
        case BuildLevel.Surface:
          BuildSurface();
          break;
        case BuildLevel.Heights:
          BuildHeights();
          break;
        case BuildLevel.Normals:
          BuildNormals();
          break;
        case BuildLevel.ColorHistogram:
          BuildColorHistogram();
          break;
        case BuildLevel.VertexColor:
          BuildVertexColor();
          break;
        case BuildLevel.Vbo:
          BuildVbo();
          break;
      }
      blockAutoBuild = false;
    }

    private void NotifySuspendedBuildRequest(BuildLevel level)
    {
      // Keeps the maximum, so a later request for a smaller rebuild never hides an earlier larger
      // one.
      if (level > resumeBuildLevel)
        resumeBuildLevel = level;
    }

    /// <summary>
    /// Ruft einen ArrayAccessor2D mit den Höhenwerten ab, oder
    /// setzt einen neuen.
    /// </summary>
    /// <remarks>
    /// Setzt man die Höhenmatrix wird die ColorData-Matrix auf null gesetzt. Will
    /// man auch ColorData belegen, muss man diese Eigenschaft lediglich nach Data
    /// setzen.
    /// </remarks>
    public ArrayAccessor2D<float> Data
    {
      get
      {
        return data;
      }
      set
      {
        data = value;
        // Colour data is dropped because its size may no longer match the new height grid; set
        // ColorData again after Data.
        colorData = null;
        if (blockAutoBuild)
          NotifySuspendedBuildRequest(BuildLevel.Surface);
        else
          BuildSurface();
      }
    }

    /// <summary>
    /// Ruft den ArrayAccessor2D mit den Farbwerten ab oder
    /// setzt einen neuen (das kann auch null sein).
    /// </summary>
    public ArrayAccessor2D<float> ColorData
    {
      get
      {
        return colorData;
      }
      set
      {
        // The value is stored before the checks, so a rejected grid still stays in the field after
        // the exception.
        colorData = value;
        if (colorData != null)
        {
          // Colour data must have exactly the rows and columns of Data, because colours are
          // written per height vertex.
          if (data == null)
            throw new InvalidOperationException("You have to set 'Data' first.");
          if (colorData.Rows != data.Rows)
            throw new ArgumentException("The row count of the data and the color data are different.");
          if (colorData.Columns != data.Columns)
            throw new ArgumentException("The column count of the data and the color data are different.");
        }
        if (blockAutoBuild)
          NotifySuspendedBuildRequest(BuildLevel.ColorHistogram);
        else
          BuildColorHistogram();
      } 
    }

    /// <summary>
    /// Ruft den Skalierungsfaktor für die Z-Achse des Graphen ab, oder setzt diesen.
    /// </summary>
    public float ZScale
    {
      get 
      { 
        return zScale; 
      }
      set 
      {
        // wenn sich nichts ändert, brechen wir ab
        if (Math.Abs(zScale - value) < float.Epsilon) return;
        zScale = value;
        // ZScale hat keine Auswirkungen auf physZVal.
        if (blockAutoBuild)
          NotifySuspendedBuildRequest(BuildLevel.Heights);
      }
    }

    /// <summary>
    /// Ruft den Wert für den Z-Skalierungsfaktor für die physikalischen Z-Werte
    /// ab, oder setzt diesen.
    /// </summary>
    public float PhysicalZScale
    {
      get 
      { 
        return physicalZScale; 
      }
      set 
      {
        // wenn sich nichts ändert, brechen wir ab
        if (Math.Abs(physicalZScale - value) < float.Epsilon) return;
        physicalZScale = value;
        // physicalZScale wirkt sich sowohl in die Normalen aus, als auch in physZVal
        // deshalb müssen wir die Heights wieder neu aufbauen
        if (blockAutoBuild)
          NotifySuspendedBuildRequest(BuildLevel.Heights);
        else
          BuildHeights();
      }
    }

    /// <summary>
    /// Ruft die Breite in Cm ab, die für die physikalische Darstellung der Horizontal-
    /// achse in x-Richtung genutzt werden soll, oder setzt diese.
    /// </summary>
    public float PhysicalWidth { get; set; }

    /// <summary>
    /// Ruft die Tiefe in Cm ab, die für die physikalische Darstellung der Horizontalen
    /// in y-Richtung genutzt werden soll.
    /// </summary>
    public float PhysicalHeight { get; set; }

    /// <summary>
    /// Setzt die physikalische Ausdehnung für die Breite und die Höhe. Weiterhin werden
    /// der Surface neu aufgebaut und die entsprechenden VBOs ebenfalls.
    /// </summary>
    public void SetPhysicalSize(float width, float height)
    {
      // Setting PhysicalWidth or PhysicalHeight alone rebuilds nothing; only this method rebuilds
      // the surface.
      PhysicalWidth = width;
      PhysicalHeight = height;
      if (blockAutoBuild)
        NotifySuspendedBuildRequest(BuildLevel.Surface);
      else
        BuildSurface();
    }

    /// <summary>
    /// Ruft die Farbquelle ab, oder setzt diese.
    /// </summary>
    public IColorSource ColorSource
    {
      // Null means the default fade source.
      get { return colorSource ?? defColorSource; }
      set
      {
        colorSource = value;
        if (blockAutoBuild)
          NotifySuspendedBuildRequest(BuildLevel.VertexColor);
        else
          BuildVertexColor();
      }
    }

    /// <summary>
    /// Ruft den unteren Eckpunkts-Index in [0,1] für die Farbquelle ab, oder setzt diesen.
    /// </summary>
    public float LowLimit
    {
      get
      {
        return lowLimit;
      }
      set
      {
        // wenn sich nichts ändert, brechen wir ab
        if (Math.Abs(lowLimit - value) < float.Epsilon) return;
        // Only vertex colours and the VBO are rebuilt; geometry and histograms stay.
        lowLimit = value;
        if (blockAutoBuild)
          NotifySuspendedBuildRequest(BuildLevel.VertexColor);
        else
          BuildVertexColor();
      }
    }

    /// <summary>
    /// Ruft den oberen Eckpunkts-Index [0,1] für die Farbquelle ab, oder setzt diesen.
    /// </summary>
    public float HighLimit
    {
      get
      {
        return highLimit;
      }
      set
      {
        // wenn sich nichts ändert, brechen wir ab
        if (Math.Abs(highLimit - value) < float.Epsilon) return;
        highLimit = value;
        if (blockAutoBuild)
          NotifySuspendedBuildRequest(BuildLevel.VertexColor);
        else
          BuildVertexColor();
      }
    }

    /// <summary>
    /// Ruft den Offset für die Höhenwerte ab, oder setzt diesen.
    /// Diese Eigenschaft greift nur in die Rendering-Logik ein und braucht
    /// deshalb keinen Neuaufbau.
    /// </summary>
    public float ZOffset { get; set; }
    #endregion

    #region properties for view and lighting setup

    /// <summary>
    /// Ruft die Kamera-Position ab, oder setzt diese.
    /// </summary>
    public Vector3 CameraPosition { get; set; }

    /// <summary>
    /// Ruft den Zoom-Winkel ab, oder setzt diesen.
    /// </summary>
    public float ZoomAngle { get; set; }

    /// <summary>
    /// Ruft den Winkel um die X-Achse zur Kamera ab, oder setzt diesen.
    /// </summary>
    /// <remarks>
    /// Der Offset von -45&deg; für den Rotationswinkel ist darin begründet, dass bei der
    /// Kameraposition aus den Voreinstellungen Y-Achse und Z-Achse in der Bildschirmebene
    /// einen Winkel von 45&deg; einschließen.
    /// </remarks>
    public float CameraXRotation { get; set; }

    /// <summary>
    /// Ruft den Winkel um die Z-Achse zur Kamera ab, oder setzt diesen.
    /// </summary>
    public float CameraZRotation { get; set; }

    /// <summary>
    /// Ruft den Rotationswinkel um die Z-Achse des Surface ab, oder setzt diesen.
    /// </summary>
    public float SurfaceZRotation { get; set; }

    /// <summary>
    /// Ruft die Lichtposition ab, oder setzt diese.
    /// </summary>
    public Vector4 LightPosition { get; set; }
    #endregion

    #region properties for view offset and setup

    /// <summary>
    /// Ruft die Bildschirmposition des Graphen ab, oder setzt diese.
    /// </summary>
    public Vector3 ScreenOffset { get; set; }

    /// <summary>
    /// Ruft ab oder setzt, ob das Licht für die Darstellung des Graphen genutzt werden soll.
    /// </summary>
    public bool UseLight
    {
      get { return useLight; }
      set
      {
        // Light settings take effect only through a new scene setup, so the display is asked to
        // run it again.
        if (useLight == value) return;
        useLight = value;
        // Neue Lichtkonfiguration triggern
        if (display != null)
          display.TriggerSceneSetup();
      }
    }

    /// <summary>
    /// Ruft ab, oder setzt ob spekulare Reflektionen im Licht berücksichtigt werden sollen.
    /// </summary>
    public bool UseSpecularReflections
    {
      get { return useSpecularReflections; }
      set
      {
        if (useSpecularReflections == value) return;
        useSpecularReflections = value;
        // Neue Lichtkonfiguration triggern
        if (display != null)
          display.TriggerSceneSetup();
      }
    }
    #endregion

    public UpdateSceneCallback UpdateScene { get; set; }

    #region callbacks for OpenGL display object

    private void SceneSetup()
    {
      // Light ---------------------------------------------------------------
      GL.MatrixMode(MatrixMode.Modelview);
      GL.LoadIdentity();
      GL.Light(LightName.Light0, LightParameter.Position, LightPosition);
      GL.Light(LightName.Light0, LightParameter.Diffuse, new Color4(1f, 1f, 1f, 1f));
      // Black specular light turns highlights off while the material's specular stays set.
      GL.Light(LightName.Light0, LightParameter.Specular, UseSpecularReflections ? new Color4(1f, 1f, 1f, 1f) : new Color4(0f, 0f, 0f, 1f));
      GL.Enable(EnableCap.Light0);

      if (UseLight)
        GL.Enable(EnableCap.Lighting);
      else
        GL.Disable(EnableCap.Lighting);

      // andere Parameter ----------------------------------------------------
      GL.Enable(EnableCap.DepthTest);
      GL.ShadeModel(ShadingModel.Smooth);
      GL.Enable(EnableCap.LineSmooth);
      GL.Enable(EnableCap.CullFace);

      GL.Material(MaterialFace.Front, MaterialParameter.Ambient, new Color4(0.1f, 0.1f, 0.3f, 1f));
      GL.Material(MaterialFace.Front, MaterialParameter.Specular, new Color4(1f, 1f, 1f, 1f));
      GL.Material(MaterialFace.Front, MaterialParameter.Shininess, new[] { 50f });
      GL.Material(MaterialFace.Front, MaterialParameter.Diffuse, new Color4(.75f, .75f, .75f, 1f));

      // With ColorMaterial on, the per-vertex colours feed the material, so the heights' colours
      // show under lighting.
      GL.Enable(EnableCap.ColorMaterial);
    }

    private void SceneUpdate(double timedelta)
    {
      if (UpdateScene != null)
        UpdateScene(timedelta);

      // During layout the control may still have no size and so no aspect; the resize that gives
      // it one renders again.
      if (display.Width == 0 || display.Height == 0) return;

      // Kamera-Matrix
      Matrix4 lookat = Matrix4.LookAt(CameraPosition, new Vector3(0, 0, 0), new Vector3(0f, 1f, 0f));
      // Perspektive
      Matrix4 pers = Matrix4.CreatePerspectiveFieldOfView(ZoomAngle * (float) Math.PI/180, (float) display.Width/display.Height, .5f, 1000f);
      GL.MatrixMode(MatrixMode.Projection);
      GL.LoadIdentity();
      GL.MultMatrix(ref pers);
      GL.MultMatrix(ref lookat);
      // dreht die Bildschirmansicht
      GL.Rotate(CameraXRotation - 45f, Vector3.UnitX); 
      GL.Rotate(CameraZRotation, Vector3.UnitZ);
    }

    private void RenderScene()
    {
      GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit); //Clear Scene and Depth Buffer 

      //Set Model-Matrix and Light Position
      GL.MatrixMode(MatrixMode.Modelview);
      GL.LoadIdentity();

      // The light position is set again after loading the identity so it is fixed in eye space and
      // not rotated with the surface.
      GL.Light(LightName.Light0, LightParameter.Position, LightPosition);

      DrawSurface();
    }

    private void DrawSurface()
    {
      if (data == null) return;
      GL.PushMatrix();
      // Z scaling happens in GL, so ZScale needs no vertex rebuild; Normalize is enabled because
      // this scale distorts normal lengths.
      GL.Scale(1d, 1d, ZScale);
      GL.Translate(ScreenOffset);
      GL.Rotate(SurfaceZRotation, Vector3.UnitZ);
      GL.Translate(0, 0, ZOffset);
      // Centres the surface: x runs 0..1 and y runs 0..PhysicalHeight/PhysicalWidth, so both are
      // shifted by half.
      GL.Translate(-.5f, -.5f*(PhysicalHeight/PhysicalWidth), 0);
      GL.Enable(EnableCap.Normalize);
      VboHelper.Draw(surface);
      GL.Disable(EnableCap.Normalize);
      GL.PopMatrix();
    }
    #endregion

    #region private fields and methods for data building and handling

    // Surface-Elemente
    private Vbo surface;
    // Vertex-Array
    private VertexSurface[] vertices;
    // Index-Array
    private uint[] indices;
    // dataMin und Max
    private float dataMin, dataMax;
    // physikalisches Minimum und Maximum
    private float physMin;
    private float physMax;
    // Minimum und Maximum der Farbdaten
    private float colorMin, colorMax;

    private readonly Display display;
    // Daten
    private ArrayAccessor2D<float> data;
    // Versatz-Daten für Farbenberechung
    private ArrayAccessor2D<float> colorData;
    private float zScale;
    private float physicalZScale;
    private IColorSource colorSource;
    private float lowLimit;
    private float highLimit;
    private bool useLight;
    private bool useSpecularReflections;

    private volatile bool isDisposed;

    /// <summary>
    /// Erstellt ein neues Surface aus der geladenen Matrix.
    /// Dabei werden Vertices und Indices generiert sowie VBOs geladen.
    /// </summary>
    private void BuildSurface()
    {
      if (data == null) return;
      int w = data.Columns;
      int h = data.Rows;
      
      // Minimum und Maximum der Daten
      Limits dataLimits = DataHelper.Limits(data.Raw);
      dataMin = dataLimits.Low;
      dataMax = dataLimits.High;

      #region Populate Indices Array
      
      // Triangle-strip indices: each row pair yields 2*w indices, so h-1 row pairs need w*(h-1)*2.
      indices = new uint[w*(h-1)*2];

      uint uw = (uint) w;
      // Each iteration fills up to two rows, a left-to-right row and then a right-to-left row, so the
      // strip turns at the edges without breaks.
      Parallel.For(0, h/2, y2 =>
      {
        int y = y2 * 2;
        // Index block of row y starts at y*2*w; e.g. w=4, y=2 starts at 16.
        int i = y * w*2;
        // i ist der Index im indices-Array
        // v ist der Index im vertices-Array
        uint v = (uint) (y * w);
        for (int xb = 0; xb < w; xb++)
        {
          indices[i++] = v + uw; // Vertex ein Reihe unter v
          indices[i++] = v;
          v++;
        }
        if (y + 1 >= h - 1) return;
        // Reihe korrigieren
        i = (y + 1) * w*2;
        // After the first loop v is at the start of row y+1; adding w and counting down runs that
        // row backwards.
        v += uw;
        for (int xf = 0; xf < w; xf++)
        {
          v--;
           
          indices[i++] = v;
          indices[i++] = v + uw; // Vertex ein Reihe unter v
        }
      });
      #endregion

      #region Populate Vertices Array

      // Versatz für jeden Punkt in Rasterungs-Koordinaten
      float sx = 1f/(w - 1);
      float sy = (PhysicalHeight/PhysicalWidth)/(h - 1);

      vertices = new VertexSurface[w*h];

      // These limits give the range for height-based colouring.
      physMin = dataMin*PhysicalZScale;
      physMax = dataMax*PhysicalZScale;
      
      #region Erstelle Datenhistory

      // Erstelle Daten-Histogramm
      for (int i = 0; i < histogramZ.Length; i++)
        histogramZ[i] = 0;
      // If all heights are equal the divisor is zero, so the factor is zero and all go to bin 0.
      float histFactor = dataMax > dataMin ? (histogramZ.Length - 1)/(dataMax - dataMin) : 0f;
      var dataReader = data.Reader;
      // Parallel füllen der Datenarrays
      Parallel.For(0, h, y =>
      {
        float yPt = y*sy;
        int i = y*w;
        for (int x = 0; x < w; x++)
        {
          // Y-Werte ansteigend von hinten nach vorn
          float item = dataReader(y,x);
          // push histogram entry
          Interlocked.Increment(ref histogramZ[(int) ((item - dataMin) * histFactor)]);

          vertices[i].position.X = x*sx;
          vertices[i].position.Y = yPt;
          vertices[i].physZVal = item*PhysicalZScale;

          i++;
        }
      });
      #endregion
      
      #endregion

      BuildHeights();
    }

    /// <summary>
    /// Muss nach Aufruf von BuildSurface und nach Änderungen am Höhentransform aufgerufen werden.
    /// </summary>
    private void BuildHeights()
    {
      #region Height-Berechung
      if (data == null) return;
      int w = data.Columns;
      int h = data.Rows;

      // Always zero, so heights equal physZVal.
      float autoZOffset = 0;

      Parallel.For(0, h, v =>
        {
          int i = v*w;
          for (int u = 0; u < w; u++)
          {
            vertices[i].position.Z = vertices[i].physZVal - autoZOffset;
            i++;
          }
        });
      #endregion

      // Normalen sind abhängig von der Physical dataScale
      BuildNormals();
    }

    private void BuildNormals()
    {
      #region Normalen-Berechnung

      if (data == null) return;
      int w = data.Columns;
      int h = data.Rows;

      #region innere Quadrate
      // Inner vertices sum the normals of the four neighbouring faces; the sum is left
      // unnormalised, as GL Normalize rescales it when drawing.
      Parallel.For(1, h - 1, y =>
      {
        int i = y*w + 1;
        for (int x = 1; x < w - 1; x++)
        {
          Vector3 n1, n2, n3, n4;
          Helper3D.ComputeFaceNormal(ref vertices[i - 1].position, ref vertices[i].position, ref vertices[i + w].position, out n1);
          Helper3D.ComputeFaceNormal(ref vertices[i - w].position, ref vertices[i].position, ref vertices[i - 1].position, out n2);
          Helper3D.ComputeFaceNormal(ref vertices[i + w].position, ref vertices[i].position, ref vertices[i + 1].position, out n3);
          Helper3D.ComputeFaceNormal(ref vertices[i + 1].position, ref vertices[i].position, ref vertices[i - w].position, out n4);
          vertices[i].normal = n1 + n2 + n3 + n4;
          i++;
        }
      });
      #endregion

      #region Normalisierung der Randpunkte

      // Oberer, unterer Rand (äußeres vertical)
      int i;
      for (int x = 1; x < w - 1; x++)
      {
        i = x;
        Vector3 n1, n2;
        Helper3D.ComputeFaceNormal(ref vertices[i - 1].position, ref vertices[i].position, ref vertices[i + w].position, out n1);
        Helper3D.ComputeFaceNormal(ref vertices[i + w].position, ref vertices[i].position, ref vertices[i + 1].position, out n2);
        vertices[i].normal = n1 + n2;
        i = w*(h - 1) + x;
        Helper3D.ComputeFaceNormal(ref vertices[i - w].position, ref vertices[i].position, ref vertices[i - 1].position, out n1);
        Helper3D.ComputeFaceNormal(ref vertices[i + 1].position, ref vertices[i].position, ref vertices[i - w].position, out n2);
        vertices[i].normal = n1 + n2;
      }

      // Linker, rechter Rand (äußeres horizontal)
      for (int y = 1; y < h - 1; y++)
      {
        i = y*w;
        Vector3 n1, n2;
        Helper3D.ComputeFaceNormal(ref vertices[i + 1].position, ref vertices[i].position, ref vertices[i - w].position, out n1);
        Helper3D.ComputeFaceNormal(ref vertices[i + w].position, ref vertices[i].position, ref vertices[i + 1].position, out n2);
        vertices[i].normal = n1 + n2;
        i = (y + 1)*w - 1;
        Helper3D.ComputeFaceNormal(ref vertices[i - w].position, ref vertices[i].position, ref vertices[i - 1].position, out n1);
        Helper3D.ComputeFaceNormal(ref vertices[i - 1].position, ref vertices[i].position, ref vertices[i + w].position, out n2);
        vertices[i].normal = n1 + n2;
      }

      // Eckpunkte
      // links-oben
      Helper3D.ComputeFaceNormal(ref vertices[w].position, ref vertices[0].position, ref vertices[1].position, out vertices[0].normal);
      // rechts-oben
      Helper3D.ComputeFaceNormal(ref vertices[w - 2].position, ref vertices[w - 1].position, ref vertices[2 * w - 1].position, out vertices[w - 1].normal);
      // links-unten
      Helper3D.ComputeFaceNormal(ref vertices[w * (h - 1) + 1].position, ref vertices[w * (h - 1)].position, ref vertices[w * (h - 2)].position, out vertices[w * (h - 1)].normal);
      // rechts-unten
      Helper3D.ComputeFaceNormal(ref vertices[w * (h - 1) - 1].position, ref vertices[w * h - 1].position, ref vertices[w * h - 2].position, out vertices[w * h - 1].normal);

      #endregion
      #endregion

      BuildColorHistogram();
    }

    /// <summary>
    /// Always clears the colour histogram; without colour data it stays empty and the colour range
    /// falls back to 0..1.
    /// </summary>
    private void BuildColorHistogram()
    {
      // Erstelle Daten-Histogramm
      for (int i = 0; i < histogramColor.Length; i++)
        histogramColor[i] = 0;

      if (colorData != null)
      {
        Limits limits = DataHelper.Limits(colorData.Raw);
        colorMin = limits.Low;
        colorMax = limits.High;

        float histFactor = colorMax > colorMin ? (histogramColor.Length - 1) / (colorMax - colorMin) : 0f;

        int xMax = colorData.Columns;
        int yMax = colorData.Rows;

        var cDataReader = colorData.Reader;
        for (int y = 0; y < yMax; y++)
          for (int x = 0; x < xMax; x++)
          {
            float item = cDataReader(y, x);
            histogramColor[(int) ((item - colorMin) * histFactor)]++;
          }
      }
      else
      {
        colorMin = 0;
        colorMax = 1;
      }
      
      BuildVertexColor();
    }

    private void BuildVertexColor()
    {
      if (data == null) return;
      int w = data.Columns;
      int h = data.Rows;

      // Wenn ColorData gesetzt ist, wird die Farbquelle adaptiert an den Bereich der Daten, 
      // die mit LowLimit und HighLimit eingegrenzt wurden.
      // Ansonsten wird die Farbquelle adaptiert an den Bereich der Höhenwerte, die 
      // mit LowLimit und HighLimit eingegrenzt wurden.
      var cs = ColorSource ?? defColorSource;
      if (colorData != null)
      {
        float range = colorMax - colorMin;
        // LowLimit and HighLimit pick part of the value range; e.g. range 0..10 with limits 0.2
        // and 0.8 maps 2..8 across the colour scale.
        var wCs = cs.AdaptMinMax(colorMin + range*LowLimit, colorMin + range*HighLimit);
        var cDataReader = colorData.Reader;
        Parallel.For(0, h, y =>
        {
          int i = y * w;
          for (int x = 0; x < w; x++)
          {
            wCs.SetColorUInt32(cDataReader(y, x), out vertices[i].color);
            i++;
          }
        });
      }
      else
      {
        float range = physMax - physMin;
        var wCs = cs.AdaptMinMax(physMin + range * LowLimit, physMin + range * HighLimit);
        Parallel.For(0, h, y =>
        {
          int i = y * w;
          for (int x = 0; x < w; x++)
          {
            wCs.SetColorUInt32(vertices[i].physZVal, out vertices[i].color);
            i++;
          }
        });
      }

      BuildVbo();
    }

    private void BuildVbo()
    {
      // The old buffer is freed before loading, so each rebuild holds only one VBO.
      VboHelper.Destroy(ref surface);
      surface = VboHelper.Load(vertices, indices);
    }
    #endregion


    #region IDisposable Support
    
    public bool IsDisposed { get { return isDisposed; } }

    public void Dispose()
    {
      // A second call does nothing.
      if (isDisposed) return;
      isDisposed = true;

      VboHelper.Destroy(ref surface);

      indices = null;
      vertices = null;
    }

    #endregion
  }
}
