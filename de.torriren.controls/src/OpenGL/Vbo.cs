/*
 * Holds two integer buffer IDs and an element count as one value.
 */
using OpenTK.Graphics;

namespace de.torriren.controls.OpenGL
{
    internal struct Vbo
    {
        public int vboID;
        public int eboID;
        public int numElements;
    }
}
