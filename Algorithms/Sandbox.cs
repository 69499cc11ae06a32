/*
 * Runs one-off analysis experiments on a photon-count data file and related images, and writes the
 * results as tab-separated text logs in the working directory. TestZone fits a lifetime to each
 * pixel of a fixed rectangle and then builds a histogram of the fitted values. TestOffsets
 * averages decay traces after splitting pixels by a segment map. Both CompareSegments overloads
 * walk the points of each connected component and set a lifetime map read from text against fitted
 * or supplied lifetimes and a ratio of two channel images. PointData holds one pixel's row for the
 * TestZone log, and the methods share no state.
 */
using System.Linq;
using System.Collections.Generic;
using mylib;
using Datamodels;
using System.IO;
using System.Windows.Forms;
using im3light;

namespace Algorithms
{
  public class Sandbox
  {
    /// <summary>
    /// Counts are divided by PhotonsPerCount before use. The loop bounds are inclusive, so x runs
    /// 103..164 (62 columns) and y runs 135..173 (39 rows), which makes 2418 fits.
    /// </summary>
    public static void TestZone()
    {
      string filename = "916-2_150s.sdt";
      SDTDataFile dataFile = new SDTDataFile(filename);

      float[][] sumImg = Utils.ComputeZSumFloat(dataFile.Block);
      sumImg = Matrix.Mul(sumImg, 1.0f / dataFile.PhotonsPerCount);
      // The weights below come from this whole-block trace rather than from the pixel's own trace,
      // so every pixel in the loop is weighted the same.
      float[] sumTrace = Utils.ComputeZSums(dataFile.Block);
      sumTrace = NumericUtils.Mul(sumTrace, 1.0f / dataFile.PhotonsPerCount);

      int w = dataFile.BlockWidth;
      int h = dataFile.BlockHeight;
      float[][] destination = Matrix.Zeros(w, h);
      float[][] intensityPerFlim = Matrix.Zeros(w, h);

          List<PointData> pointList = new List<PointData>();
          int x1 = 103;
          int y1 = 135;
          int x2 = 164;
          int y2 = 173;
          int offset = 25;
          int m = 239;
          int filterStep = 1;
          Utils.Lut lut = null;
          for (int y = y1; y <= y2; y++)
          {
            for (int x = x1; x <= x2; x++)   // loop over column
            {
              PointData point = new PointData();
              point.X = x;
              point.Y = y;
              point.Block = new float[dataFile.BlockDepth];
                for (int i = 0; i < dataFile.BlockDepth; i++)
                {
                  point.Block[i] = dataFile.Block[y][x][i];
                }
              // The trace is rescaled to photons and then divided by its own peak, so its maximum
              // becomes 1. maxIntensity is kept so that intensityPerFlim can refer back to the
              // unnormalised trace.
              float[] block = Utils.GetDecayTrace(dataFile.Block, x, y, filterStep, out float[] sigmas);
              NumericUtils.Mul(ref block, 1.0f / dataFile.PhotonsPerCount);
              sigmas = NumericUtils.Mul(sigmas, 1.0f / dataFile.PhotonsPerCount);
              point.Block = block;
              float maxIntensity = Statistics.Max(block);
              block = NumericUtils.Mul(block, 1.0f / maxIntensity);

              // The trace and the summed trace are cut with the same offset and length (25, 239),
              // so weight[i] pairs with sub[i]. Each weight is 1/sqrt(sum); for example, a summed
              // value of 4 gives a weight of 0.5.
              float[] sub = Utils.Subvector(block, offset, m);
              float[] weight = Utils.Subvector(sumTrace, offset, m);
              weight = Utils.Reciprocal(weight);
              weight = NumericUtils.Sqrt(weight);

          float[] result = FlimAlgorithms.EstimateLifetimeExGaussAlglibLUT(sub, lut, offset, weight);
          // The fitted value result[2] is stored scaled by 1000, both in the map and on the point.
          // result[3] is multiplied by the peak before it is inverted.
          destination[y][x] = result[2] * 1000.0f;
          intensityPerFlim[y][x] = 1.0f / (result[3] * maxIntensity);
          point.Lifetime = result[2] * 1000;

          pointList.Add(point);
        } // end loop over column
      } // end loop over row

      // The statistics use only the block cut out by the same bounds as the loops, so pixels that
      // were never fitted and still hold zero stay out of the mean, min and max.
      float[][] destMask2 = Matrix.Submatrix(destination, y1, y2, x1, x2);
      float[] destMask = Conversion.ToVector(destMask2);
      float meanV = Statistics.Mean(destMask);

      // Mask out region and do histogram
      int numBins = 101;
      float minV = Statistics.Min(destMask);
      float maxV = Statistics.Max(destMask);

      // Bin edges start at minV and step by (maxV - minV)/101, and Middles then turns the edges
      // into bin centres. For example, values from 1000 to 3020 give a step of 20.
      float[] bins = NumericUtils.Sequence(minV, maxV, (maxV - minV) / numBins);
      int[] hist = Statistics.MakeHistogram(destMask, bins);
      bins = NumericUtils.Middles(bins);

      List<string> output = new List<string>();
      output.Add(StringUtils.ToString(bins));
      output.Add(StringUtils.ToString(hist));
      output.Add("Mean lifetime:\t" + meanV);
      // Each line after this header is one pixel, with its columns in the order GetHeader names
      // them.
      output.Add("\n> " + PointData.GetHeader());
      foreach (PointData point in pointList)
      {
        output.Add(point.ToString());
      }
      File.WriteAllLines("zone.log", output.ToArray());
    }


