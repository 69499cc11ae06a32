/*
 * Writes a synthetic .sdt file whose header fields point at a measurement description at 42, a
 * block header at 412 and counts at 434. It then checks that SDTDataLoader.GetSDTData returns the
 * counts as a 256x256x256 jagged array indexed [y][x][t].
 */
using System;
using System.IO;
using DataIO;
using Datamodels;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DataIOTests
{
    [TestClass]
    public class SDTDataLoaderTests
    {
        [TestMethod]
        public void TestThatSdtCountsAreRead()
        {
            // 42-byte file header, measurement description, 22-byte block header, 256x256x256 16-bit counts, t fastest
            const int measOffset = 42, blockOffset = measOffset + 370, dataOffset = blockOffset + 22, dataLength = 256 * 256 * 256 * 2;
            byte[] bytes = new byte[dataOffset + dataLength];
            BitConverter.GetBytes(blockOffset).CopyTo(bytes, 14);
            BitConverter.GetBytes(dataLength).CopyTo(bytes, 20);
            BitConverter.GetBytes(measOffset).CopyTo(bytes, 24);
            BitConverter.GetBytes(dataOffset).CopyTo(bytes, blockOffset + 2);
            // Counts are laid out with t fastest, then x, then y; e.g. setCount(1, 0, 5, 300)
            // writes at 434 + 2 * ((1 * 256 + 0) * 256 + 5) = 131516.
            Action<int, int, int, ushort> setCount = (y, x, t, count) =>
                BitConverter.GetBytes(count).CopyTo(bytes, dataOffset + 2 * ((y * 256 + x) * 256 + t));
            setCount(0, 0, 0, 7);
            setCount(0, 1, 0, 11);
            setCount(1, 0, 5, 300);
            setCount(200, 17, 255, 40000);
            setCount(255, 255, 128, 1234);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdt");
            File.WriteAllBytes(path, bytes);
            try
            {
                int[][][] block = SDTDataLoader.GetSDTData(path).Data.Block;

                Assert.AreEqual(256, block.Length);
                Assert.AreEqual(256, block[255].Length);
                Assert.AreEqual(256, block[255][255].Length);
                Assert.AreEqual(7, block[0][0][0]);
                Assert.AreEqual(11, block[0][1][0]);
                Assert.AreEqual(300, block[1][0][5]);
                Assert.AreEqual(40000, block[200][17][255]);
                Assert.AreEqual(1234, block[255][255][128]);
                // Neighbours along t of the set counts must stay 0, which catches a swapped or
                // shifted axis.
                Assert.AreEqual(0, block[0][0][1]);
                Assert.AreEqual(0, block[1][0][4]);
            }
            finally
            {
                // The temporary file is deleted even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
