/*
 * Builds a synthetic .sdt file in memory, all zero except for a few header fields and counts, and
 * writes it to a temporary file. It then checks that SdtFileReader returns the block's data
 * offset, three measurement-description values and counts from a 256x256x256 block of 16-bit
 * values.
 */
using System;
using System.IO;
using CYNOVIK.Core.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests.Cynovik
{
    [TestClass]
    public class SdtFileReaderTests
    {
        [TestMethod]
        public void SdtFileReaderReadsHeadersAndCounts()
        {
            // file header at 0, measurement description (359 bytes, 370 read) at 64, block header at 448, counts at 512
            const int meas = 64, blockHeader = 448, data = 512, length = 256 * 256 * 256 * 2;
            byte[] bytes = new byte[data + length];
            BitConverter.GetBytes(blockHeader).CopyTo(bytes, 14);
            BitConverter.GetBytes(length).CopyTo(bytes, 20);
            BitConverter.GetBytes(meas).CopyTo(bytes, 24);
            BitConverter.GetBytes(data).CopyTo(bytes, blockHeader + 2);
            bytes[meas + 102] = 7;                                  // overfl, u1
            BitConverter.GetBytes(512).CopyTo(bytes, meas + 173);   // scan_x, after overfl
            BitConverter.GetBytes(128).CopyTo(bytes, meas + 309);   // image_x, after StopInfo and FCSInfo
            // Counts are stored with the last index fastest, so Block[3][200][17] sits at 512 + 2
            // * ((3 * 256 + 200) * 256 + 17) = 496162. 40000 is above short.MaxValue, so this
            // passes only if counts are read unsigned.
            BitConverter.GetBytes((ushort)40000).CopyTo(bytes, data + 2 * ((3 * 256 + 200) * 256 + 17));
            // This is the very last element of the data, so the whole block must be read.
            BitConverter.GetBytes((ushort)9).CopyTo(bytes, data + 2 * ((255 * 256 + 255) * 256 + 255));

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdt");
            File.WriteAllBytes(path, bytes);
            try
            {
                SdtFileReader sdt = new SdtFileReader(path);

                Assert.AreEqual(data, sdt.BLOCK_HEADER["data_offs"]);
                Assert.AreEqual((byte)7, sdt.MEASURE_INFO["overfl"]);
                Assert.AreEqual(512, sdt.MEASURE_INFO["scan_x"]);
                Assert.AreEqual(128, sdt.MEASURE_INFO["image_x"]);
                Assert.AreEqual(40000, sdt.Block[3][200][17]);
                Assert.AreEqual(9, sdt.Block[255][255][255]);
                Assert.AreEqual(0, sdt.Block[3][200][16]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
