using OpenTK.Graphics.OpenGL;

namespace de.torriren.controls.OpenGL
{
    /// <summary>
    /// This class builds a draw object from vertex and index data.
    /// </summary>
    internal sealed class VboShape : DrawableShape
    {
        // Vertecies and Indecies
        public VboShape(ref BeginMode primitives, ref VertexT2dN3dV3d[] vertices, ref uint[] indices, bool useDL)
            : base(useDL)
        {
            // Primitive type to draw
            PrimitiveMode = primitives;

            // Set the vertex data
            VertexArray = new VertexT2dN3dV3d[vertices.Length];
            // The shape gets its own arrays of the same lengths, so the caller can later reassign
            // or resize its arrays without changing the shape.
            for (uint i = 0; i < vertices.Length; i++)
            {
                VertexArray[i] = vertices[i];
            }

            // Set the index data
            IndexArray = new uint[indices.Length];
            for (uint i = 0; i < indices.Length; i++)
            {
                IndexArray[i] = indices[i];
            }
        }
    }
}