    /// <summary>
    /// Test how pixel offsets from zero affects intensity estimates, when background is inhomogenous at several locations.
    /// </summary>
    public static void TestOffsets()
    {
      // offset is passed in the same argument position of GetDecayTrace that TestZone fills with
      // filterStep.
      int offset = 0;


      string filename = "916-2_150s.sdt";
      string segmAsc = "916-1_150s_offset.asc"; // hand drawn segments, or could be the result of some segmentation algorithm.
      SDTDataFile dataFile = new SDTDataFile(filename);
      int w = dataFile.BlockWidth;
      int h = dataFile.BlockHeight;

      string[] segmS = File.ReadAllLines(segmAsc);
      // The map is indexed [y][x] like the data block, so it needs at least h rows of w values
      // each.
      float[][] asc = StringUtils.ToFloats(segmS, ' ').ToArray();

      List<float[]> withOffset = new List<float[]>();
      List<float[]> withoutOffset = new List<float[]>();

      for (int y = 0; y < h; y++)
      {
        for (int x = 0; x < w; x++)
        {
          float[] block = Utils.GetDecayTrace(dataFile.Block, x, y, offset, out float[] sigmas);
          float sum = NumericUtils.Sum(block);
          // A pixel whose map value is 0 joins the first list only if its trace has counts. Every
          // pixel with a non-zero map value joins the second list, whatever its sum. The first
          // list is logged under "mean zero offset".
          if (asc[y][x] == 0 && sum > 0)
          {
            withOffset.Add(block);
          }
          else if (asc[y][x] != 0)
          {
            withoutOffset.Add(block);
          }
        }
      }

      float[] meanWithOffset = Statistics.Mean(withOffset);
      float[] meanWithoutOffset = Statistics.Mean(withoutOffset);

      List<string> output = new List<string>();
      output.Add("mean zero offset:\t" + StringUtils.ToString(meanWithOffset));
      output.Add("mean non-zero offset:\t" + StringUtils.ToString(meanWithoutOffset));
      File.WriteAllLines("offsets.log", output.ToArray());

    }

