using OpenTK.Graphics.OpenGL;

namespace de.torriren.controls.OpenGL
{
    /// <summary>
    /// Vertex and index data of one shape, drawn in immediate mode or, with useDL, through a
    /// display list compiled on the first Draw.
    /// </summary>
    internal abstract class DrawableShape
    {
        protected BeginMode PrimitiveMode;
        protected VertexT2dN3dV3d[] VertexArray;
        protected uint[] IndexArray;

        private readonly bool useDisplayList;
        private int displayList;

        protected DrawableShape(bool useDL)
        {
            useDisplayList = useDL;
        }

        public void Draw()
        {
            if (useDisplayList && displayList != 0)
            {
                GL.CallList(displayList);
                return;
            }
            if (useDisplayList)
            {
                displayList = GL.GenLists(1);
                GL.NewList(displayList, ListMode.CompileAndExecute);
            }
            GL.Begin(PrimitiveMode);
            foreach (uint i in IndexArray)
            {
                GL.TexCoord2(VertexArray[i].TexCoord);
                GL.Normal3(VertexArray[i].Normal);
                GL.Vertex3(VertexArray[i].Position);
            }
            GL.End();
            if (useDisplayList) GL.EndList();
        }
    }
}
