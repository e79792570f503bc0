/*
 * Saves an incoming image or matrix as a deflate-compressed TIFF file from inside a dataflow node.
 * Work reads a FileInfo token and an image token, picks the WriteTiff overload that matches both
 * the image port's SupportedDataType and the value's runtime type, and fires the output trigger
 * only when that write reports success. Each overload sets the TIFF tags for its sample width and
 * channel count, then packs the channel planes row by row into one interleaved byte buffer through
 * Write8Bit, Write16Bit or Write32Bit, and writes that buffer as strip 0. The target file is
 * shared through the file field, which Work sets before any overload runs. OnStore and OnRestore
 * save and reload the file path.
 */
using System;
using System.IO;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Persistence;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using BitMiracle.LibTiff.Classic;

namespace SoltaNor.Lib.Imaging.IO
{
	using Compression = BitMiracle.LibTiff.Classic.Compression;

	#region Factory class

	[ResourceNodeInfo("Imaging_IO")]
	public class NTiffDrain : VisualNode
	{
		#region constructor
		public NTiffDrain()
			: base(true, false)
		{
			this.triggerIP = new TriggerInPort(this);
			this.triggerOP = new TriggerOutPort(this);
			// The file port carries a FileInfo, while the image port accepts nine types: 8-bit,
			// 16-bit and float data, each as ARGB, RGB or single-channel matrix. Work has one
			// branch for each of them.
			this.fileIP = new InPort(this, "file", typeof(FileInfo));
			this.imageIP = new InPort(this, "image",
				typeof(ARGBImage),
					typeof(RGBImage),
					typeof(Matrix<byte>),
					typeof(ARGBImage16),
					typeof(RGBImage16),
					typeof(Matrix<ushort>),
					typeof(ARGBImage32),
					typeof(RGBImage32),
					typeof(Matrix<float>));

			// for persistence purposes only
			base.AttachExtension(new SoltaNor.Core.InPortPersistenceExt());

		}
		#endregion
		#region visualization
		/// <summary>
		/// The image port is placed at left slot 0 and the file port at left slot 1. The trigger
		/// ports get no PortVisualization here.
		/// </summary>
		protected override void InitVisualization(NodeVisualization nVis)
		{
			((ExtensibleObject<Core.IPort>)this.imageIP).AttachExtension(
					new PortVisualization(PortOrientation.LEFT, 0)
			);
			((ExtensibleObject<Core.IPort>)this.fileIP).AttachExtension(
					new PortVisualization(PortOrientation.LEFT, 1)
			);
		}
		#endregion
		#region node behavior

		public override void Work(TokenSet ts)
		{
			// If the trigger port does not allow work, the method returns without touching the
			// file field, writing anything or firing the trigger.
			if (!this.triggerIP.IsWorkingAllowed) return;

			Token tFile = ts[this.fileIP];
			Token tImage = ts[this.imageIP];

			// Passing null as the fallback leaves file null when the token holds no FileInfo. That
			// case skips every write below. The field is assigned even when no image matches, so
			// OnStore may later persist this path.
			this.file = tFile.GetValue<FileInfo>(null);

			bool triggerAllowed = false;

			// A branch runs only when the port's SupportedDataType and the value's runtime type
			// both equal the same type. If no pair matches, triggerAllowed stays false, nothing is
			// written and no trigger fires.
			if (file != null && tImage.Value != null)
			{
				if (imageIP.SupportedDataType == typeof(ARGBImage) && tImage.Value is ARGBImage)
				{
					triggerAllowed = WriteTiff((ARGBImage)tImage.Value);
				}
				else
					if (imageIP.SupportedDataType == typeof(RGBImage) && tImage.Value is RGBImage)
					{
						triggerAllowed = WriteTiff((RGBImage)tImage.Value);
					}
					else
						if (imageIP.SupportedDataType == typeof(Matrix<byte>) && tImage.Value is Matrix<byte>)
						{
							triggerAllowed = WriteTiff((Matrix<byte>)tImage.Value);
						}
						else
							if (imageIP.SupportedDataType == typeof(ARGBImage16) && tImage.Value is ARGBImage16)
							{
								triggerAllowed = WriteTiff((ARGBImage16)tImage.Value);
							}
							else
								if (imageIP.SupportedDataType == typeof(RGBImage16) && tImage.Value is RGBImage16)
								{
									triggerAllowed = WriteTiff((RGBImage16)tImage.Value);
								}
								else
									if (imageIP.SupportedDataType == typeof(Matrix<ushort>) && tImage.Value is Matrix<ushort>)
									{
										triggerAllowed = WriteTiff((Matrix<ushort>)tImage.Value);
									}
									else if (imageIP.SupportedDataType == typeof(ARGBImage32) && tImage.Value is ARGBImage32)
									{
										triggerAllowed = WriteTiff((ARGBImage32)tImage.Value);
									}
									else if (imageIP.SupportedDataType == typeof(RGBImage32) && tImage.Value is RGBImage32)
									{
										triggerAllowed = WriteTiff((RGBImage32)tImage.Value);
									}
									else if (imageIP.SupportedDataType == typeof(Matrix<float>) && tImage.Value is Matrix<float>)
									{
										triggerAllowed = WriteTiff((Matrix<float>)tImage.Value);
									}
			}
			// The downstream trigger fires only after WriteTiff returned true, so later nodes can
			// rely on the file having been written in this call.
			if (triggerAllowed)
			{
				this.triggerOP.Trigger(ts);
			}
		}