    /// <summary>
    /// Writes CompareSegment_N.log for each component, with N counting from 1. Each file has one
    /// row per usable point and, when there is at least one such point, a mean row and a median
    /// row.
    /// </summary>
    public static void CompareSegments(ConnectedComponentSet segms)
    {
      string filename = "916-1_150s.sdt";
      string lifetimeFile = "916-1_150s_a1.asc";
      string cfpChx = "CFP-YFP_916-1-1_ch00.tif";
      string yfpChx = "CFP-YFP_916-1-1_ch01.tif";

      SDTDataFile dataFile = new SDTDataFile(filename);
      int w = dataFile.BlockWidth;
      int h = dataFile.BlockHeight;

      float[][] cfp = Utils.Resize(ImageUtils.LoadFromFileGrayscale(cfpChx), w, h);
      float[][] yfp = Utils.Resize(ImageUtils.LoadFromFileGrayscale(yfpChx), w, h);

      string[] lts = File.ReadAllLines(lifetimeFile);
      List<float[]> lt = StringUtils.ToFloats(lts, ' ');

      ImageUtils.SaveToPng(lt.ToArray(), "SPCLFMap.png");

      int offset = 1;

      int resultCounter = 1;

      foreach (ConnectedComponent segm in segms)
      {
        List<string> result = new List<string>();
        result.Add("Y/C\tSPCImage\tFLIMAnalyzer");

        int noOfPoints = 0;
        double sumY = 0;
        double sumRatio = 0;
        double sumFlim = 0;
        List<float> spcValues = new List<float>();
        List<float> srcFLIM = new List<float>();
        List<float> ratios = new List<float>();

        foreach (var pt in segm.Points) // this is a coord (x,y) within a connected comp.
        {
          int x = pt[0];
          int y = pt[1];
          // Casting truncates toward zero. For example, x = 30 gives 11.887, which becomes 11, and
          // x = 19 gives -0.45, which becomes 0 and still passes the check below. The row is used
          // unchanged.
          int corrX = (int)(x * 1.12157f + -21.76f); // pos in scaled ltIMAGE

          if (corrX >= 0 && corrX < w)
          {
            // Unlike TestZone, the weights come from this pixel's own normalised window,
            // 1/sqrt(sub[i]), so the weighting changes from point to point.
            float[] details = Utils.GetDecayTrace(dataFile.Block, x, y, offset, out float[] sigmas);
            float sumDet = NumericUtils.Sum(details);
            NumericUtils.Mul(ref details, 1.0f / dataFile.PhotonsPerCount);
            sigmas = NumericUtils.Mul(sigmas, 1.0f / dataFile.PhotonsPerCount);
            float maxIntensity = Statistics.Max(details);
            details = NumericUtils.Mul(details, 1.0f / maxIntensity);
            int m = 239;
            int filterOffset = 25;

            float[] sub = Utils.SubvectorFilterEnd(details, filterOffset, m);
            float[] weight = Utils.Reciprocal(sub);
            weight = NumericUtils.Sqrt(weight);

            float[] result0 = FlimAlgorithms.EstimateLifetimeExGaussAlglibLUT(sub, null, filterOffset, weight);

            int corrY = y;
            float cfpValue = cfp[corrY][corrX]; // cfp/ltImg_2x2
            float spcValue = lt[y][x];
            float lifetime = result0[2] * 1000;

            float ycRatio;
            // A zero CFP value gives a ratio of 0 instead of a division, and that point still
            // counts in the sums and the medians.
            if (cfpValue != 0)
            {
              ycRatio = yfp[corrY][corrX] / cfpValue;
            }
            else
            {
              ycRatio = 0;
            }
            result.Add(ycRatio + "\t" + spcValue + "\t" + lifetime);

            sumY = sumY + spcValue;
            sumRatio = sumRatio + ycRatio;
            sumFlim = sumFlim + lifetime;
            spcValues.Add(spcValue);
            srcFLIM.Add(lifetime);
            ratios.Add(ycRatio);

            noOfPoints++;
          }
        }
        // A component with no usable points still gets a log file, holding only the header row.
        if (noOfPoints != 0)
        { // the mean of segm
          double meanY = sumY / noOfPoints;
          double meanRatio = sumRatio / noOfPoints;
          double meanFLim = sumFlim / noOfPoints;
          result.Add("\nY/C\tSPCImage\tFLIMAnalyzer");
          result.Add(meanRatio + "\t" + meanY + "\t" + meanFLim);
          result.Add(Statistics.Median(ratios.ToArray()) + "\t" + Statistics.Median(spcValues.ToArray()) + "\t" + Statistics.Median(srcFLIM.ToArray()));
        }
        File.WriteAllLines("CompareSegment_" + resultCounter + ".log", result.ToArray());
        resultCounter++;
      }

    }

