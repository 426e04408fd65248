/*
 * Makes bin\DundasWebChart.dll in an application folder match a copy embedded in this assembly,
 * but only when Config\license.txt grants the OfficeChart feature. The licence file holds Base64
 * text that Decrypt turns, using the key and IV fields, into a semicolon-separated feature list.
 * Update returns true only when it wrote the DLL; a missing licence, an absent feature or any
 * exception gives false.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FinishUpdate {
    public class OfficeChart {
        internal static byte[] IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        internal static byte[] key_License = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// ngdir must end with a backslash, because file names are appended to it directly.
        /// </summary>
        public static bool Update(string ngdir) {
            try {
                string path = ngdir + "Config\\license.txt";
                if (File.Exists(path)) {
                    StreamReader sr = new StreamReader(path, Encoding.Default);
                    string s = sr.ReadToEnd();
                    sr.Close();
                    foreach (string s1 in Decrypt(s, key_License, IV).Split(';')) {
                        // The match is exact and case-sensitive, so "Reports;OfficeChart" matches
                        // on its second entry.
                        if (s1 == "OfficeChart") {
                            bool b = true;

                            path = ngdir + "bin\\DundasWebChart.dll";
                            FileStream fs = File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read) : null;
                            Stream s2 = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FinishUpdate.DundasWebChart.dll");
                            // A missing file or a length difference forces a rewrite; with equal
                            // lengths both streams end together during the byte comparison.
                            if (fs == null || fs.Length != s2.Length) {
                                b = false;
                            }
                            else {
                                int b1 = fs.ReadByte();
                                int b2 = s2.ReadByte();
                                while (b1 != -1) {
                                    if (b1 != b2) {
                                        b = false;
                                    }
                                    b1 = fs.ReadByte();
                                    b2 = s2.ReadByte();
                                }
                            }
                            if (fs != null) {
                                fs.Close();
                            }
                            if (!b) {
                                fs = File.Create(path);
                                // The resource stream is rewound because the comparison may
                                // already have read it.
                                s2.Seek(0, SeekOrigin.Begin);
                                int c = s2.ReadByte();
                                while (c != -1) {
                                    fs.WriteByte((byte)c);
                                    c = s2.ReadByte();
                                }
                                fs.Close();
                            }
                            s2.Close();
                            // True means the DLL was replaced.
                            return !b;
                        }
                    }
                }
            }
            catch {
            }
            return false;
        }

        /// <summary>
        /// Decodes Base64, pushes the bytes through a DES decryptor into memory and reads the
        /// result as UTF-8; FlushFinalBlock handles the final padded block and throws on bad
        /// padding, which Update catches.
        /// </summary>
        private static string Decrypt(string s, byte[] key, byte[] IV) {
            byte[] inputBytes = Convert.FromBase64String(s);

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, new DESCryptoServiceProvider().CreateDecryptor(key, IV), CryptoStreamMode.Write);

            cs.Write(inputBytes, 0, inputBytes.Length);
            cs.FlushFinalBlock();

            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
