/*
 * Reads a headerless raw image file into a 24 bit bitmap after a modal dialog asks for its width,
 * height and pixel format. The file length is taken once when the dialog is built, and GuessSize
 * uses it to fill in a square size whenever the format changes. ReadRAWFile shows the dialog,
 * reads the chosen values before the form is disposed, and passes them to Read, which converts
 * each sample to an RGB pixel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace SoltaNor.Lib.Imaging.IO
{
    /// <summary>
    /// Dialog that asks for the size and pixel format of a headerless raw image file and reads it.
    /// </summary>
    public class RAWReaderForm : Form
    {
        /// <summary>
        /// Parallel to bytesPerPixel; the combo box's SelectedIndex indexes both arrays and also
        /// picks the case in Read's switch.
        /// </summary>
        private static readonly string[] formats = { "8 bit gray", "16 bit gray (little endian)", "24 bit RGB" };
        private static readonly int[] bytesPerPixel = { 1, 2, 3 };

        private readonly long fileLength;
        /// <summary>
        /// The upper limit matches the side limit checked in GuessSize, so a guessed value always
        /// fits the field.
        /// </summary>
        private readonly NumericUpDown numWidth = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 1 };
        private readonly NumericUpDown numHeight = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 1 };
        private readonly ComboBox cmbFormat = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        private RAWReaderForm(string path)
        {
            fileLength = new FileInfo(path).Length;
            Text = Path.GetFileName(path);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 130);

            cmbFormat.Items.AddRange(formats);
            cmbFormat.SelectedIndex = 0;
            // SelectedIndex is set before the handler is attached, so the explicit call below
            // makes the first guess.
            cmbFormat.SelectedIndexChanged += (s, e) => GuessSize();
            GuessSize();

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(6) };
            table.Controls.Add(new Label { Text = "Width:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            table.Controls.Add(numWidth, 1, 0);
            table.Controls.Add(new Label { Text = "Height:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            table.Controls.Add(numHeight, 1, 1);
            table.Controls.Add(new Label { Text = "Format:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
            table.Controls.Add(cmbFormat, 1, 2);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            table.Controls.Add(buttons, 0, 3);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Proposes a square image when the file length allows one for the chosen format.
        /// </summary>
        private void GuessSize()
        {
            // Integer division drops a trailing partial pixel. With a 65536 byte file, 8 bit gray
            // gives 65536 pixels and side 256, so the fields become 256 by 256. 16 bit gives 32768
            // pixels and side 181, but 181 squared is 32761, so the fields keep their earlier
            // values.
            long pixels = fileLength / bytesPerPixel[cmbFormat.SelectedIndex];
            long side = (long)Math.Sqrt(pixels);
            if (side > 0 && side <= 65535 && side * side == pixels)
            {
                numWidth.Value = side;
                numHeight.Value = side;
            }
        }

        /// <summary>
        /// Asks for width, height and format, then reads the file row by row. Returns null when
        /// the dialog is cancelled or the file is shorter than the given size needs.
        /// </summary>
        public static Bitmap ReadRAWFile(string path)
        {
            using (var form = new RAWReaderForm(path))
            {
                if (form.ShowDialog() != DialogResult.OK) return null;
                return Read(path, (int)form.numWidth.Value, (int)form.numHeight.Value, form.cmbFormat.SelectedIndex);
            }
        }

        private static unsafe Bitmap Read(string path, int width, int height, int format)
        {
            byte[] data = File.ReadAllBytes(path);
            int bpp = bytesPerPixel[format];
            // The product is computed as a long because 65535 by 65535 by 3 exceeds the int range.
            // Bytes beyond the needed size are ignored.
            if ((long)width * height * bpp > data.Length) return null;

            var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
            {
                // Bitmap rows can be padded, so each destination row starts at a multiple of
                // Stride. Source rows are packed at width times bpp.
                byte* row = (byte*)bd.Scan0 + y * bd.Stride;
                int src = y * width * bpp;
                for (int x = 0; x < width; x++, src += bpp)
                {
                    byte r, g, b;
                    switch (format)
                    {
                        case 0: r = g = b = data[src]; break;
                        // Takes the second byte of each little-endian sample, which is its high 8
                        // bits. A sample stored as 0x34 0x12 becomes 0x12.
                        case 1: r = g = b = data[src + 1]; break;
                        // The file is read as red, green, blue byte order.
                        default: r = data[src]; g = data[src + 1]; b = data[src + 2]; break;
                    }
                    // GDI+ keeps 24 bit pixels in blue, green, red order.
                    row[x * 3] = b;
                    row[x * 3 + 1] = g;
                    row[x * 3 + 2] = r;
                }
            }
            bmp.UnlockBits(bd);
            return bmp;
        }
    }
}