    /// <summary>
    /// Asks the user for the lifetime text file, and cancelling returns before any file is written.
    /// lfMap supplies the fitted lifetimes. The channel images are read at four times the mapped
    /// column and the row, so they need room for the indices 4*corrX and 4*y.
    /// </summary>
    public static void CompareSegments(ConnectedComponentSet segms, float[][] lfMap, float[][] cfpData, float[][] yfpData)
    {
      OpenFileDialog dlg = new OpenFileDialog();
      DialogResult res = dlg.ShowDialog();
      if (res != DialogResult.OK)
        return;

      string filename = dlg.FileName;
      // w comes from the first row of lfMap, so corrX is checked against the map width and not
      // against the channel images.
      int w = lfMap[0].Length;

      string[] lts = File.ReadAllLines(filename);
      List<float[]> lt = StringUtils.ToFloats(lts, ' ');

      ImageUtils.SaveToPngNormalize(lt.ToArray(), "SPCLFMap.png");
      ImageUtils.SaveToPngNormalize(cfpData, "cfpImg.png");
      ImageUtils.SaveToPngNormalize(yfpData, "yfpImg.png");

      List<string> fileMeans = new List<string>();
      List<string> fileMedians = new List<string>();

      foreach (ConnectedComponent segm in segms)
      {
        int noOfPoints = 0;
        double sumY = 0;
        double sumFlim = 0;
        List<float> yfpValues = new List<float>();
        List<float> spcValues = new List<float>();
        List<float> dstCFP = new List<float>();
        List<float> flimLifetimes = new List<float>();

        foreach (var pt in segm.Points) // this is a coord (x,y) within a connected comp.
        {
          int x = pt[0];
          int y = pt[1];
          int corrX = (int)(x * 1.12157f + -21.76f); // pos in scaled ltIMAGE

          if (corrX >= 0 && corrX < w)
          {
            int dstX = corrX * 4;
            int dstY = y * 4;

            float lifetime = lt[y][x];
            float flimLifetime = lfMap[y][x];


            sumY += lifetime;
            spcValues.Add(lifetime);
            sumFlim += flimLifetime;
            flimLifetimes.Add(flimLifetime);
            dstCFP.Add(cfpData[dstY][dstX]);
            yfpValues.Add(yfpData[dstY][dstX]);

            noOfPoints++;
          }
        }

        if (noOfPoints != 0)
        {
          // The ratio column is a ratio of sums, not a mean of per-point ratios. For example, YFP
          // values 2 and 4 with CFP values 1 and 3 give 6/4 = 1.5, not (2 + 1.33)/2 = 1.67. The
          // median column likewise divides the two medians.
          string mean = (NumericUtils.Sum(yfpValues.ToArray()) / NumericUtils.Sum(dstCFP.ToArray())) + "\t" + (sumY / noOfPoints) + "\t" + (sumFlim / noOfPoints);

          string Median = (Statistics.Median(yfpValues.ToArray()) / Statistics.Median(dstCFP.ToArray())) + "\t" + Statistics.Median(spcValues.ToArray()) + "\t" + Statistics.Median(flimLifetimes.ToArray());

          fileMeans.Add(mean);
          fileMedians.Add(Median);
        }
      }
      // Builds one file: the "Means" label, one row per component that had points, then the
      // "Medians" label and the median rows in the same order. Components with no usable points
      // add no row.
      fileMeans.Insert(0, "Means");
      fileMeans.Add("\n Medians");
      fileMeans.AddRange(fileMedians);

      File.WriteAllLines("CompareSegment_summary.log", fileMeans.ToArray());
    }
  }

  /// <summary>
  /// Holds one fitted pixel for the TestZone log. ToString writes its fields tab-separated in the
  /// order GetHeader names them, with the whole trace last.
  /// </summary>
  public class PointData
  {
    public int X, Y;
    public float[] Block;
    public float Lifetime;

    public static string GetHeader()
    {
      return "X\tY\tLifetime\tBlock";
    }

    public override string ToString()
    {
      return X + "\t" + Y + "\t" + Lifetime + "\t" + StringUtils.ToString(Block);
    }
  }
}
