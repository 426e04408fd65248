/*
 * Writes the rows of a DataView to a file as a plain-text table. A first pass over the column
 * names (when a header is wanted) and the ToString() of every cell finds the widest entry in each
 * column. String and DateTime columns are then left-aligned and all others right-aligned. A second
 * pass writes the optional header and dashed rule, then each row, with " | " between columns and
 * CRLF after every line.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace FileUpload {

    class TextTable {

        /// <summary>
        /// header decides both whether column names count toward the widths and whether the header
        /// and rule lines are written; File.Create replaces any file already at path.
        /// </summary>
        public static void Write(DataView value, string path, bool header) {

            int[] width = new int[value.Table.Columns.Count];

            for (int ia = 0; ia < width.Length; ia++) {

                width[ia] = 0;
            }

            if (header) {

                for (int ia = 0; ia < width.Length; ia++) {

                    if (value.Table.Columns[ia].ColumnName.Length > width[ia]) {

                        width[ia] = value.Table.Columns[ia].ColumnName.Length;
                    }
                }
            }

            foreach (DataRowView i in value) {

                for (int ia = 0; ia < width.Length; ia++) {

                    if (i[ia].ToString().Length > width[ia]) {

                        width[ia] = i[ia].ToString().Length;
                    }
                }
            }

            // Per-column alignment flag: true pads on the right (left-aligned text), false pads on
            // the left (right-aligned, as for numbers).
            bool[] format = new bool[width.Length];

            for (int ia = 0; ia < format.Length; ia++) {

                format[ia] = value.Table.Columns[ia].DataType.Equals(typeof(string)) || value.Table.Columns[ia].DataType.Equals(typeof(DateTime));
            }

            using (FileStream fs = File.Create(path)) {

                if (header) {

                    for (int ia = 0; ia < width.Length; ia++) {

                        if (ia != 0) {

                            Write(" | ", fs);
                        }

                        // A left-aligned last column is not padded, so lines end without trailing
                        // spaces; right-aligned columns are always padded to full width.
                        Write(!format[ia] ? value.Table.Columns[ia].ColumnName.PadLeft(width[ia], ' ') : ia != width.Length - 1 ? value.Table.Columns[ia].ColumnName.PadRight(width[ia], ' ') : value.Table.Columns[ia].ColumnName, fs);
                    }

                    Write("\r\n", fs);

                    for (int ia = 0; ia < width.Length; ia++) {

                        if (ia != 0) {

                            // Three dashes sit under the three-character " | " separator, so
                            // widths 3 and 5 give a rule of 3+3+5 = 11 dashes, as long as each
                            // data line.
                            Write("---", fs);
                        }

                        for (int ib = 0; ib < width[ia]; ib++) {

                            Write("-", fs);
                        }
                    }

                    Write("\r\n", fs);
                }

                foreach (DataRowView i in value) {

                    for (int ia = 0; ia < width.Length; ia++) {

                        if (ia != 0) {

                            Write(" | ", fs);
                        }

                        Write(!format[ia] ? i[ia].ToString().PadLeft(width[ia], ' ') : ia != width.Length - 1 ? i[ia].ToString().PadRight(width[ia], ' ') : i[ia].ToString(), fs);
                    }

                    Write("\r\n", fs);
                }
            }
        }

        static void Write(string s, FileStream fs) {

            // Each piece is encoded on its own with the system default code page, so characters
            // outside that code page may not round-trip.
            byte[] b = Encoding.Default.GetBytes(s);

            fs.Write(b, 0, b.Length);
        }
    }
}
