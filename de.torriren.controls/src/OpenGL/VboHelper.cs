/*
 * Uploads surface vertices and triangle-strip indices into two static OpenGL buffers, draws them
 * with fixed-function client arrays, and frees them again. Load fills a Vbo handle with both
 * buffer ids and the index count. Draw reads that handle and does nothing while either id is zero.
 * Destroy deletes the buffers and zeroes the ids, so any later Draw or Destroy on that handle does
 * nothing. All calls need a current GL context.
 */
using System;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace de.torriren.controls.OpenGL
{
    class VboHelper
    {
        /// <summary>
        /// Byte size of one VertexSurface, computed once and used both for the upload size and as
        /// the attribute stride in Draw.
        /// </summary>
        private static readonly int stride = BlittableValueType.StrideOf(new VertexSurface[0]);

        public static Vbo Load(VertexSurface[] vertices, uint[] elements)                          
        {                
            Vbo handle = new Vbo();

            GL.GenBuffers(1, out handle.vboID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, handle.vboID);                                                              
            GL.BufferData<VertexSurface>(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Length * stride),
                      vertices, BufferUsageHint.StaticDraw);                       
           
            int vertSize;                                                
            GL.GetBufferParameter(BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out vertSize);
            // Compares the size GL reports for the bound buffer with the bytes sent, so a failed
            // upload raises an exception at load time instead of producing a bad draw later.
            if (vertices.Length * stride != vertSize)
                throw new ApplicationException("Vertex data not uploaded correctly");

            GL.GenBuffers(1, out handle.eboID);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, handle.eboID);
            GL.BufferData(BufferTarget.ElementArrayBuffer, 
                        (IntPtr)(elements.Length * sizeof(uint)), elements,
                        BufferUsageHint.StaticDraw);

            int indexSize;
            GL.GetBufferParameter(BufferTarget.ElementArrayBuffer,
                                        BufferParameterName.BufferSize, out indexSize);
            if (elements.Length * sizeof(uint) != indexSize)
                throw new ApplicationException("Element data not uploaded correctly");

            handle.numElements = elements.Length;                                       

            return handle;
        }

        public static void Draw(Vbo handle)
        {
            if (handle.vboID == 0 || handle.eboID == 0)
                return;

            GL.EnableClientState(ArrayCap.VertexArray);
            GL.EnableClientState(ArrayCap.NormalArray);
            GL.EnableClientState(ArrayCap.ColorArray);

            GL.BindBuffer(BufferTarget.ArrayBuffer, handle.vboID);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, handle.eboID);
          
            // The offsets follow VertexSurface's field order: three floats of position at 0, three
            // floats of normal at 12, and the packed color as four bytes at 24. physZVal comes
            // after the color and is not passed to GL.
            GL.VertexPointer(3, VertexPointerType.Float, stride, new IntPtr(0));
            GL.NormalPointer(NormalPointerType.Float, stride, new IntPtr(12));
            GL.ColorPointer(4, ColorPointerType.UnsignedByte, stride, new IntPtr(24));

            // numElements counts indices, not triangles; SurfaceGraph builds them as one triangle
            // strip.
            GL.DrawElements(BeginMode.TriangleStrip, handle.numElements, DrawElementsType.UnsignedInt, IntPtr.Zero);

            // Client states are switched off again so later fixed-function draws do not read these
            // arrays. Both buffers stay bound.
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.NormalArray);
            GL.DisableClientState(ArrayCap.ColorArray);
        }

        public static void Destroy(ref Vbo handle)
        {
            if (handle.vboID != 0)
            {
                GL.DeleteBuffers(1, ref handle.vboID);
                handle.vboID = 0;
            }

            if (handle.eboID != 0)
            {
                GL.DeleteBuffers(1, ref handle.eboID);
                handle.eboID = 0;
            }

            handle.numElements = 0;
        }
    }
}
