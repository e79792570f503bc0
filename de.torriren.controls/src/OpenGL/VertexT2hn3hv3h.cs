/*
 * Half-precision vertex of texture coordinate, normal and position, laid out in declared field
 * order.
 */
using System.Runtime.InteropServices;
using OpenTK;

namespace de.torriren.controls.OpenGL
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct VertexT2hN3hV3h
    {
        public Vector2h TexCoord;
        public Vector3h Normal;
        public Vector3h Position;
    }
}