		/// <summary>
		/// Writes a single-channel 8-bit unsigned grayscale TIFF with MINISBLACK photometric, where
		/// 0 is black. The whole image goes out as one strip, with one byte per pixel in row-major
		/// order.
		/// </summary>
		private bool WriteTiff(Matrix<byte> img)
		{

			Tiff tiff = Tiff.Open(this.file.FullName, "w");
			// A null Tiff from Open means the file could not be created. The method then returns
			// false so that Work does not trigger.
			if (tiff == null) return false;

			int width = img.Width;
			int height = img.Height;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
			tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.UINT);

			// The matrix is converted to byte[x, y]. The first index is the column, which is how
			// Write8Bit reads it.
			byte[,] imgArray = (byte[,])img;
			byte[] buffer = new byte[width * height];
			int offset = 0;

			for (int y = 0; y < height; y++)
			{
				Write8Bit(imgArray, y, width, 1, 0, buffer, offset);
				offset += width;
			}

			// WriteEncodedStrip returns the number of bytes written, or a non-positive value on
			// error. Only a positive count counts as success.
			bool success = tiff.WriteEncodedStrip(0, buffer, buffer.Length) > 0;

			tiff.Close();
			tiff.Dispose();

			return success;
		}


		/// <summary>
		/// Writes 8-bit RGB with three interleaved samples per pixel. Width and height come from
		/// the R plane, so the G and B planes must be at least that large or the copy loop runs out
		/// of range.
		/// </summary>
		private bool WriteTiff(RGBImage img)
		{

			Tiff tiff = Tiff.Open(this.file.FullName, "w");
			if (tiff == null) return false;

			int width = img.R.Width;
			int height = img.R.Height;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
			tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.UINT);

			byte[,] rImg = (byte[,])img.R;
			byte[,] gImg = (byte[,])img.G;
			byte[,] bImg = (byte[,])img.B;

			// Example: a 4×2 image needs 4*2*3 = 24 bytes. Row y starts at byte y*12.
			byte[] buffer = new byte[width * height * 3];
			int offset = 0;

			for (int y = 0; y < height; y++)
			{
				// Each call fills one channel of the current row. Channel c of pixel x lands at
				// offset + c + 3x, so R, G and B end up interleaved as RGBRGB….
				Write8Bit(rImg, y, width, 3, 0, buffer, offset);
				Write8Bit(gImg, y, width, 3, 1, buffer, offset);
				Write8Bit(bImg, y, width, 3, 2, buffer, offset);

				offset += width * 3;
			}

			bool success = tiff.WriteEncodedStrip(0, buffer, buffer.Length) > 0;

			tiff.Close();
			tiff.Dispose();

