/*
 * Generates barcode images for a 44-digit key through IDANFEBarCode and checks them by reading the
 * saved pixels back with the external zbarimg tool. The check therefore rests on what the image
 * shows, not on the encoder's own code. One test covers a PNG and a BMP target along with the
 * return value and the ref status values; the other covers rejected keys and a blank file name.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;

namespace PrinoRa.Tests
{
    public class BarCodeTests
    {
        private const string Key = "29181012345678000195550010000000011000000010";

        /// <summary>Reads the bars back from the image's pixels with an independent decoder (zbarimg).</summary>
        private static string Decode(string image)
        {
            ProcessStartInfo psi = new ProcessStartInfo("zbarimg", "-q --raw \"" + image + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to its end before WaitForExit, so a full pipe cannot
                // leave both processes waiting on each other.
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text.Trim();
            }
        }

        [Fact]
        public void BarCodeImageDecodesToTheAccessKey()
        {
            int rc = 1;
            string rt = null;
            IDANFEBarCode barCode = new DANFEBarCode();
            string png = TestFiles.Write("key.png", "");
            // The "NFe" prefix is not encoded, since the decoded text equals the bare 44-digit
            // key.
            Assert.Equal(png, barCode.GenerateBarCode("NFe" + Key, png, ref rc, ref rt));
            Assert.Equal(0, rc);
            Assert.Equal("", rt);
            Assert.Equal(Key, Decode(png));

            string bmp = Path.ChangeExtension(png, ".bmp");
            barCode.GenerateBarCode(Key, bmp, ref rc, ref rt);
            using (Image image = Image.FromFile(bmp))
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Bmp, image.RawFormat);
            Assert.Equal(Key, Decode(bmp));
        }

        [Fact]
        public void BarCodeRefusesBadKeyOrBlankFileName()
        {
            int rc = 0;
            string rt = null;
            IDANFEBarCode barCode = new DANFEBarCode();
            // Dropping the first digit leaves 43 digits, and the next call restores length 44 with
            // a trailing letter; both get code 3, as does the blank file name.
            Assert.Equal("", barCode.GenerateBarCode(Key.Substring(1), "x.png", ref rc, ref rt));
            Assert.Equal(3, rc);
            barCode.GenerateBarCode(Key.Substring(1) + "A", "x.png", ref rc, ref rt);
            Assert.Equal(3, rc);
            barCode.GenerateBarCode(Key, " ", ref rc, ref rt);
            Assert.Equal(3, rc);
        }
    }
}
