/*
 * Float vertex of texture coordinate, normal and position, laid out in declared field order.
 */
using System.Runtime.InteropServices;
using OpenTK;

namespace de.torriren.controls.OpenGL
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct VertexT2fN3fV3f
    {
        public Vector2 TexCoord;
        public Vector3 Normal;
        public Vector3 Position;
    }
}
