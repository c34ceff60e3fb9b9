/*
 * Converts an image into a single-entry ICO stream holding one 32-bit image scaled to the
 * requested width. The stream overload does the work: it scales the bitmap, builds the image data
 * in memory, then writes the icon header and directory entry followed by that data. The file
 * overload opens both files, delegates to it and closes them.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace VALTABEX.Project.Extensions.Portal._999_AppCenter
{ 
    class PngIconConverter
    {
        public static bool Convert(Stream input_stream, Stream output_stream, int size, bool keep_aspect_ratio = false)
        {
            var input_bitmap = (Bitmap)Image.FromStream(input_stream);
            if (input_bitmap != null)
            {
                int final_width = 0;
                int final_height = 0;

                // With keep_aspect_ratio, the height is scaled from the width: a 128x96 image at
                // size 64 becomes 64x48.
                if (keep_aspect_ratio)
                {
                    final_width = size;
                    final_height = input_bitmap.Height * size / input_bitmap.Width;
                }
                else
                {
                    final_width = final_height = size;
                }

                var new_bitmap = new Bitmap(input_bitmap, new Size(final_width, final_height));

                if (new_bitmap != null)
                {
                    // the image as a 32 bit DIB: header, rows bottom-up in BGRA, then an empty
                    // AND mask; every icon reader takes this form, not all take a PNG entry
                    var output_stream_dib = new MemoryStream();
                    var dib = new BinaryWriter(output_stream_dib);
                    // 40 is the header size. The height is doubled because it counts both the
                    // colour rows and the mask rows. The 24 zero bytes fill the rest of the
                    // 40-byte header.
                    dib.Write(40);
                    dib.Write(final_width);
                    dib.Write(final_height * 2);
                    dib.Write((short)1);
                    dib.Write((short)32);
                    dib.Write(new byte[24]);
                    // ToArgb written little-endian produces the byte order B, G, R, A for each
                    // pixel.
                    for (int y = final_height - 1; y >= 0; y--)
                        for (int x = 0; x < final_width; x++)
                            dib.Write(new_bitmap.GetPixel(x, y).ToArgb());
                    // Mask rows are padded to 4-byte boundaries: width 64 gives 8 bytes per row,
                    // so 48 rows take 384 bytes.
                    dib.Write(new byte[(final_width + 31) / 32 * 4 * final_height]);

                    // The writer is not disposed, so output_stream stays open for the caller, who
                    // must rewind it before reading.
                    var final_icon = new BinaryWriter(output_stream);
                    if (output_stream != null && final_icon != null)
                    {
                        // A six-byte header (reserved 0, type 1, one image) and a 16-byte entry
                        // come first, so the image data starts at offset 22. Width and height are
                        // stored as single bytes.
                        final_icon.Write((byte)0);
                        final_icon.Write((byte)0);
                        final_icon.Write((short)1);
                        final_icon.Write((short)1);
                        final_icon.Write((byte)final_width);
                        final_icon.Write((byte)final_height);
                        final_icon.Write((byte)0);
                        final_icon.Write((byte)0);
                        final_icon.Write((short)0);
                        final_icon.Write((short)32);
                        final_icon.Write((int)output_stream_dib.Length);
                        final_icon.Write(22);
                        final_icon.Write(output_stream_dib.ToArray());

                        final_icon.Flush();
                        return true;
                    }
                }

                return false;
            }

            return false;
        }

        public static bool Convert(string input_image, string output_icon, int size, bool keep_aspect_ratio = false)
        {
            var input_stream = new FileStream(input_image, FileMode.Open);
            var output_stream = new FileStream(output_icon, FileMode.OpenOrCreate);
            var result = PngIconConverter.Convert(input_stream, output_stream, size, keep_aspect_ratio);
            input_stream.Close();
            output_stream.Close();
            return result;
        }
    }
}
