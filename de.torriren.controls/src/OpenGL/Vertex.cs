/*
 * Defines two vertex layouts. One holds a double-precision texture coordinate, normal and
 * position. The other is the float layout that VboHelper uploads, with its color packed into one
 * uint.
 */
using System;
using System.Linq;
using OpenTK;

namespace de.torriren.controls.OpenGL
{
    struct VertexT2dN3dV3d
    {
        public Vector2d TexCoord;
        public Vector3d Normal;
        public Vector3d Position;

        public VertexT2dN3dV3d(Vector2d texcoord, Vector3d normal, Vector3d position)
        {
            TexCoord = texcoord;
            Normal = normal;
            Position = position;
        }
    }

    struct VertexSurface
    {
        public Vector3 position;
        public Vector3 normal;
        static Func<float, uint> conv = v => (uint)(Math.Max(0.0f, Math.Min(1.0f, v)) * 255);
        public uint color;
        public float physZVal;

        /// <summary>
        /// Each channel is clamped to 0..1, scaled by 255 and truncated, so 0.5 gives 127 and 1.2
        /// gives 255. Red sits in the lowest byte, which matches the four unsigned bytes GL reads
        /// at offset 24 on a little-endian machine.
        /// </summary>
        public void SetColor(float r, float g, float b, float a)                               
        {
            color = conv(r)         // R byte
                  | conv(g) << 8    // G byte
                  | conv(b) << 16   // B byte
                  | conv(a) << 24;  // A byte
        }

        /// <summary>
        /// These getters undo the packing done by SetColor.
        /// </summary>
        public int Red { get { return (int)(color & 0xFF); } }
        public int Green { get { return (int)((color >> 8) & 0xFF); } }
        public int Blue { get { return (int)((color >> 16) & 0xFF); } }
        public int Alpha { get { return (int)((color >> 24) & 0xFF); } } 
    }
}
