/*
 * Builds or refreshes a pipe-separated list of the images in the current working directory, and
 * can shrink wide images in place. Go loads existing name|description pairs from description.txt
 * into a DataTable whose default view is sorted by name. It then adds a ".." row that carries the
 * directory's own name, and a row with an empty description for each image not yet listed. Only
 * newly listed images are passed to Thumbnail for reduction. The sorted view is written back
 * through TextTable.Write.
 */
using System;
using System.Data;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using System.IO;
using System.Text;

namespace FileUpload
{
    class Gallery
    {
        /// <summary>
        /// When reduce is true, each newly found image wider than 750 pixels is overwritten with a
        /// 750-pixel-wide copy in its own format; images already in the list are never touched.
        /// </summary>
        public static void Go(bool reduce)
        {
            string dir = Directory.GetCurrentDirectory();
            string file = "description.txt";

            // Keeps only the last path segment, e.g. C:\photos\trip becomes trip, which becomes
            // the description of the ".." row.
            dir = dir.Substring(dir.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            //read descriptions
            DataTable d = new DataTable();
            d.Columns.Add("name");
            d.Columns.Add("description");
            // The sort is set on DefaultView, which is what gets written out, so the file is saved
            // in name order whatever order the rows were read or added.
            d.DefaultView.Sort = "name";
            // If the description file is missing or unreadable, the empty catch leaves the table
            // empty, so every image counts as new.
            try
            {
                StreamReader reader = new StreamReader(file, System.Text.Encoding.Default);
                while (reader.Peek() >= 0)
                {
                    string line = reader.ReadLine();
                    if (line.Length != 0)
                    {
                        string[] fields = line.Split('|');
                        // Lines without a '|' are dropped, and fields after the second are
                        // ignored, e.g. "a.jpg | Sea | x" stores a.jpg and Sea.
                        if (fields.Length >= 2)
                        {
                            d.Rows.Add(fields[0].Trim(), fields[1].Trim());
                        }
                    }
                }
                reader.Close();
            }
            catch
            {
            }

            // The ".." row is added only when absent, so an edited description for it survives
            // later runs.
            if (!Contains("..", d))
            {
                d.Rows.Add("..", dir);
            }

            //write new images
            foreach (string path in Directory.GetFiles(Directory.GetCurrentDirectory()))
            {
                // Any path containing ".Thumbnail", compared case-sensitively, is skipped.
                if (path.IndexOf(".Thumbnail") == -1)
                {
                    // The extension is lowercased, so .JPG qualifies; .tiff is not in the list.
                    string extension = Path.GetExtension(path).ToLower();
                    if ((extension == ".bmp") || (extension == ".gif") || (extension == ".jpg") || (extension == ".jpeg") || (extension == ".png") || (extension == ".tif"))
                    {
                        string name = Path.GetFileName(path);
                        // Contains compares case-insensitively, so a listed A.JPG matches a.jpg on
                        // disk.
                        if (!Contains(name, d))
                        {
                            d.Rows.Add(name, "");

                            if (reduce)
                            {
                                try
                                {
                                    //read original
                                    FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                                    // The whole file is read and the stream closed before
                                    // decoding, so the file is not held open when Save later
                                    // overwrites the same path.
                                    byte[] buffer = new byte[fs.Length];
                                    fs.Read(buffer, 0, buffer.Length);
                                    fs.Close();

                                    MemoryStream ms = new MemoryStream(buffer);
                                    System.Drawing.Image o = System.Drawing.Image.FromStream(ms);

                                    //write resized
                                    if (o.Width > 750)
                                    {
                                        System.Drawing.Image i = Thumbnail(o, 750);
                                        switch (extension)
                                        {
                                            case ".bmp":
                                                // Each case overwrites the source file at path with
                                                // the resized image.
                                                i.Save(path, ImageFormat.Bmp);
                                                break;
                                            case ".gif":
                                                i.Save(path, ImageFormat.Gif);
                                                break;
                                            case ".jpg":
                                            case ".jpeg":
                                                i.Save(path, ImageFormat.Jpeg);
                                                break;
                                            case ".png":
                                                i.Save(path, ImageFormat.Png);
                                                break;
                                            case ".tif":
                                                i.Save(path, ImageFormat.Tiff);
                                                break;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }

            //write new descriptions
            TextTable.Write(d.DefaultView, file, false);
        }

        /// <summary>
        /// Linear scan of the first column, comparing lowercased names; cost grows with the number
        /// of rows.
        /// </summary>
        static bool Contains(string filename, DataTable data)
        {
            filename = filename.ToLower();
            foreach (DataRow n in data.Rows)
            {
                if (n[0].ToString().ToLower() == filename)
                {
                    return true;
                }
            }
            return false;
        }

        private static System.Drawing.Image Thumbnail(System.Drawing.Image im, int width)
        {
            // The height keeps the aspect ratio with integer division, e.g. 750 * 2000 / 3000 =
            // 500; a very wide image can round to 0, which is raised to 1.
            int height = width * im.Height / im.Width;
            if (height == 0) height = 1;
            // Width 120 uses the built-in thumbnail; other widths redraw with bicubic
            // interpolation onto a 32-bit bitmap with alpha keeping the source DPI.
            if (width == 120)
            {
                return im.GetThumbnailImage(width, height, new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);
            }
            else
            {
                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                bitmap.SetResolution(im.HorizontalResolution, im.VerticalResolution);
                Graphics graphics = Graphics.FromImage(bitmap);
                graphics.Clear(Color.Transparent);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // The source rectangle is the full image in pixels, so the picture is scaled into
                // the new bitmap rather than cropped.
                graphics.DrawImage(im, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 0, im.Width, im.Height), GraphicsUnit.Pixel);
                graphics.Dispose();
                return bitmap;
            }
        }

        /// <summary>
        /// Always returns false; it is the abort delegate that GetThumbnailImage requires.
        /// </summary>
        private static bool ThumbnailCallback()
        {
            return false;
        }
    }
}
