/*
 * Merges separately built blocks of vertices and indices into one vertex array and one index
 * array. Each chunk's indices refer only to its own vertices. GetArray first sizes the outputs
 * from all chunks, then copies the chunks in list order, shifting each chunk's indices by the
 * number of vertices placed before it.
 */
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;

namespace de.torriren.controls.OpenGL
{
    internal class Chunk
    {
        public VertexT2dN3dV3d[] Vertices;
        public uint[] Indices;

        public uint VertexCount { get { return (uint)Vertices.Length; } }
        public uint IndexCount { get { return (uint)Indices.Length; } }

        public Chunk(uint vertexcount, uint indexcount)
        {
            Vertices =  new VertexT2dN3dV3d[vertexcount];
            Indices = new uint[indexcount];
        }
        /// <summary>
        /// Copies into new arrays, so later writes to the caller's array slots do not reach this
        /// chunk.
        /// </summary>
        public Chunk(ref VertexT2dN3dV3d[] vbo, ref uint[] ibo)
        {
            Vertices = new VertexT2dN3dV3d[vbo.Length];
            for (int i = 0; i < Vertices.Length; i++)
                Vertices[i] = vbo[i];
            Indices = new uint[ibo.Length];
            for (int i = 0; i < Indices.Length; i++)
                Indices[i] = ibo[i];
        }

        public static void GetArray(ref List<Chunk> c, out VertexT2dN3dV3d[] vbo, out uint[] ibo)
        {
            // The first pass only totals the counts, so both output arrays are allocated once at
            // their exact size.
            uint vc = 0, ic = 0;
            foreach (var chunk in c)
            {
                vc += chunk.VertexCount; ic += chunk.IndexCount;
            }
            vbo = new VertexT2dN3dV3d[vc];
            ibo = new uint[ic];
            vc = 0; ic = 0;
            foreach (var chunk in c)
            {
                for (int i = 0; i < chunk.Vertices.Length; i++)
                    vbo[vc + i] = chunk.Vertices[i];
                for (int i = 0; i < chunk.Indices.Length; i++)
                    ibo[ic + i] = chunk.Indices[i] + vc;
                vc += chunk.VertexCount; ic += chunk.IndexCount;
            }
        }
    }
}