			return success;
		}


		/// <summary>
		/// Writes 8-bit RGBA with four samples per pixel. The fourth sample is tagged as
		/// unassociated alpha, meaning the color values are not premultiplied by it. Dimensions are
		/// taken from the R plane.
		/// </summary>
		private bool WriteTiff(ARGBImage img)
		{

			Tiff tiff = Tiff.Open(this.file.FullName, "w");
			if (tiff == null) return false;

			int width = img.R.Width;
			int height = img.R.Height;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, 4);
			// EXTRASAMPLES declares one extra sample beyond the three RGB ones. Without it, a
			// four-sample RGB file would not state what the fourth value means.
			tiff.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.UNASSALPHA });
			tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.UINT);

			byte[,] rImg = (byte[,])img.R;
			byte[,] gImg = (byte[,])img.G;
			byte[,] bImg = (byte[,])img.B;
			byte[,] aImg = (byte[,])img.A;

			byte[] buffer = new byte[width * height * 4];
			int offset = 0;

			for (int y = 0; y < height; y++)
			{
				// Write order does not matter because each channel writes only its own slot. Here
				// alpha sits at slot 3, after R, G and B.
				Write8Bit(rImg, y, width, 4, 0, buffer, offset);
				Write8Bit(gImg, y, width, 4, 1, buffer, offset);
				Write8Bit(bImg, y, width, 4, 2, buffer, offset);
				Write8Bit(aImg, y, width, 4, 3, buffer, offset);

				offset += width * 4;
			}

			bool success = tiff.WriteEncodedStrip(0, buffer, buffer.Length) > 0;

			tiff.Close();
			tiff.Dispose();

			return success;
		}


		/// <summary>
		/// Writes 16-bit unsigned grayscale. Each pixel takes two bytes, so a row advances the
		/// offset by width*2.
		/// </summary>
		private bool WriteTiff(Matrix<ushort> img)
		{

			Tiff tiff = Tiff.Open(this.file.FullName, "w");
			if (tiff == null) return false;

			int width = img.Width;
			int height = img.Height;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
			tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.UINT);

			ushort[,] imgArray = (ushort[,])img;
			byte[] buffer = new byte[width * height * 2];
			int offset = 0;

			for (int y = 0; y < height; y++)
			{
				// Write16Bit converts each value with BitConverter, so the sample bytes follow the
				// running platform's byte order.
				Write16Bit(imgArray, y, width, 1, 0, buffer, offset);
				offset += width * 2;
			}

			bool success = tiff.WriteEncodedStrip(0, buffer, buffer.Length) > 0;

			tiff.Close();
			tiff.Dispose();

			return success;
		}


		/// <summary>
		/// Writes 16-bit RGB. Each pixel takes 6 bytes, 2 per channel, and the dimensions come from
		/// the R plane.
		/// </summary>
		private bool WriteTiff(RGBImage16 img)
		{

			Tiff tiff = Tiff.Open(this.file.FullName, "w");
			if (tiff == null) return false;

			int width = img.R.Width;
			int height = img.R.Height;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
			tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.UINT);

			ushort[,] rImg = (ushort[,])img.R;
			ushort[,] gImg = (ushort[,])img.G;
			ushort[,] bImg = (ushort[,])img.B;

			// Example: a 10×5 image needs 10*5*2*3 = 300 bytes, and each row occupies 60 of them.
			byte[] buffer = new byte[width * height * 2 * 3];
			int offset = 0;

			for (int y = 0; y < height; y++)
			{
				Write16Bit(rImg, y, width, 3, 0, buffer, offset);
				Write16Bit(gImg, y, width, 3, 1, buffer, offset);
				Write16Bit(bImg, y, width, 3, 2, buffer, offset);

				offset += width * 2 * 3;
			}

			bool success = tiff.WriteEncodedStrip(0, buffer, buffer.Length) > 0;

			tiff.Close();
			tiff.Dispose();

			return success;
		}


		/// <summary>
		/// Writes 16-bit RGBA with unassociated alpha as the fourth sample. Each pixel takes 8
		/// bytes, and the dimensions come from the R plane.
		/// </summary>
		private bool WriteTiff(ARGBImage16 img)
		{

			Tiff tiff = Tiff.Open(this.file.FullName, "w");
			if (tiff == null) return false;

			int width = img.R.Width;
			int height = img.R.Height;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, 4);
			tiff.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.UNASSALPHA });
			tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.UINT);

			ushort[,] rImg = (ushort[,])img.R;
			ushort[,] gImg = (ushort[,])img.G;
			ushort[,] bImg = (ushort[,])img.B;
			ushort[,] aImg = (ushort[,])img.A;

			byte[] buffer = new byte[width * height * 2 * 4];
			int offset = 0;

			for (int y = 0; y < height; y++)
			{
				Write16Bit(rImg, y, width, 4, 0, buffer, offset);
				Write16Bit(gImg, y, width, 4, 1, buffer, offset);
				Write16Bit(bImg, y, width, 4, 2, buffer, offset);
				Write16Bit(aImg, y, width, 4, 3, buffer, offset);

				offset += width * 2 * 4;
			}

			bool success = tiff.WriteEncodedStrip(0, buffer, buffer.Length) > 0;

			tiff.Close();
			tiff.Dispose();

			return success;

		}


		/// <summary>
		/// Writes a 32-bit IEEE floating-point grayscale TIFF. SAMPLEFORMAT IEEEFP tells readers
		/// that the 4-byte samples are floats rather than integers.
		/// </summary>
		private bool WriteTiff(Matrix<float> img)
		{

			Tiff tiff = Tiff.Open(this.file.FullName, "w");
			if (tiff == null) return false;

			int width = img.Width;
			int height = img.Height;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 32);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
			tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.IEEEFP);

			float[,] imgArray = (float[,])img;
			// Four bytes per float pixel. For example, a 3×2 matrix needs 24 bytes.
			byte[] buffer = new byte[width * height * 4];
			int offset = 0;

			for (int y = 0; y < height; y++)
			{
				Write32Bit(imgArray, y, width, 1, 0, buffer, offset);
				offset += width * 4;
			}

			bool success = tiff.WriteEncodedStrip(0, buffer, buffer.Length) > 0;

			tiff.Close();
			tiff.Dispose();

			return success;
		}


		/// <summary>
		/// Writes 32-bit float RGB. Each pixel takes 12 bytes, and the dimensions come from the R
		/// plane.
		/// </summary>
		private bool WriteTiff(RGBImage32 img)
		{

			Tiff tiff = Tiff.Open(this.file.FullName, "w");
			if (tiff == null) return false;

			int width = img.R.Width;
			int height = img.R.Height;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 32);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
			tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.IEEEFP);

			float[,] rImg = (float[,])img.R;
			float[,] gImg = (float[,])img.G;
			float[,] bImg = (float[,])img.B;

			byte[] buffer = new byte[width * height * 4 * 3];
			int offset = 0;

			for (int y = 0; y < height; y++)
			{
				// With samplesPerPixel 3, channel c of pixel x starts at offset + 4c + 12x. So G
				// of pixel 1 sits at offset + 16.
				Write32Bit(rImg, y, width, 3, 0, buffer, offset);
				Write32Bit(gImg, y, width, 3, 1, buffer, offset);
				Write32Bit(bImg, y, width, 3, 2, buffer, offset);

				offset += width * 4 * 3;
			}

			bool success = tiff.WriteEncodedStrip(0, buffer, buffer.Length) > 0;

			tiff.Close();
			tiff.Dispose();

			return success;
		}


		/// <summary>
		/// Writes 32-bit float RGBA with unassociated alpha. Each pixel takes 16 bytes, and the
		/// dimensions come from the R plane.
		/// </summary>
		private bool WriteTiff(ARGBImage32 img)
		{

			Tiff tiff = Tiff.Open(this.file.FullName, "w");
			if (tiff == null) return false;

			int width = img.R.Width;
			int height = img.R.Height;

			tiff.SetField(TiffTag.IMAGEWIDTH, width);
			tiff.SetField(TiffTag.IMAGELENGTH, height);
			tiff.SetField(TiffTag.COMPRESSION, Compression.DEFLATE);
			tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
			tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
			tiff.SetField(TiffTag.BITSPERSAMPLE, 32);
			tiff.SetField(TiffTag.SAMPLESPERPIXEL, 4);
			tiff.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.UNASSALPHA });
			tiff.SetField(TiffTag.SAMPLEFORMAT, SampleFormat.IEEEFP);

			float[,] rImg = (float[,])img.R;
			float[,] gImg = (float[,])img.G;
			float[,] bImg = (float[,])img.B;
			float[,] aImg = (float[,])img.A;

			// Example: a 2×2 image needs 2*2*4*4 = 64 bytes, and each row takes 32 of them.
			byte[] buffer = new byte[width * height * 4 * 4];
			int offset = 0;

			for (int y = 0; y < height; y++)
			{
				Write32Bit(rImg, y, width, 4, 0, buffer, offset);
				Write32Bit(gImg, y, width, 4, 1, buffer, offset);
				Write32Bit(bImg, y, width, 4, 2, buffer, offset);
				Write32Bit(aImg, y, width, 4, 3, buffer, offset);

				offset += width * 4 * 4;
			}

			bool success = tiff.WriteEncodedStrip(0, buffer, buffer.Length) > 0;

			tiff.Close();
			tiff.Dispose();

			return success;

		}


		/// <summary>
		/// Copies one row of one channel into an interleaved buffer. offset is the row's first byte
		/// and sample is the channel slot within a pixel. Successive pixels are samplesPerPixel
		/// bytes apart. Example: samplesPerPixel 4, sample 3, offset 0 writes alpha bytes at 3, 7,
		/// 11, ….
		/// </summary>
		private static void Write8Bit(byte[,] src, int y, int width, int samplesPerPixel, int sample, byte[] target, int offset)
		{
			int i = offset + sample;

			for (int x = 0; x < width; x++)
			{
				// The source is indexed as [x, y], column first. Swapping the indices would
				// transpose the image, or go out of range when it is not square.
				target[i] = src[x, y];
				i += samplesPerPixel;
			}
		}


		/// <summary>
		/// Same as Write8Bit but with two bytes per sample. Both the starting slot and the
		/// per-pixel stride are doubled. Example: RGB with sample 2 starts at offset + 4 and steps
		/// 6 bytes.
		/// </summary>
		private static void Write16Bit(ushort[,] src, int y, int width, int samplesPerPixel, int sample, byte[] target, int offset)
		{
			int i = offset + sample * 2;

			for (int x = 0; x < width; x++)
			{
				// GetBytes allocates a 2-byte array for each pixel, ordered by the platform's
				// endianness. CopyTo then places both bytes at i.
				byte[] byteData = BitConverter.GetBytes(src[x, y]);

				byteData.CopyTo(target, i);

				i += (samplesPerPixel * 2);
			}
		}


		/// <summary>
		/// Float counterpart of Write16Bit with four bytes per sample. For instance, RGBA with
		/// sample 1 starts at offset + 4 and steps 16 bytes.
		/// </summary>
		private static void Write32Bit(float[,] src, int y, int width, int samplesPerPixel, int sample, byte[] target, int offset)
		{
			int i = offset + sample * 4;

			for (int x = 0; x < width; x++)
			{
				byte[] byteData = BitConverter.GetBytes(src[x, y]);

				byteData.CopyTo(target, i);

				i += (samplesPerPixel * 4);
			}
		}

		#endregion

		#region persistence
		/// <summary>
		/// Persists only the full path of the file from the last Work call, stored under the "file"
		/// key. Nothing is written while that field is null.
		/// </summary>
		public override void OnStore(IPropertyWriter pw)
		{
			base.OnStore(pw);
			if (this.file != null) pw.WriteProperty("file", this.file.FullName);
		}

		/// <summary>
		/// The base state is restored first. A stored path is then pushed as a FileInfo token onto
		/// the file port, so that the next Work call picks it up. The path is not checked for
		/// existence here.
		/// </summary>
		public override void OnRestore(IPropertyReader pr)
		{
			base.OnRestore(pr);
			string fileName = pr.ReadPropertyAsString("file", null);
			if (fileName != null)
			{
				this.fileIP.UpdateToken(new Token(new FileInfo(fileName)));
			}
		}
		#endregion
		#region fields
		/// <summary>
		/// The two trigger ports gate Work and signal completion. The two data ports feed it. All
		/// four are assigned once in the constructor.
		/// </summary>
		private readonly TriggerInPort triggerIP = null;
		private readonly TriggerOutPort triggerOP = null;
		private readonly InPort fileIP = null;
		private readonly InPort imageIP = null;
		/// <summary>
		/// This is the target file most recently read in Work. Every WriteTiff overload opens this
		/// path, and OnStore saves it.
		/// </summary>
		private FileInfo file = null;
		#endregion
	}

	#endregion
}
