using System;
using System.Linq;
using CYNOVIK.Lib.ImageProcessing;
using CYNOVIK.Lib.ImageProcessing.Filtering;
using CYNOVIK.Lib.Mathematics;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Image = CYNOVIK.Core.Image;

namespace AlgorithmTests.ImageProcessing
{
    [TestClass]
    public class FilteringTests
    {
        [TestMethod]
        public void TestThatMedianFilterRemovesSpikeAndKeepsEdge()
        {
            // 6x6: left half 0, right half 50, one spike of 200 at (4,2)
            float[] step = new float[36];
            for (int i = 0; i < 36; i++) step[i] = i % 6 < 3 ? 0 : 50;
            float[] input = (float[])step.Clone();
            input[2 * 6 + 4] = 200;
            float[] output = new float[36];

            new MedianFiltering().Compute(input, 6, 6, output, new MedianFilterParam { Radius = 1 });

            CollectionAssert.AreEqual(step, output);
        }

        [TestMethod]
        public void TestThatLaplaceOfDeltaIsTheLaplacianKernel()
        {
            float[] input = new float[49];
            input[3 * 7 + 3] = 1;
            float[] output = new float[49];

            new LaplaceFiltering().Compute(input, 7, 7, output, new LaplaceFilteringParam());

            Assert.AreEqual(-4f, output[3 * 7 + 3]);
            Assert.AreEqual(1f, output[2 * 7 + 3]);
            Assert.AreEqual(1f, output[3 * 7 + 4]);
            Assert.AreEqual(0f, output[2 * 7 + 2]);
            Assert.AreEqual(0f, output.Sum(), 1e-6);
        }

        [TestMethod]
        public void TestThatNonLocalMeansReducesNoiseInEveryColumn()
        {
            // 24x24: left half 20, right half 120, plus noise of +-10
            const int w = 24, h = 24;
            Random rnd = new Random(3);
            float[] clean = new float[w * h];
            float[] input = new float[w * h];
            for (int i = 0; i < input.Length; i++)
            {
                clean[i] = i % w < w / 2 ? 20 : 120;
                input[i] = clean[i] + (rnd.Next(2) == 0 ? -10 : 10);
            }
            float[] output = new float[w * h];

            new NLMean().Compute(input, w, h, output, new NLMeanFilteringParam { FilteringAmount = 100 });

            for (int x = 0; x < w; x++)
            {
                double err = 0;
                for (int y = 0; y < h; y++) err += Math.Abs(output[y * w + x] - clean[y * w + x]);
                Assert.IsTrue(err / h < 5, "column " + x + ": mean error " + err / h);
            }
        }

        [TestMethod]
        public void TestThatLowPhotonNonLocalMeansFillsEveryInnerPixel()
        {
            // 12x6 flat image of 50: every pixel off the one-pixel border is computed and stays 50
            Image input = new Image(12, 6, Enumerable.Repeat(50f, 72).ToArray());
            Image output = new Image(12, 6);

            new NLMean().NLMeanLowPhoton(input, output, 3, 10);

            for (int y = 1; y < 5; y++)
                for (int x = 1; x < 11; x++)
                    Assert.AreEqual(50f, output[y, x], 1e-3f, "pixel " + x + "," + y);
        }

        [TestMethod]
        public void TestThatIlluminationBiasFlattensAQuadraticBias()
        {
            // 32x24 image: 200 in the middle falling off quadratically to about 100 at the corners
            const int w = 32, h = 24;
            float[] input = new float[w * h];
            for (int i = 0; i < input.Length; i++)
            {
                float dx = i % w - 15.5f, dy = i / w - 11.5f;
                input[i] = 200 - 0.2f * (dx * dx + dy * dy);
            }
            float[] output = new float[w * h];

            new IlluminationBias().Compute(input, w, h, output, new IlluminationBiasParam());

            Assert.AreEqual(0, (output.Max() - output.Min()) / output.Average(), 0.03);
        }

        [TestMethod]
        public void TestThatImageGradientSumsSquaredCentralDifferencesOfAllChannels()
        {
            const int w = 5, h = 4;
            Image ramps = new Image(w, h), rampY = new Image(w, h);
            for (int i = 0; i < w * h; i++)
            {
                ramps.Data[i] = 2 * (i % w);
                rampY.Data[i] = 3 * (i / w);
            }

            Image grad = ImageGradient.Compute(new[] { ramps, rampY });

            for (int y = 1; y < h - 1; y++)
                for (int x = 1; x < w - 1; x++)
                    Assert.AreEqual(4 * 4 + 6 * 6, grad[y, x]);
        }

        [TestMethod]
        public void TestThatMonochromeAndXyzConvertToLab()
        {
            Image[] lab = ImageConversion.Mono2Lab(new Image(3, 1, new float[] { 0, 0.5f, 1 }));

            Assert.AreEqual(0, lab[0].Data[0], 1e-3);
            Assert.AreEqual(116 * Math.Pow(0.5, 1 / 3.0) - 16, lab[0].Data[1], 1e-3);
            Assert.AreEqual(100, lab[0].Data[2], 1e-3);
            Assert.AreEqual(0, lab[1].Data.Concat(lab[2].Data).Select(Math.Abs).Max(), 1e-4);

            // sRGB red under D65
            Image[] xyz = { new Image(1, 1, new[] { 0.4124f }), new Image(1, 1, new[] { 0.2126f }), new Image(1, 1, new[] { 0.0193f }) };
            Image[] red = ImageConversion.Xyz2Lab(xyz, new[] { 0.9505f, 1f, 1.089f });
            Assert.AreEqual(53.24, red[0].Data[0], 0.05);
            Assert.AreEqual(80.09, red[1].Data[0], 0.1);
            Assert.AreEqual(67.20, red[2].Data[0], 0.1);
        }
    }
}
