using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace PrinoRa {
    /// <summary>
    /// COM-visible class; callers bind through IDANFEBarCode only, since no class interface is
    /// generated.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5C2E8A41-7D3B-4F6E-9A15-0B8C4D2E6F71")]
    [ProgId("PrinoRa.DANFEBarCode")]
    public class DANFEBarCode : IDANFEBarCode {

        /// <summary>
        /// Code 128 symbols as bar/space widths in modules, by symbol value; 105 is Start C and
        /// 106 the stop symbol with its final bar.
        /// </summary>
        private static readonly string[] CODE128 = (
            "212222 222122 222221 121223 121322 131222 122213 122312 132212 221213 221312 231212 112232 122132 122231 113222 " +
            "123122 123221 223211 221132 221231 213212 223112 312131 311222 321122 321221 312212 322112 322211 212123 212321 " +
            "232121 111323 131123 131321 112313 132113 132311 211313 231113 231311 112133 112331 132131 113123 113321 133121 " +
            "313121 211331 231131 213113 213311 213131 311123 311321 331121 312113 312311 332111 314111 221411 431111 111224 " +
            "111422 121124 121421 141122 141221 112214 112412 122114 122411 142112 142211 241211 221114 413111 241112 134111 " +
            "111242 121142 121241 114212 124112 124211 411212 421112 421211 212141 214121 412121 111143 111341 131141 114113 " +
            "114311 411113 411311 113141 114131 311141 411131 211412 211214 211232 2331112").Split(' ');
        private const int START_C = 105;
        private const int STOP = 106;
        private const int MODULE_PX = 2;
        private const int QUIET_MODULES = 10;
        private const int HEIGHT_PX = 60;

        /// <summary>
        /// Draws the access key as Code 128 set C and saves it to imgFileName in the format its
        /// extension names (PNG when it names none of them). Returns the image path, or empty on
        /// any failure; ReturnCode 0 success, 2 exception, 3 invalid input.
        /// </summary>
        public string GenerateBarCode(string NFeID, string imgFileName, ref int ReturnCode, ref string ReturnText) {
            string result = string.Empty;
            try {
                ReturnCode = 1;
                ReturnText = "Unknown Error";

                // An id written as in infNFe ("NFe" + 44 digits) gives the same key.
                string key = NFeID.Trim();
                if (key.ToUpper().StartsWith("NFE")) key = key.Substring(3);

                if (key.Length != 44 || !IsDigits(key)) {
                    ReturnCode = 3;
                    ReturnText = string.Format("Access key [{0}] must have 44 digits", NFeID.Trim());
                } else if (imgFileName.Trim() == string.Empty) {
                    ReturnCode = 3;
                    ReturnText = "Image file not specified";
                } else {
                    // Start C, 22 digit pairs, the check symbol modulo 103, then stop.
                    int[] symbols = new int[25];
                    symbols[0] = START_C;
                    int check = START_C;
                    for (int i = 0; i < 22; i++) {
                        symbols[i + 1] = int.Parse(key.Substring(i * 2, 2));
                        check += (i + 1) * symbols[i + 1];
                    }
                    symbols[23] = check % 103;
                    symbols[24] = STOP;

                    int modules = 2 * QUIET_MODULES;
                    foreach (int s in symbols) modules += CODE128[s].Length == 7 ? 13 : 11;

                    using (Bitmap bmp = new Bitmap(modules * MODULE_PX, HEIGHT_PX)) {
                        using (Graphics g = Graphics.FromImage(bmp)) {
                            g.Clear(Color.White);
                            int x = QUIET_MODULES * MODULE_PX;
                            foreach (int s in symbols) {
                                // Even positions are bars, odd ones spaces.
                                for (int e = 0; e < CODE128[s].Length; e++) {
                                    int width = (CODE128[s][e] - '0') * MODULE_PX;
                                    if (e % 2 == 0) g.FillRectangle(Brushes.Black, x, 0, width, HEIGHT_PX);
                                    x += width;
                                }
                            }
                        }
                        bmp.Save(imgFileName.Trim(), FormatOf(imgFileName.Trim()));
                    }

                    ReturnCode = 0;
                    ReturnText = string.Empty;
                    result = imgFileName.Trim();
                }
            } catch (Exception ex) {
                result = string.Empty;
                ReturnCode = 2;
                ReturnText = PrinoRa.ExceptionAnalyzer.MsgBuilder("(DANFE Bar Code)", ex);
            }
            return result;
        }

        private static bool IsDigits(string text) {
            foreach (char c in text) if (c < '0' || c > '9') return false;
            return true;
        }

        private static ImageFormat FormatOf(string fileName) {
            switch (Path.GetExtension(fileName).ToLower()) {
                case ".bmp": return ImageFormat.Bmp;
                case ".gif": return ImageFormat.Gif;
                case ".jpg":
                case ".jpeg": return ImageFormat.Jpeg;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }
    }
}
