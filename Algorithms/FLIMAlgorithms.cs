/*
 * Static routines for blocks of time-resolved counts stored height × width × time bin
 * (SDTData.Data.Block[y][x][z]). They segment the summed intensity image, fit each pixel's decay
 * into lifetime and amplitude maps, and combine segments, lifetimes and CFP/YFP intensities into
 * per-segment results. Segment picks a path: a seeded watershed, a single k-means pass with
 * morphology, or the stacked path. The stacked path splits k-means labels into slices, finds
 * components in each slice and merges them across slices with MergeSegments. Lifetime code builds
 * an IRF from rises in decay traces or from fitted Gaussian parameters, fits a model, and scales
 * results by 1000 and sometimes DEFAULT_DELTA_T. Many methods write logs or PNGs to the working
 * directory, and the Test methods read fixed file names from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.IO;

using Algorithms.Controls;
using Datamodels;

using mylib;
using im3light;
using System.Drawing;

namespace Algorithms
{
    /// <summary>
    /// Holds only static methods and two constants, so no state carries between calls; results flow
    /// through return values, SegmSettings.ClassCount and the SegmentationWorkset passed to
    /// MergeSegments.
    /// </summary>
    public class FlimAlgorithms
    {
        /// <summary>
        /// Time step between decay bins: it turns bin indices into time on the fit axes, and it
        /// multiplies lifetimes fitted with a unit time step, e.g. 25 × 1000 × 0.0976563 ≈ 2441.4.
        /// </summary>
        private const float DEFAULT_DELTA_T = 0.0976563f;
        /// <summary>
        /// Peak value given to the locally estimated Gaussian IRF before fitting in
        /// ComputeLifetimeCurveEdaLUT and ComputeLifetimeCurveExGaussian.
        /// </summary>
        private const float STRANGE_IRF_MAX = 15000;

        //
        // Segmentation algorithms
        //

        public static ConnectedComponentSet Segment(float[][] img, SegmSettings segmSettings, bool verbose = false)
        {
            // Any seed sends the image to SegmentSeeded. Otherwise the share of foreground pixels
            // picks between the stacked slice method and the single-pass one. On the stacked paths
            // SegmSettings.ClassCount is overwritten, so the caller's settings object still holds
            // the chosen k after the call.
            if (segmSettings.Seeds == null || segmSettings.Seeds.Count == 0)
            {
                // No seeds: unseeded version of the algorithm
                int w = img[0].Length;
                // img is indexed [row][column], so the row count is the height and the first row's
                // length is the width.
                int h = img.Length;

                // Convert
                float[] fimg = Conversion.ToVector<float>(img);

                // The comparisons below read this as a share of the w·h pixels.
                float backgroundAreaRatio = 0;
                if (segmSettings.SegmentationThr > 0)
                {
                    // With a user threshold, fimg is thresholded in place and the pixels left at
                    // exactly 0 count as background.
                    Utils.ApplyThreshold(ref fimg, segmSettings.SegmentationThr);
                    int backgroundArea = 0;
                    foreach (float val in fimg)
                    {
                        if (val == 0)
                        {
                            ++backgroundArea;
                        }
                    }
                    // Foreground share is one minus the background share, e.g. 7000 zero pixels in
                    // a 100 × 100 image give 1 − 0.7 = 0.3.
                    backgroundAreaRatio = 1 - ((float)backgroundArea / (w * h));
                }
                else
                {
                    // Without a user threshold, values are capped at the 98th percentile before
                    // Otsu, so the top 2% of pixels cannot stretch the range Otsu splits.
                    float ninetyEightPrc = Percentile.FindPercentile<float>(fimg, new float[] { 98 })[0];
                    Utils.ApplyThresholdTop(ref fimg, ninetyEightPrc, ninetyEightPrc);
                    
                    // Thresholds using Otsu's method
                    float[] oimg = Thresholder.ApplyOtsuThreshold(fimg, w, h, 1, true);
                    Utils.ToBitmap(oimg, w);

                    // The Otsu output summed over the image and divided by the pixel count gives
                    // the share used below.
                    backgroundAreaRatio = oimg.Sum() / (w * h);
                }

                //
                // Check the background area, choose appropriate method
                //
                float leftThr = 0.15f;
                float rightThr = 0.35f;
                // A share strictly between 0.15 and 0.35, e.g. 0.3, searches k over 3..10. A share
                // of exactly 0.35 or more fixes k at 10. A share of 0.15 or less takes the
                // single-pass method.
                if (backgroundAreaRatio > leftThr && backgroundAreaRatio < rightThr)
                {
                    // With a user threshold, k is the one whose lowest k-means threshold lies
                    // nearest to it; otherwise the histogram-ratio overload decides. Both read the
                    // unmodified img, not fimg.
                    int k = (segmSettings.SegmentationThr > 0) ?
                        (SelectK(img, segmSettings.SegmentationThr, 3, 10)) : (SelectK(img, 3, 10));
                    segmSettings.ClassCount = k;
                    return SegmentStacked(img, segmSettings, verbose);
                }
                else if (backgroundAreaRatio >= rightThr)
                {
                    // A high foreground share always uses 10 classes in the stacked method.
                    segmSettings.ClassCount = 10;
                    return SegmentStacked(img, segmSettings, verbose);
                }
                else
                {
                    // The single-pass method receives fimg, already thresholded or capped above,
                    // reshaped back into h rows instead of the original img.
                    ConnectedComponentSet ccsNs = SegmentNonStacked(Utils.ToMatrix(fimg, h), segmSettings, verbose);
                    return ccsNs;
                }
            }
            else
            {
                // Seeded version of the algorithm
                ConnectedComponentSet ccsSeeded = SegmentSeeded(img, segmSettings, verbose);
                return ccsSeeded;
            }
        }

        /// <summary>
        /// Labels the whole image once with k-means and SegmSettings.ClassCount classes, then
        /// applies a closing of MorphRadius, binarises, and extracts 8-connected components. A
        /// positive SegmentationThr replaces the lowest threshold.
        /// </summary>
        public static ConnectedComponentSet SegmentNonStacked(float[][] img, SegmSettings segmSettings, bool verbose = false)
        {
            //
            // Full image two-dimensional segmentation algorithm (for the not-stacked slide)
            //

            int w = img[0].Length;
            int h = img.Length;
            float[] fimg = Conversion.ToVector<float>(img);

            //
            // Histogram
            //
            if (verbose == true)
            {
                // Verbose only: it builds a 1000-bin histogram from 0 to the maximum and writes
                // two lines, bin middles then counts, to flim_hist.log in the working directory.
                float maxVal = Statistics.Max(fimg);
                float[] bins = NumericUtils.Sequence(0, maxVal, maxVal / 1000);
                int[] hist = Statistics.MakeHistogram(fimg, bins);
                List<string> histLines = new List<string>();
                histLines.Add(StringUtils.ToString(NumericUtils.Middles(bins))
                    );
                histLines.Add(StringUtils.ToString(hist));
                if (verbose == true) File.WriteAllLines("flim_hist.log", histLines.ToArray());
            }

            // Clusterization
            float[] thrs = Thresholder.GetKmeansThresholds(fimg, segmSettings.ClassCount);
            // A positive user threshold overrides the first k-means threshold, so the lowest class
            // boundary is the user's value while the higher ones stay as computed.
            if (segmSettings.SegmentationThr > 0)
            {
                thrs[0] = segmSettings.SegmentationThr;
            }
            // Maps intensities to class labels through the thresholds; the closing below works on
            // this label image, not on raw intensities.
            float[][] kimg = ImageUtils.ApplyThresholds(img, thrs);
            if (verbose == true) ImageUtils.SaveToPngNormalize(kimg, "flim_kmeans_" + segmSettings.ClassCount + ".png");

            // Neighbourhood filtering (binary morphology)
            float[][] proc = ImageUtils.Closing(kimg, segmSettings.MorphRadius);
            if (verbose == true) ImageUtils.SaveToPngNormalize(proc, "flim_closing_" + segmSettings.ClassCount + ".png");
            // Binarize with level 1 turns the closed label image into a mask. The component set
            // uses 8-connectivity, with 50 and 15000 in the argument positions that elsewhere get
            // the minimum segment size and DEFAULT_MAX_VOLUME.
            float[][] bin = Matrix.Binarize(proc, 1);
            if (verbose == true) ImageUtils.SaveToPngNormalize(bin, "flim_bin_" + segmSettings.ClassCount + ".png");

            // Connected components (CC) identification
            ConnectedComponentSet ccs = new ConnectedComponentSet(new Image3DStub(bin), Connectivity.Eight, 50, 15000);
            return ccs;
        }

        /// <summary>
        /// Splits the k-means label image into one binary slice per label, cleans each slice, finds
        /// its components, merges them across slices with MergeSegments, and extracts components
        /// again from the merged segments. SegmSettings.ClassCount must already hold k; Segment
        /// sets it before calling.
        /// </summary>
        public static ConnectedComponentSet SegmentStacked(float[][] img, SegmSettings segmSettings, bool verbose = false)
        {
            //
            // Full image three-dimensional segmentation algorithm (for FLIM data)
            //

            // Initial denoising procedure
            float[][] dimg = img;
            // dimg refers to the same array as img. The low cut below acts on the vector fdimg,
            // while the label image is built from dimg.
            float[] fdimg = Conversion.ToVector<float>(dimg);
            // The cut uses the value Statistics.Percentiles returns for 0.05. The maximum after
            // the cut ends the bounds list.
            float[] pp = Statistics.Percentiles(fdimg, new float[] { 0.05f });
            Utils.ApplyThreshold(ref fdimg, pp[0]);
            // When MinSegmentSize is 0, the minimum component size becomes 0.1% of the pixels,
            // e.g. 256 × 256 = 65536 gives 65.536. It applies to every slice's components and to
            // the final set.
            float maxVal = Statistics.Max(fdimg);

            // Minimal segment size parameter (facilitates segments removal)
            float minSegmentSize = (segmSettings.MinSegmentSize == 0) ?
                ((float)(dimg.Length * dimg[0].Length) * 0.001f) : segmSettings.MinSegmentSize;

            //
            // Actual clustering procedure
            //
            int k = segmSettings.ClassCount;

            // Clusterization
            float[] thrs = Thresholder.GetKmeansThresholds(fdimg, k);
            // As in SegmentNonStacked, a positive user threshold replaces the lowest k-means
            // threshold.
            if (segmSettings.SegmentationThr > 0)
            {
                thrs[0] = segmSettings.SegmentationThr;
            }
            // A vector of thresholds (a label image in fact)
            float[][] kimg = ImageUtils.ApplyThresholds(dimg, thrs);
            List<float> bounds = new List<float>();
            bounds.Add(0);
            bounds.AddRange(thrs);
            bounds.Add(maxVal);

            // Yields one image per label of kimg. Each slice is processed on its own, and its
            // components join ccsSlices in slice order; MergeSegments relies on that order when it
            // walks from the last slice down to the first.
            List<float[][]> slices = Utils.GetSlicesLabelled(kimg);
            if (verbose == true)
            {
                // Debug file names count slices from 1.
                int idx = 1;
                foreach (float[][] proj in slices)
                {
                    proj.SaveToPngNormalize("slice_" + idx + ".png");
                    ++idx;
                }
            }

            List<ConnectedComponentSet> ccsSlices = new List<ConnectedComponentSet>();
            int numSegms = 0;
            for (int i = 0; i < slices.Count; i++)
            {
                //
                // Processing of single slice
                //
                float[][] proj = SliceProcessing(slices[i]);
                if (verbose == true) ImageUtils.SaveToPngNormalize(proj, "slice_" + (i + 1).ToString() + "_proc.png");
                // After the closing and opening of SliceProcessing, the slice becomes a mask
                // again. It is labelled with the default connectivity, minSegmentSize as the lower
                // bound and DEFAULT_MAX_VOLUME.
                proj = Matrix.Binarize(proj, 1);

                // Connected components (CC) identification
                Image3DStub iproj = new Image3DStub(proj);
                ConnectedComponentSet ccs = new ConnectedComponentSet(iproj, ConnectedComponentSet.DEFAULT_CONNECTIVITY,
                    minSegmentSize, ConnectedComponentSet.DEFAULT_MAX_VOLUME);
                ccsSlices.Add(ccs);

                // The running total only feeds the first workset message.
                numSegms += ccs.Count;
            } // for clusters

            //
            // Show labels image
            //
            if (verbose == true)
            {
                float[][] kImgLabeled = ImageUtils.ApplyThresholds(img, thrs);
                kImgLabeled.SaveToPngNormalize("kmeans_" + segmSettings.ClassCount + ".png");
            }

            //
            // Segment merging procedure
            //

            SegmentationWorkset ws = new SegmentationWorkset();
            // The workset carries the slice components and OverlapThr into MergeSegments. That
            // method clears absorbed components inside ccsSlices and leaves the survivors in
            // ws.Segms.
            ws.Width = img[0].Length;
            ws.Height = img.Length;
            ws.CcsSlices = ccsSlices;
            ws.OverlapThr = segmSettings.OverlapThr;
            ws.Messages.Add("Total number of segments in all slices:\t" + numSegms);
            MergeSegments(ws, verbose);

            //
            // Form a CC set out of the segments
            //
            float[][] labeledImg = Matrix.Zeros(ws.Width, ws.Height);
            for (int i = 0; i < ws.Segms.Count; i++)
            {
                // Merged segment i gets label i + 1 and its own closing with MorphRadius before
                // OverlayNoOverlap adds it to the label image.
                float[][] mskSegm = ImageUtils.FromIndices(ws.Segms[i].Indices, ws.Width, ws.Height, (i + 1));
                mskSegm = ImageUtils.Closing(mskSegm, segmSettings.MorphRadius);
                labeledImg = ImageUtils.OverlayNoOverlap(labeledImg, mskSegm);
            }
            // Components are extracted again from the overlaid labels, so the returned set is
            // built from this image with minSegmentSize applied once more.
            ConnectedComponentSet ccsOut = new ConnectedComponentSet(new Image3DStub(labeledImg),
                ConnectedComponentSet.DEFAULT_CONNECTIVITY, minSegmentSize, ConnectedComponentSet.DEFAULT_MAX_VOLUME);

            return ccsOut;
        }

        /// <summary>
        /// Builds a seed label image in which seed i marks index Y·w + X with label i + 1, e.g.
        /// seed (10, 3) in a 256-wide image marks index 778. It dilates the seeds by SeedRadius,
        /// then runs the watershed overload with SegmentationThr as the foreground threshold.
        /// </summary>
        public static ConnectedComponentSet SegmentSeeded(float[][] img, SegmSettings segmSettings, bool verbose = false)
        {
            // Create a seed image
            int w = img[0].Length;
            int h = img.Length;
            Image3DStub seedImg = new Image3DStub(w, h, 0, 0);
            for (int i = 0; i < segmSettings.Seeds.Count; ++i)
            {
                int idx = segmSettings.Seeds[i].Y * w + segmSettings.Seeds[i].X;
                seedImg.Data[idx] = i + 1;
            }

            // Apply dilation to the seed image
            seedImg.Data = ImageUtils.Dilate(seedImg.Data, w, h, segmSettings.SeedRadius);

            return SegmentSeeded(new Image3DStub(img), seedImg, segmSettings.SegmentationThr);
        }

        /// <summary>
        /// Builds a foreground mask from the threshold and the seeds, opens it and smooths it, then
        /// zeroes the smoothed input outside it. A seeded watershed on that relief with
        /// 4-connectivity spreads the seed labels, and the result is returned as components with no
        /// size limit.
        /// </summary>
        protected static ConnectedComponentSet SegmentSeeded(Image3DStub img, Image3DStub seed, float thresh)
        {
            int w = img.Width;
            int h = img.Height;

            // 1 - Separating foreground from background
            Image3DStub grayI = new Image3DStub(w, h, 0, 0);
            for (int i = 0; i < grayI.Data.Length; i++)
            {

                // A pixel is foreground when it is brighter than thresh or lies under a dilated
                // seed, so seed areas stay foreground even where the image is dark.
                if (img.Data[i] > thresh || seed.Data[i] > 0)
                {
                    grayI.Data[i] = 1;
                }
                else
                {
                    grayI.Data[i] = 0;
                }
            }

            MathMorphoDradetix morpho = new MathMorphoDradetix();

            // Parameter of the cleanning procedure (short opening and closing)
            int solidCleanningRadius = 2;
            // 2 - Torescue most of the relevant cells in the seeds
            grayI.Data = ImageUtils.Erode(grayI.Data, w, h, solidCleanningRadius);
            // Erosion before dilation with radius 2 is an opening: it removes specks narrower than
            // the structuring element while larger regions keep their extent. The reverse order
            // would be a closing, which fills gaps instead.
            grayI.Data = ImageUtils.Dilate(grayI.Data, w, h, solidCleanningRadius);

            // 3 - Smoothing borders for better mimicry of biological cell's shapes
            float boxConvWindow = 1.0f;
            float[] win = new float[] { boxConvWindow, boxConvWindow };
            // GaussConvBox smooths the binary mask with window 1 in both axes, and the 0.5 cut
            // turns it back into 0/1. A pixel stays foreground when its smoothed value is above
            // one half.
            grayI.Data = morpho.GaussConvBox(grayI.Data, w, h, win);
            for (int i = 0; i < grayI.Data.Length; i++)
            {
                grayI.Data[i] = (grayI.Data[i] > 0.5) ? 1 : 0;
            }

            // Preprocessing of the input image
            win = new float[] { boxConvWindow, boxConvWindow };
            // The input gets the same smoothing; in the loop below, pixels outside the cleaned
            // foreground are set to 0 in this relief.
            float[] cleanedImage = morpho.GaussConvBox(img.Data, w, h, win);
            // Remove background pixels not related to seeds and cleaned segments
            Image3DStub mask = new Image3DStub(seed.Width, seed.Height, 1, 1); // allocation
            for (int p = 0; p < img.Data.Length; p++)
            {
                cleanedImage[p] = ((grayI.Data[p] == 1)) ? cleanedImage[p] : 0;
                mask.Data[p] = ((grayI.Data[p] == 1) || (seed.Data[p] > 0)) ? seed.Data[p] : 0;
            }

            // Watershed transform
            Image3DStub labeledImages = new Image3DStub(w, h, 1, 1);
            // The seeded IFT watershed from the external library uses cleanedImage as the relief,
            // mask for the seed labels, 0 as the third argument and 4-connected neighbours. Its
            // label array becomes the data of labeledImages.
            labeledImages.Data = new CYNOVIK.Lib.ImageProcessing.Segmentation.Watershed().WatershedIFTSeeded(new CYNOVIK.Core.Image(w, h, cleanedImage),
                new CYNOVIK.Core.Image(w, h, mask.Data), 0, CYNOVIK.Lib.Mathematics.Graph.Connectivity2D.C4);


            // A lower bound of 0 and int.MaxValue as the upper bound let components of every size
            // through.
            return new ConnectedComponentSet(labeledImages, ConnectedComponentSet.DEFAULT_CONNECTIVITY, 0, int.MaxValue);
        }

        //
        // Subimage operations
        //

        public static int SelectK(float[][] img, int minK, int maxK)
        {
            // Scores each k in minK..maxK and returns the best. The score is the mean histogram
            // count at the values k-means returns through pp, divided by the mean count at its
            // thresholds. A k whose pp values sit where the histogram is dense and whose
            // thresholds sit where it is sparse scores highest.
            float[] data = img.ToVector();
            float max = Statistics.Max(data);
            // Uses 1000 bins of width max/1000 starting at 0.
            float bin = max / 1000;
            int[] hist = Statistics.MakeHistogram(data, NumericUtils.Sequence(0, max, bin));

            List<float> ms = new List<float>();

            List<float> avgVariations = new List<float>();
            List<float> avgThresholds = new List<float>();
            List<float> ratios = new List<float>();
            for (int k = minK; k <= maxK; ++k)
            {
                float[] pp;
                float[] thrs = Thresholder.GetKmeansThresholds(data, k, out pp);
                float avg = 0;
                foreach (float p in pp)
                {
                    // Linear interpolation between neighbouring bins: p = 2.5·bin gives pi = 2 and
                    // pr = 0.5, adding 0.5·hist[2] + 0.5·hist[3].
                    int pi = (int)(p / bin);
                    float pr = (p - (pi * bin)) / bin;
                    float pl = 1 - pr;
                    avg += hist[pi] * pl + hist[pi + 1] * pr;
                }
                // Average interpolated count over the pp values for this k.
                avgVariations.Add((avg / pp.Length));
                avg = 0;
                foreach (float thr in thrs)
                {
                    int ti = (int)(thr / bin);
                    float tr = (thr - (ti * bin)) / bin;
                    float tl = 1 - tr;
                    avg += hist[ti] * tl + hist[ti + 1] * tr;
                }
                avgThresholds.Add(avg / thrs.Length);
                // Ratio of the two averages for the current k; list position k − minK matches it.
                ratios.Add(avgVariations[avgVariations.Count - 1] / avgThresholds[avgThresholds.Count - 1]);
            }

            // IndexOfMax gives the list position of the highest ratio, and adding minK turns it
            // back into k, e.g. minK 3 and best position 2 return 5.
            return ratios.ToArray().IndexOfMax() + minK;
        }

        public static int SelectK(float[][] img, float segmThr, int minK, int maxK)
        {
            // Picks the k whose lowest k-means threshold lies closest to segmThr. Ties keep the
            // smaller k because the comparison is strict.
            float[] data = img.ToVector();

            int kOut = 0;
            // The pixel count serves as the starting distance. If no k beats it, kOut stays 0 and
            // minK is returned.
            float diffMin = data.Length;
            for (int k = minK; k <= maxK; ++k)
            {
                float[] thrs = Thresholder.GetKmeansThresholds(data, k);
                // Example: first thresholds of 120 for k = 3 and 95 for k = 4 against segmThr 100
                // give distances 20 and 5, so k = 4 wins unless a later k comes closer.
                float diff = Math.Abs(thrs[0] - segmThr);
                if (diff < diffMin)
                {
                    diffMin = diff;
                    kOut = k;
                }
            }
            if (kOut <= 0)
            {
                return minK;
            }
            else
            {
                return kOut;
            }
        }

        /// <summary>
        /// A closing of radius 1 fills one-pixel gaps and holes, then an opening of radius 2
        /// removes parts thinner than that. The output is still label-valued, and callers binarise
        /// it.
        /// </summary>
        public static float[][] SliceProcessing(float[][] slice)
        {
            float[] fslice = Conversion.ToVector<float>(slice);

            int closingRadius = 1;
            float[][] proc0 = ImageUtils.Closing(slice, closingRadius);
            float[][] proc1 = ImageUtils.Opening(proc0, closingRadius * 2);

            return proc1;
        }

        // Segments merging

        public static List<ConnectedComponent> MergeSegments(SegmentationWorkset ws, bool verbose = false)
        {
            // Merges components found in separate k-means slices in three passes. Each component
            // of a higher slice absorbs overlapping components of every lower slice. Segments
            // whose bounding box passes the overlap test then absorb later ones. Segments below a
            // volume limit are dropped. Absorbed components are cleared inside ws.CcsSlices, and
            // ws.Segms, ws.AreaLimit and three messages are written; slice 0 must exist because it
            // supplies the size.
            int slicesNo = ws.CcsSlices.Count;
            int h = ws.CcsSlices[0].LabeledImage.Height;
            int w = ws.CcsSlices[0].LabeledImage.Width;

            List<ConnectedComponent> segms = new List<ConnectedComponent>();

            // Walks from the last slice down to slice 1. Slice 0 has nothing below it, so its
            // surviving components are added after this loop.
            for (int i = slicesNo - 1; i > 0; i--)
            {
                int ccNumber = ws.CcsSlices[i].Count;
                float[] prev = ws.CcsSlices[i - 1].LabeledImage.Data;

                for (int j = 0; j < ccNumber; j++)
                {
                    // processing of single segment
                    ConnectedComponent current = ws.CcsSlices[i][j];
                    // Components cleared by an earlier absorption are skipped, so each pixel set
                    // ends up in one merged segment.
                    if (current.Indices.Count == 0)
                        continue;

                    for (int z = i - 1; z >= 0; z--)
                    {
                        // Components of slice z that overlap current under OverlapThr are appended
                        // to current and cleared. Clearing keeps them from being absorbed twice or
                        // listed on their own later.
                        List<int> nonempty = Utils.FindOverlappingSegmentsIdx(current, ws.CcsSlices[z], ws.OverlapThr);

                        if (nonempty.Count != 0)
                        {
                            foreach (int k in nonempty)
                            {
                                current.AddIndices(ws.CcsSlices[z][k].Indices.ToArray(), w, h);
                                ws.CcsSlices[z][k].Clear();
                            }
                        }
                    }
                    segms.Add(current);
                }
            }
     
            // Add the first slice segments
            for (int k = 0; k < ws.CcsSlices[0].Count; ++k)
            {
                // Only slice-0 components with a non-zero Width are kept; the ones cleared by
                // absorption are skipped here.
                if (ws.CcsSlices[0][k].Width != 0)
                    segms.Add(ws.CcsSlices[0][k]);
            }
            ws.Messages.Add("No. of segments after top-down step:\t" + segms.Count);

            List<ConnectedComponent> ccs = new List<ConnectedComponent>();
            for (int i = 0; i < segms.Count; ++i)
            {
                ConnectedComponent current = segms[i];
                // thr is the area of current's bounding box, e.g. 10 × 20 = 200. A later segment
                // is absorbed only when ComputeRectOverlap returns exactly that value.
                int thr = current.Width * current.Height;

                // A segment emptied earlier in this pass has zero volume, so it neither absorbs
                // others nor enters ccs.
                if (current.Volume == 0) continue;

                for (int j = i + 1; j < segms.Count; ++j)
                {
                    float olapVol = Utils.ComputeRectOverlap(current, segms[j]);
                    if (olapVol == thr)
                    {
                        current.AddIndices(segms[j].Indices.ToArray(), w, h);
                        segms[j].Clear();
                    }
                }
                ccs.Add(current);
            }
            ws.Messages.Add("No. of segments after bottom-up step:\t" + ccs.Count);


            //
            // Consider removing small segments
            //
            float[] volumes = new float[ccs.Count];
            // Volumes are collected in ccs order, so index i refers to the same segment in both
            // arrays.
            for (int i = 0; i < volumes.Length; ++i)
            {
                volumes[i] = ccs[i].Volume;
            }


            // Select 0.1 quantile of segment volumes as a volume threshold;
            // volumes that are smaller than the threshold are considered
            // outliers and erased
            float[] perc = volumes.Percentiles(new float[] { 0.1f });
            // The limit is the value Percentiles returns for 0.1 of the volumes, capped at 300,
            // e.g. 450 gives 300 and 120 gives 120. Segments with a volume at or above it are
            // kept.
            ws.AreaLimit = Math.Min(perc[0], 300);
            segms = new List<ConnectedComponent>();
            for (int i = 0; i < volumes.Length; ++i)
            {
                if (ccs[i].Volume >= ws.AreaLimit)
                    segms.Add(ccs[i]);
            }
            ws.Messages.Add("No. of segments after small areas removal:\t" + segms.Count);

            // The returned list is the same object stored in ws.Segms.
            ws.Segms = segms;

            return ws.Segms;
        }

        /// <summary>
        /// Delegates to GVFSegmentation with GaussWindow and the fixed arguments 0.5, 50 and 10000.
        /// Unlike the other segmenters, verbose defaults to true, so a plain call writes
        /// flim_gvf.png.
        /// </summary>
        public static ConnectedComponentSet SegmentGVF(float[][] img, SegmSettings segmSettings, bool verbose = true)
        {
            int w = img[0].Length;
            int h = img.Length;
            GVFSegmentation procedure = new GVFSegmentation(new Image3DStub(img), segmSettings.GaussWindow,
                0.5f, 50, 10000);
            procedure.Verbose = verbose;
            ConnectedComponentSet  ccs = procedure.Segment();
            if (verbose == true) ccs.LabeledImage.Data.ToMatrix(ccs.LabeledImage.Height).SaveToPngNormalize("flim_gvf.png");
            return ccs;
        }

        //
        // Lifetime computation
        //

        public static LifetimeData ComputeLifetimeLUT(SDTData sdtData, LifetimeSettings lfSets, Utils.Lut expLut)
        {
            // Sum of counts in time bins (for every pixel)
            float[][] imageBlockSum = Utils.ComputeZSumFloat(sdtData.Data.Block);
            // Fits every pixel whose decay sum is above an automatic threshold and returns
            // lifetime and amplitude maps plus a lifetime histogram. Pixels that are not fitted
            // stay 0 in both maps. The threshold is the one k-means threshold that splits the
            // summed image into two classes, and hist.log is always written to the working
            // directory.
            float imgMin = Statistics.Min(imageBlockSum);
            float imgMax = Statistics.Max(imageBlockSum);
            
            // Sum of all counts in SDT data
            float[] zsums = Utils.ComputeZSums(sdtData.Data.Block);
            // Per-bin decay summed over all pixels and converted to photons; below it becomes the
            // weight vector shared by every pixel.
            zsums = NumericUtils.Mul(zsums, 1.0f / sdtData.Data.PhotonsPerCount);
            
            // Guessing threshold to use
            float[] data = imageBlockSum.ToVector();
            // With two classes k-means yields one threshold, used as the cut between background
            // and fitted pixels.
            float[] thrs = Thresholder.GetKmeansThresholds(data, 2);
            float zsum5p = thrs[0];

            //
            // Compute map of lifetimes/amplitudes
            //
            float[][] lfMap = new float[sdtData.Data.BlockHeight][];
            // All rows are allocated one by one before each row's parallel loop. Every column task
            // writes only its own [y][x] cell.
            float[][] aMap = new float[sdtData.Data.BlockHeight][];

            // Scan through image pixels (computations of the lifetime map)
            for (int y = 0; y < sdtData.Data.BlockHeight; ++y)
            {
                lfMap[y] = new float[sdtData.Data.BlockWidth];
                aMap[y] = new float[sdtData.Data.BlockWidth];
                // Only the columns of a row run in parallel; Parallel.For returns after all of
                // them finish, so rows are processed one after another.
                Parallel.For(0, sdtData.Data.BlockWidth, (x) =>
                {
                    float[] sigmas; // alias of input data
                    float[] mod = Utils.GetDecayTrace(sdtData.Data.Block, x, y, lfSets.BinCount, out sigmas);
                    float zsum = mod.Sum();

                    // Pixels whose raw trace sum is at or below zsum5p keep 0 in both maps.
                    if (zsum > zsum5p)
                    {
                        // Counts are converted to photons and the trace is scaled to a peak of 1.
                        // thirdModMax keeps that peak so the amplitude can be returned to photon
                        // scale below.
                        mod = NumericUtils.Mul(mod, 1.0f / sdtData.Data.PhotonsPerCount);
                        sigmas = NumericUtils.Mul(sigmas, 1.0f / sdtData.Data.PhotonsPerCount);
                        float thirdModMax = Statistics.Max(mod);
                        mod = NumericUtils.Mul(mod, 1/thirdModMax);

                        //
                        // "Pixel's decay trace" fitting of the convolved model
                        //
                        const int sta = 25;
                        // Only bins 25 to 239, as handed to Subvector, enter the fit; sta also
                        // places the fit window on the time axis.
                        const int end = 239;
                        float[] modIn = Utils.Subvector(mod, sta, end);
                        float[] weights = Utils.Subvector(zsums, sta, end);
                        // Weights are 1 / sqrt of the summed decay in each bin, so bins with more
                        // total counts weigh less, the same for every pixel.
                        weights = Utils.Reciprocal(weights);
                        weights = NumericUtils.Sqrt(weights);
                        float[] lifetimes = EstimateLifetimeExGaussAlglibLUT(modIn, expLut, sta, weights);
                    
                        // lifetime map
                        lfMap[y][x] = lifetimes[2] * 1000;
                        aMap[y][x] = 1/(lifetimes[3] * thirdModMax);
                    }
                });
            } // lifetime map computation

            // Cut high and low lifetime values
            CutLifetimeValues(ref lfMap);

            //
            //  Scan through image pixels (make histogram)
            //
            const int lifetimeHistogramResolution = 100;
            // After CutLifetimeValues only non-zero lifetimes are histogrammed, in 100 equal bins
            // between their minimum and maximum, e.g. 1500 to 3500 gives bins 20 wide.
            float[] lfMapNonZero = Utils.ToVectorNonZeroes(lfMap);
            float lfMapMin = Statistics.Min(lfMapNonZero);
            float lfMapMax = Statistics.Max(lfMapNonZero);

            float lfMapBinSize = (lfMapMax - lfMapMin) / lifetimeHistogramResolution;
            float[] histoBins = NumericUtils.Sequence(lfMapMin, lfMapMax, lfMapBinSize);
            int[] lifetimeHistogram = Statistics.MakeHistogram(lfMapNonZero, histoBins);

            // Keys are bin middles; Dictionary.Add throws if two middles are equal.
            Dictionary<float, int> lifetimeHistogramMap = new Dictionary<float, int>();
            float[] middles = NumericUtils.Middles(histoBins);
            for (int i = 0; i < lifetimeHistogram.Length; ++i)
            {
                lifetimeHistogramMap.Add(middles[i], lifetimeHistogram[i]);
            }

            // histogram log
            List<string> histLines = new List<string>();
            histLines.Add(StringUtils.ToString(middles));
            histLines.Add(StringUtils.ToString(lifetimeHistogram));
            // Written on every call, overwriting hist.log in the working directory.
            File.WriteAllLines("hist.log", histLines.ToArray());

            LifetimeData outputData = new LifetimeData();
            outputData.Lifetime = lfMap;
            outputData.A = aMap;
            outputData.LifetimeHistogram = lifetimeHistogramMap;
            
            return outputData;
        }

        /// <summary>
        /// Builds a lifetime map from one IRF averaged over the pixels that reach lfSets.Threshold.
        /// Each pixel above that threshold is fitted with EstimateLifetime, and the map is written
        /// to lifetime.txt and lifetime.png.
        /// </summary>
        public static float[][] ComputeLifetime(SDTData sdtData, LifetimeSettings lfSets)
        {
            //
            // irf approximation
            //

            // No LUT
            float[] irf = ComputeIRF(sdtData.Data.Block, lfSets.Threshold, lfSets.BinCount);
            // Converts the IRF to photons in place.
            NumericUtils.Mul(ref irf, 1.0f / sdtData.Data.PhotonsPerCount);

            float[][] lifetimes = new float[sdtData.Data.BlockHeight][];

            int ts = 0; // irf index to start the convolution

            //
            // Compute map of lifetimes/amplitudes
            //
            for (int y = 0; y < sdtData.Data.BlockHeight; ++y)
            {
                lifetimes[y] = new float[sdtData.Data.BlockWidth];
                for (int x = 0; x < sdtData.Data.BlockWidth; ++x)
                {
                    float zSum = 0;
                    // Sums only the first 256 bins, so each pixel's trace must have at least 256
                    // entries.
                    for (int z = 0; z < 256; ++z) zSum += sdtData.Data.Block[y][x][z];
                    if (zSum > lfSets.Threshold)
                    {
                        float[] mod = new float[sdtData.Data.Block[y][x].Length];
                        for (int i = 0; i < mod.Length; ++i) mod[i] = sdtData.Data.Block[y][x][i];
                        // NormalizeL1 scales the trace to unit sum, so bright and dim pixels enter
                        // the fit on the same scale.
                        NumericUtils.NormalizeL1(ref mod);

                        //
                        // "Pixel's decay trace" fitting of the convolved model
                        //
                        float[] res = EstimateLifetime(mod, lfSets, irf, ts);
                        // Stores result index 1, already ×1000 from EstimateLifetime; pixels that
                        // are not fitted stay 0.
                        lifetimes[y][x] = res[1];
                    }
                } // lifetime map computation
            } // lifetime map computation

            string[] lfLines = StringUtils.ToStrings(lifetimes, false);
            File.WriteAllLines("lifetime.txt", lfLines);
            ImageUtils.SaveToPngNormalize(lifetimes, "lifetime.png");

            return lifetimes;
        }


        //
        // Lifetime estimation
        //

        public static float[] EstimateLifetime(float[] pts, LifetimeSettings lfSets, float[] irf, int ts)
        {
            // Estimate
            double[] xvals = new double[256];
            // Fits pts against bin indices 0..255 with start values 0.005 and 30 and the given
            // IRF, so pts is expected to hold 256 values. fitPars.timeStep is DEFAULT_DELTA_T
            // rather than 1, so only the ×1000 applies, e.g. 2.5 becomes 2500.
            for (int i = 0; i < xvals.Length; ++i) xvals[i] = i;
            // time values
            double[] yvals = pts.ToDoubles();
            // expected counts
            Utils.FittingParams fitPars = new Utils.FittingParams { irf = irf, ts = 0, ExpLut = null, timeStep = DEFAULT_DELTA_T };
            float[] res = Utils.AlglibFitting(xvals, yvals, new double[] { 0.005, 30 }, fitPars);

            res[1] = res[1] * 1000;
            if (fitPars.timeStep == 1) res[1] = res[1] * DEFAULT_DELTA_T;

            return res;
        }

        /// <summary>
        /// Needs no fitting: the lifetime is the weighted mean position of the decay minus that of
        /// its IRF, both on 1-based positions. The IRF is taken from the positive rises of pts up
        /// to two bins past the steepest one. Example: means 40 and 15 give 25 bins, returned as 25
        /// × 1000 × 0.0976563 ≈ 2441.4.
        /// </summary>
        public static float[] EstimateLifetimeExGauss(float[] pts)
        {
            float[] dxs = ComputeIRFLocal(pts);
            float dsum = dxs.Sum();
            // Normalises the IRF to unit sum so it can serve as weights for the mean and spread.
            float[] dys = dxs.Mul(1.0f / dsum);
            float[] irfX = NumericUtils.Sequence(1, dys.Length, 1);
            float irfMean = Utils.Mean(irfX, dys);
            float irfSigma = Utils.SD(irfX, dys, irfMean);
            irfSigma *= (dys.Length / (dys.Length - 1));

            // mean lifetime
            irfX = NumericUtils.Sequence(1, pts.Length, 1);
            float sum = NumericUtils.Sum(pts);
            float[] ys2 = NumericUtils.Mul(pts, 1.0f / sum);
            float mean2 = Utils.Mean(irfX, ys2);
            float sigma2 = Utils.SD(irfX, ys2, mean2);

            float exp = mean2 - irfMean;
            float exprate = 1 / exp;
            float d = Statistics.Max(dxs);
            // Because dys = dxs / dsum, d / max(dys) equals dsum, so ampl becomes 1 / (dsum ·
            // exprate) = exp / dsum, e.g. exp 25 and dsum 500 give 0.05.
            float ampl = d / Statistics.Max(dys) * exprate;
            ampl = 1 / ampl;
            return new float[] { ampl, (exp) * 1000 * DEFAULT_DELTA_T };
        }

        /// <summary>
        /// Fits a four-parameter model on a time axis that starts at startTime·DEFAULT_DELTA_T,
        /// with start values drawn from the moments of pts. Callers read the result as [Gaussian
        /// mean, Gaussian sigma, lifetime, amplitude]. ComputeLifetimeCurveLUT passes elements 0
        /// and 1 to ComputeIRFGaussian and stores element 2 ×1000 as the lifetime.
        /// </summary>
        public static float[] EstimateLifetimeExGaussAlglibLUT(float[] pts, Utils.Lut expLut, int startTime = 0, float[] w = null)
        {
            int timeSamples = pts.Length; // irf might be shorter
            // Estimate
            float[] xvals = NumericUtils.Sequence(startTime * DEFAULT_DELTA_T, (startTime + timeSamples - 1) * DEFAULT_DELTA_T, DEFAULT_DELTA_T);
            // The axis runs in steps of DEFAULT_DELTA_T from startTime; startTime 25 with 215
            // samples spans 25·0.0976563 ≈ 2.44 to 239·0.0976563 ≈ 23.34.
            double[] xvalsd = xvals.ToDoubles();

            // time values
            double[] yvals = pts.ToDoubles();
            // expected counts:  
            // a * exp((sigma * sigma - 2 * t * tau) / (2 * tau * tau)) 
            //     * erfc((sigma * sigma - t  * t) / (sqrt(2) * sigma*tau));

            // moments = mu, sigma, skew
            double[] ys = yvals.Mul(1 / yvals.Sum());
            // Moments treat the trace as a distribution over time, because ys sums to 1.
            double mu = Utils.Mean(xvalsd, ys);
            double sigma = Utils.SD(xvalsd, ys, mu);
            double skew = Utils.Skew(xvalsd, ys, mu, sigma);

            // The third parameter starts at 0.8·mu and the first at mu − skew. The second starts
            // at sqrt(sigma² − (0.8·mu)²) when 0.8·mu < sigma, else 0.15, e.g. mu 5 and sigma 5
            // give 4 < 5 and sqrt(25 − 16) = 3.
            double n2exp = mu * 0.8;
            double exp = mu - skew;
            double sigma2 = (n2exp < sigma) ? Math.Sqrt(sigma * sigma - n2exp * n2exp) : 0.15;

            Utils.FittingParams fitPars = new Utils.FittingParams();
            fitPars.irf = null;
            fitPars.ts = 0;
            fitPars.ExpLut = expLut;
            fitPars.timeStep = 1;
            fitPars.Weights = w;
            // Scale and both boundary arrays follow parameter order. The bounds hold the first in
            // 2..10, the second in 0.01..0.5, the third in 0.5..5 and the fourth in 0.5..10.
            fitPars.ObjFunction = Utils.SingleExGaussianNoIrfLC4;
            fitPars.Scale = new float[] { 10, 1, 10, 1 };
            fitPars.BoundaryHigh = new float[] { 10, 0.5f, 5, 10 };
            fitPars.BoundaryLow = new float[] { 2, 0.01f, 0.5f, 0.5f };

            // Only upper bounds are applied to the start values here, and the fourth starts at 1.
            // In the example above, the sigma start of 3 becomes 0.5.
            exp = Math.Min(exp, fitPars.BoundaryHigh[0]);
            sigma2 = Math.Min(sigma2, fitPars.BoundaryHigh[1]);
            n2exp = Math.Min(n2exp, fitPars.BoundaryHigh[2]);
            float[] res = Utils.AlglibFittingExGauss(xvalsd, yvals, new double[] { exp, sigma2, n2exp, 1 }, fitPars);
            return res;
        }


        /// <summary>
        /// Fits against positions 1..256 with start values 0.01 and 20. With timestep 1, result
        /// index 1 is converted by ×1000×DEFAULT_DELTA_T, e.g. 25 → 2441.4; with any other
        /// timestep, only ×1000.
        /// </summary>
        public static float[] EstimateLifetimeLUT(float[] pts, LifetimeSettings lfSets, float[] irf, 
            int ts, Utils.Lut expLut, float[] w = null, float timestep = 1)
        {
            // Estimate
            float[] xvals = NumericUtils.Sequence(1, 256, 1);
            double[] xvalsd = xvals.ToDoubles();
            
            // time values
            double[] yvals = pts.ToDoubles();
            // expected counts
            float[] res = Utils.AlglibFitting(xvalsd, yvals, new double[] { 0.01, 20 },
                new Utils.FittingParams { irf = irf, ts = ts, ExpLut = expLut, timeStep = timestep, Weights = w});
            
            res[1] = res[1] * 1000;
            if (timestep == 1) res[1] = res[1] * DEFAULT_DELTA_T;

            return res;
        }

        /// <summary>
        /// Evolutionary fit of two parameters starting from 0.02 and 30, with 50 generations of 30
        /// individuals on x values 0..255 as one-element vectors. fitPars.ts is 0 whatever ts is
        /// passed. The Random is unseeded, so repeated calls can differ for the same trace; result
        /// index 1 is scaled as in EstimateLifetimeLUT.
        /// </summary>
        public static float[] EstimateLifetimeEdaLUT(float[] pts, LifetimeSettings lfSets, 
            float[] irf, int ts, Utils.Lut expLut, float[] w = null, float timestep = 1)
        {
            // Estimate
            List<double[]> xvals = new List<double[]>();
            for (int i = 0; i < 256; ++i)
            {
                xvals.Add(new double[] { i });
            }
            
            // time values
            double[] pt = pts.ToDoubles();
            // expected counts
            float[] startValues = new float[] { 0.02f, 30f };
            EAParameters eaPars = new EAParameters
            {
                GenerationsNumber = 50,
                PopulationSize = 30,
                IndividualSize = startValues.Length,
                SeedIndividual = startValues,
                RNG = new Random()
            };
            Utils.FittingParams fitPars = new Utils.FittingParams { irf = irf, ts = 0, ExpLut = expLut, timeStep = timestep,
                Weights = w };
            SingleExpFitness fitness = new SingleExpFitness();
            fitness.Weights = (w != null) ? w : null;
            fitness.XValues = xvals;
            fitness.YValues = pt;
            fitness.FittingPars = fitPars;
            float[] res = Fitting.EDAFitting(eaPars, null, null, fitness, startValues, fitPars);
            res[1] = res[1] * 1000;
            if (timestep == 1) res[1] = res[1] * DEFAULT_DELTA_T;

            return res;
        }

        /// <summary>
        /// Real-coded genetic fit of the four-parameter model on the same time axis as
        /// EstimateLifetimeExGaussAlglibLUT, starting from {3, 0.15, 2.5, 1}. The mutation rate is
        /// 1/4 per gene. The result is returned unscaled, and the unseeded Random lets runs differ.
        /// </summary>
        public static float[] EstimateLifetimeRCGALUT(float[] pts, Utils.Lut expLut, int startTime, float[] w = null)
        {
            int timeSamples = pts.Length; // irf might be shorter
            // Estimate
            float[] xvals = NumericUtils.Sequence(startTime * DEFAULT_DELTA_T, (startTime + timeSamples - 1) * DEFAULT_DELTA_T, DEFAULT_DELTA_T);
            List<double[]> xvalsd = new List<double[]>();
            foreach (float x in xvals)
                xvalsd.Add(new double[] { x });

            // time values
            double[] yvals = pts.ToDoubles();
            // expected counts:  
            // a * exp((sigma * sigma - 2 * t * tau) / (2 * tau * tau)) 
            //     * erfc((sigma * sigma - t  * t) / (sqrt(2) * sigma*tau));
            
            // start values
            float[] startValues = new float[] { 3, 0.15f, 2.5f, 1 };
            EAParameters eaPars = new EAParameters
            {
                GenerationsNumber = 50,
                PopulationSize = 50,
                IndividualSize = startValues.Length,
                SeedIndividual = startValues,
                GeneValueRange = 100,
                MinGeneValue = 0,
                XRate = 0.7f,
                MRate = 1f / startValues.Length,
                MutationStep = 0.05f,
                TournamentSize = 5,
                OffspringNumber = 2,
                ParentsNumber = 2,
                RNG = new Random()
            };

            Utils.FittingParams fitPars = new Utils.FittingParams {
                irf = null, ts = 0, ExpLut = expLut, timeStep = DEFAULT_DELTA_T,
                Weights = w
            };
            SingleExpFitness fitness = new SingleExpFitness();
            fitness.Weights = (w != null) ? w : null;
            fitness.XValues = xvalsd;
            fitness.YValues = yvals;
            fitness.FittingPars = fitPars;
            float[] res = Fitting.RCGAFitting(eaPars, null, null, fitness, startValues, fitPars);
            return res;
        }

        //
        // LifetimeCurve computation
        //

        public static LifetimeCurve ComputeLifetimeCurveLUT(SDTData sdtData, LifetimeSettings lfSets,
            int x, int y, Utils.Lut expLut)
        {
            // Repeats the map fit of ComputeLifetimeLUT for pixel (x, y). It also returns the
            // model curve, a Gaussian IRF from the fitted mean and sigma, the photon-scale trace
            // and a chi-square over the fit window. Unlike the map version, weights come from the
            // pixel's own normalised window, cut with SubvectorFilterEnd, instead of the summed
            // decay.
            const float DELTA_T = DEFAULT_DELTA_T;
            float[] zsums = Utils.ComputeZSums(sdtData.Data.Block);
            NumericUtils.Mul(ref zsums, 1.0f / sdtData.Data.PhotonsPerCount);

            float[] sigmas;
            float[] decayTrace = Utils.GetDecayTrace(sdtData.Data.Block, x, y, lfSets.BinCount, out sigmas);
            NumericUtils.Mul(ref decayTrace, 1.0f / sdtData.Data.PhotonsPerCount);
            NumericUtils.Mul(ref sigmas, 1.0f / sdtData.Data.PhotonsPerCount);
            // Keeps the photon-scale peak so the curve and trace can be scaled back after fitting
            // the trace normalised to 1.
            float thirdModMax = decayTrace.Max();
            decayTrace = decayTrace.Mul(1/thirdModMax);

            //
            // "Pixel's decay trace" fitting of the convolved model
            //
            const int sta = 25;
            const int end = 239;
            float[] modIn = Utils.SubvectorFilterEnd(decayTrace, sta, end);
            float[] weights = Utils.Reciprocal(modIn);
            weights = weights.Sqrt();
            float[] lifetimes = EstimateLifetimeExGaussAlglibLUT(modIn, expLut, sta, weights);

            LifetimeCurve lc = new LifetimeCurve();
            lc.A = lifetimes[3];
            lc.Lifetime = lifetimes[2] * 1000;

            // Evaluates the model from the fitted parameters in DELTA_T steps, then scales it by
            // thirdModMax / modIn.Max() to undo the peak normalisation of the fit window.
            lc.Curve = Utils.ComputeExGaussian(lifetimes.ToDoubles(), Utils.SingleExGaussianNoIrfLC4, DELTA_T);
            lc.Curve = lc.Curve.Mul(thirdModMax / modIn.Max()); 
            
            // Builds the Gaussian IRF from fitted index 0 as the mean and index 1 as the sigma,
            // rescaled so its peak equals the curve's peak.
            lc.IRF = ComputeIRFGaussian(lifetimes[0], lifetimes[1], DELTA_T);
            lc.IRF = lc.IRF.Mul(lc.Curve.Max() / lc.IRF.Max());
            
            lc.DecayTrace = decayTrace.Mul(thirdModMax);
            // Chi-square starts at whichever comes later, the first IRF sample above 1 or bin 25,
            // and ends at bin 239.
            int irfStart = Utils.FirstAbove(lc.IRF, 1);
            lc.ChiSquareValue = Utils.ComputeChiSquare(lc.DecayTrace, lc.Curve,
                Math.Max(irfStart, sta), end,
                out lc.ChiSquareResiduals);

            return lc;
        }

        /// <summary>
        /// Fits one pixel with the EDA method and an IRF estimated from that pixel's own trace. The
        /// IRF is converted to a Gaussian and scaled to a peak of STRANGE_IRF_MAX.
        /// </summary>
        public static LifetimeCurve ComputeLifetimeCurveEdaLUT(SDTData sdtData, LifetimeSettings lfSets,
            int x, int y, Utils.Lut expLut)
        {
            const float TIME_STEP = 1;

            float[] sigmas;
            float[] decayRace = Utils.GetDecayTrace(sdtData.Data.Block, x, y, lfSets.BinCount, out sigmas);
            float[] irf = ComputeGaussianIRFLocal(decayRace);
            
            // normalize
            irf = irf.Mul(STRANGE_IRF_MAX / irf.Max());
            decayRace = decayRace.Mul(1.0f / sdtData.Data.PhotonsPerCount);
            sigmas = sigmas.Mul(1.0f / sdtData.Data.PhotonsPerCount);

            Utils.Reciprocal(sigmas);

            float[] res = EstimateLifetimeEdaLUT(decayRace, lfSets, irf, 0, expLut, null, TIME_STEP);
            LifetimeCurve lc = new LifetimeCurve();
            lc.A = res[0];
            lc.Lifetime = res[1];
            // TIME_STEP is the constant 1, so the first branch runs. Dividing by 97.6563, which is
            // 1000 × DEFAULT_DELTA_T, undoes the scaling of EstimateLifetimeEdaLUT, e.g. 2441.4 →
            // 25, before ConvolveLUT builds the curve.
            lc.Curve = (TIME_STEP == 1) ? ComputeLifetimeCurve(res[0], res[1] / 97.6563f, irf, TIME_STEP, null) :
                ComputeLifetimeCurve(res[0], res[1] / 1000, irf, TIME_STEP, null);
            // The returned IRF is converted to photons.
            lc.IRF = irf.Mul(1.0f / sdtData.Data.PhotonsPerCount);
            lc.DecayTrace = decayRace;
            // Reduced chi-square uses the photon-scale sigmas and res.Length as the number of
            // fitted parameters.
            lc.ChiSquareValue = Utils.ComputeReducedChiSquare(lc.DecayTrace, lc.Curve, sigmas, res.Length,
                out lc.ChiSquareResiduals);

            return lc;
        }

        /// <summary>
        /// Produces the same outputs as ComputeLifetimeCurveEdaLUT, but the lifetime and amplitude
        /// come from the moment estimate of EstimateLifetimeExGauss on the photon-scaled trace.
        /// </summary>
        public static LifetimeCurve ComputeLifetimeCurveExGaussian(SDTData sdtData, LifetimeSettings lfSets,
            int x, int y, Utils.Lut expLut)
        {
            const float DELTA_T = 1;
            
            float[] sigmas;
            float[] decayRace = Utils.GetDecayTrace(sdtData.Data.Block, x, y, lfSets.BinCount, out sigmas);
            float[] irf = ComputeGaussianIRFLocal(decayRace);

            // normalize
            irf = irf.Mul(STRANGE_IRF_MAX / irf.Max());
            decayRace = decayRace.Mul(1.0f / sdtData.Data.PhotonsPerCount);
            sigmas = sigmas.Mul(1.0f / sdtData.Data.PhotonsPerCount);

            Utils.Reciprocal(sigmas);

            float[] res = EstimateLifetimeExGauss(decayRace);

            LifetimeCurve lc = new LifetimeCurve();
            lc.A = res[0];
            lc.Lifetime = res[1];
            // The same division by 97.6563 turns exp·1000·DEFAULT_DELTA_T back into exp, the
            // lifetime in bins.
            lc.Curve = (DELTA_T == 1) ? ComputeLifetimeCurve(res[0], res[1] / 97.6563f, irf, DELTA_T, null) :
                ComputeLifetimeCurve(res[0], res[1] / 1000, irf, DELTA_T, null);
            lc.IRF = irf.Mul(1.0f / sdtData.Data.PhotonsPerCount);
            lc.DecayTrace = decayRace;
            lc.ChiSquareValue = Utils.ComputeReducedChiSquare(lc.DecayTrace, lc.Curve, sigmas, res.Length, out lc.ChiSquareResiduals);

            return lc;
        }

        //
        // Exp, irf computation
        //
        public static float[] ComputeLifetimeCurve(float a, float tau, float[] irf, float timestep, Utils.Lut expLut)
        {
            // Wraps ConvolveLUT with start index 0; expLut may be null, as both curve methods pass
            // it.
            return Utils.ConvolveLUT(a, tau, irf, 0, timestep, expLut);
        }

        public static float[] GetMeasurementWeights(float[] sigmas)
        {
            // Weights are element-wise reciprocals of the sigmas.
            float[] res = Utils.Reciprocal(sigmas);
            return res;
        }

        /// <summary>
        /// Finds a window around the positive part of v: it starts two bins before the first
        /// positive value and ends one bin before the second positive value found scanning back
        /// from the end.
        /// </summary>
        public static void ComputeStartEnd(float[] v, out int start, out int end)
        {
            // start becomes negative when the first positive value sits at index 0 or 1.
            start = Utils.FirstAbove(v, 0) - 2;
            int cnt = 0;
            // Example: v = [0,0,0,5,7,3,0,2,0] gives start 1. Scanning back hits 2 at index 7,
            // then 3 at index 5, so end = 4. If fewer than two positives lie after start, end =
            // start + 1.
            for (int i = v.Length - 1; i > start; --i)
            {
                if (v[i] > 0)
                {
                    ++cnt;
                    if (cnt > 1) 
                    {
                        end = i - 1; 
                        return;
                    }
                }
            }
            end = start + 1;
        }

        /// <summary>
        /// Trims the lifetime map using percentiles of its non-zero values. The lower cut is the
        /// 0.025 value but never above 2000, and the upper cut is the 0.99 value but never below
        /// 3100. Example: 1500 and 2800 give cuts of 1500 and 3100; 2400 and 4000 give 2000 and
        /// 4000.
        /// </summary>
        public static void CutLifetimeValues(ref float[][] lfMap)
        {
            float[] nonZeroes = Utils.ToVectorNonZeroes(lfMap);
            float[] lifetimePercs = Statistics.Percentiles(nonZeroes, new float[] { 0.025f, 0.99f });

            Utils.ApplyThreshold(ref lfMap, Math.Min(lifetimePercs[0], 2000f));
            // Here the third argument of ApplyThresholdTop is 0, whereas Segment passes the
            // threshold itself.
            Utils.ApplyThresholdTop(ref lfMap, Math.Max(lifetimePercs[1], 3100), 0);
        }

        /// <summary>
        /// Averages an IRF over the whole block. For each pixel whose trace sum reaches thr, the
        /// positive forward differences of the trace are accumulated and then divided by the number
        /// of such pixels. The average is cut two bins past its maximum.
        /// </summary>
        public static float[] ComputeIRF(int[][][] block, int thr, int bin, float timestep = 1)
        {
            float[] irf = new float[256];
            int cnt = 0;
            for (int y = 0; y < block.Length; ++y)
            {
                for (int x = 0; x < block[y].Length; ++x)
                {
                    //
                    // "Pixel's decay trace" fitting of the convolved model
                    //
                    float[] sigmas;
                    float[] pts = Utils.GetDecayTrace(block, x, y, bin, out sigmas);
                    float sum = pts.Sum();
                    if (sum >= thr)
                    {
                        float[] ir = ComputeIRFRaw(pts, timestep);
                        NumericUtils.Accumulate(ref irf, ir);
                        ++cnt;
                    }
                }
            }
            // If no pixel reaches thr, cnt is 0 and 1.0f / cnt is positive infinity.
            irf = irf.Mul(1.0f / cnt);

            int irfIdx = irf.IndexOfMax(); // located at 1/3 of irf
            // irf2 keeps indices 0..peak + 2, e.g. a peak at 30 gives 33 values. A peak in the
            // last two bins would ask for more elements than irf holds.
            float[] irf2 = new float[irfIdx + 3];
            for (int i = 0; i < irf2.Length; ++i) irf2[i] = irf[i];
            return irf2;
        }

        public static float[] ComputeGaussianIRF(int[][][] block, int thr, int bin, float timestep = 1)
        {
            // Uses the block-wide IRF computed with step 1 and swaps it for a Gaussian of the same
            // length and peak.
            float[] irfNWide = ComputeIRF(block, thr, bin, 1);
            float[] gaussIRF = ConvertIRFToGaussian(irfNWide);
            return gaussIRF;
        }

        public static float[] ComputeIRFRaw(int[] pts, float timestep = 1)
        {
            int l = pts.Length;
            float[] ir = new float[l];
            int pt0 = pts[0];
            for (int i = 1; i < l; ++i)
            {
                // The integer difference is divided by the float step. Example: pts [0,2,7,5]
                // gives ir [2,5,0,0]; falls become 0, and the last element is never written, so it
                // stays 0.
                float val = (pts[i] - pts[i - 1]) / timestep;
                ir[i - 1] = (val > 0) ? val : 0; // unrealistic negative coefficients
            }
            return ir;
        }

        public static float[] ComputeIRFRaw(float[] pts, float timestep = 1)
        {
            int l = pts.Length;
            float[] ir = new float[l];
            int pt0 = (int)pts[0];
            for (int i = 1; i < l; ++i)
            {
                // Same as the int overload, for float traces.
                float val = (pts[i] - pts[i - 1]) / timestep;
                ir[i - 1] = (val > 0) ? val : 0; // unrealistic negative coefficients
            }
            return ir;
        }

        public static float[] ComputeIRFLocal(int[] pts, float timestep = 1)
        {
            // Like ComputeIRF but for a single trace: positive rises cut two bins past the
            // steepest rise.
            float[] ir = ComputeIRFRaw(pts, timestep);
            int irfIdx = ir.IndexOfMax(); // located at 1/3 of irf
            float[] irf2 = new float[irfIdx + 3];
            for (int i = 0; i < irf2.Length; ++i) irf2[i] = ir[i];
            return irf2;
        }

        public static float[] ComputeIRFLocal(float[] pts, float timestep = 1)
        {
            float[] ir = ComputeIRFRaw(pts, timestep);
            int irfIdx = ir.IndexOfMax(); // located at 1/3 of irf
            float[] irf2 = new float[irfIdx + 3];
            for (int i = 0; i < irf2.Length; ++i) irf2[i] = ir[i];
            return irf2;
        }

        public static float[] ComputeGaussianIRFLocal(int[] pts, float timestep = 1)
        {
            // Gaussian version of the single-trace IRF.
            float[] irfNWide = ComputeIRFLocal(pts, timestep);
            return ConvertIRFToGaussian(irfNWide);
        }

        public static float[] ComputeGaussianIRFLocal(float[] pts, float timestep = 1)
        {
            float[] irfNWide = ComputeIRFLocal(pts, timestep);
            return ConvertIRFToGaussian(irfNWide);
        }

        /// <summary>
        /// Replaces an IRF by a Gaussian with the same weighted mean and spread, sampled at
        /// positions 1..n and rescaled to the IRF's peak. Sigma is multiplied by n/(n − 1), e.g.
        /// 33/32 ≈ 1.031 for 33 samples, so n must exceed 1 and the IRF sum must be non-zero.
        /// </summary>
        public static float[] ConvertIRFToGaussian(float[] irf)
        {
            float sum = NumericUtils.Sum(irf);
            float[] ys = NumericUtils.Mul(irf, 1.0f / sum);

            float[] irfX = NumericUtils.Sequence(1, ys.Length, 1);
            float irfMean = Utils.Mean(irfX, ys);
            float irfSigma = Utils.SD(irfX, ys, irfMean);
            irfSigma = irfSigma * ys.Length / (ys.Length - 1);

            float[] target = new float[ys.Length];
            target = NumericUtils.Gaussian(irfX, irfMean, irfSigma);
            float maxVal = Statistics.Max(irf);
            target = NumericUtils.Mul(target, maxVal / Statistics.Max(target));
            return target;
        }

        public static float[] ComputeIRFGaussian(float mean, float sigma, float timestep)
        {
            // Sampling stops near mean + 3·sigma. Example: mean 2, sigma 0.2 and step 0.0976563
            // give 2.6 / 0.0976563 ≈ 26.6 → 26, so samples run from 0 up to 25 steps, about 2.44.
            int idxEnd = (int)((mean + 3 * sigma) / timestep);
            float[] res = NumericUtils.Gaussian(NumericUtils.Sequence(0, (idxEnd - 1) * timestep, timestep), mean, sigma);
            return res;
        }

        /// <summary>
        /// Aligns each segment to the CFP image by phase correlation before analysis. Each
        /// segment's mask, weighted by summed counts, is shifted, cropped to the block size and
        /// combined with OverlayMax. Components are then extracted again and passed to the overload
        /// that takes a component set.
        /// </summary>
        public static FretAnalysisResult FretAnalysis(FretDataSet fretData,
            FretSettings fretSettings, bool verbose = false)
        {
            // Convert to array
            float maxVal = Statistics.Max(fretData.CFPImage.Data);
            float[] cfpDataImage = fretData.CFPImage.Data;
            float[][] ccfpDataImage = cfpDataImage.ToMatrix(fretData.CFPImage.Height);

            // Rescale
            Bitmap btmRef = ImageUtils.Resize(ccfpDataImage.ConvertToBitmap(),
                fretData.LifetimeData.Lifetime[0].Length, fretData.LifetimeData.Lifetime.Length);
            // The CFP image is resized to the lifetime map's width and height so it shares the
            // grid of the segment masks.
            ccfpDataImage = ImageUtils.ConvertToGrayscaleTableFloat(btmRef);
            if (verbose == true) ImageUtils.SaveToPngNormalize(ccfpDataImage, "flim_refdown.png");

            // Local Gaussian blur
            float refGaussWidth = 1.0f;
            // refGaussWidth is fixed at 1, so this blur always runs.
            if (refGaussWidth > 0)
            {
                ccfpDataImage = MathMorphoDradetix.GaussConvBox(ccfpDataImage, new float[] { refGaussWidth, refGaussWidth });
                if (verbose == true) ImageUtils.SaveToPngNormalize(ccfpDataImage, "flim_refgauss.png");
            }

            int cnt = 0;
            // Each segment mask is multiplied by these summed counts, so registration compares
            // intensity patterns and not only shape.
            float[][] blockZsum = Utils.ComputeZSumFloat(fretData.SDTData.Data.Block);

            // Registration parameters
            ImageRegistration.TransformParameters trPars = new ImageRegistration.TransformParameters
            {
                Angle = 0.05f,
                Scale = 0.05f,
                DeltaX = 20,
                DeltaY = 5
            };

            // Only DeltaX (20) and DeltaY (5) of trPars reach PhaseCorrelation; Angle and Scale
            // are not passed.
            List<float[][]> segms = new List<float[][]>();
            foreach (ConnectedComponent cc in fretData.SegmentationData.Ccs)
            {
                // Builds a mask with label 1 at the segment's indices on the block's width and
                // height.
                float[][] mskSegm = ImageUtils.FromIndices(cc.Indices, blockZsum[0].Length, blockZsum.Length, 1);
                mskSegm = Matrix.MaskMul(blockZsum, mskSegm);
                if (verbose == true) ImageUtils.SaveToPngNormalize(mskSegm, "flim_" + cnt + ".png");

                float[][] bundle1 = mskSegm;

                // If PhaseCorrelation or Translate throws, the exception is swallowed and the
                // unshifted mask is kept. A shift that leaves the mask summing to 0 also falls
                // back to it.
                try {
                    //
                    // 1 - Phase correlations
                    //
                    float shiftX, shiftY;
                    ImageRegistration.PhaseCorrelation(ccfpDataImage, mskSegm,
                       trPars.DeltaX, trPars.DeltaY, out shiftX, out shiftY, true, false);
                    // Shifts are truncated to whole pixels, e.g. 3.7 → 3 and −2.4 → −2.
                    bundle1 = ImageUtils.Translate(mskSegm, (int)shiftX, (int)shiftY);
                    float debugsum = Matrix.Sum(bundle1);
                    if (debugsum == 0)
                    {
                        bundle1 = mskSegm;
                    }
                } catch (Exception)
                {
                }
                
                //
                // 2 - apply changes back
                //
                float[][] bundleOut = bundle1;
                
                // Fix last vectors
                bundleOut = Utils.CropRightBottom(bundleOut, bundleOut[0].Length - blockZsum[0].Length,
                    bundleOut.Length - blockZsum.Length);
                if (verbose == true) ImageUtils.SaveToPngNormalize(bundleOut,
                    "flim_" + cnt + "_reg.png");

                ++cnt;

                // Each registered mask, cropped to the block's width and height, is collected for
                // OverlayMax below.
                segms.Add(bundleOut);
            }
            float[][] overlayImg = ImageUtils.OverlayMax(segms);
            if (verbose == true) ImageUtils.SaveToPngNormalize(overlayImg, "flim_overlay_reg.png");

            // Form a new ConnectedComponentSet - for small images
            ConnectedComponentSet alignedSegments = new ConnectedComponentSet(new Image3DStub(overlayImg),
                ConnectedComponentSet.DEFAULT_CONNECTIVITY, 1, ConnectedComponentSet.DEFAULT_MAX_VOLUME);

            // Components come from the overlay with minimum size 1, and FretAnalysis(fretData,
            // ccs) computes the per-segment values.
            return FretAnalysis(fretData, alignedSegments);
        }

        /// <summary>
        /// Works without registration. Each segment's pixels are moved along their row by a fixed
        /// linear column map, while the per-point overload computes the values from the original
        /// components and applies the same map itself. The shifted set is only attached to the
        /// result as AlignedCcs and AlignedSegments.
        /// </summary>
        public static FretAnalysisResult FretAnalysisFast(FretDataSet fretData, FretSettings fretSettings, bool verbose = false)
        {
            int w = fretData.LifetimeData.Lifetime[0].Length;
            int h = fretData.LifetimeData.Lifetime.Length;
            ConnectedComponentSet alignedSegments = new ConnectedComponentSet(fretData.SegmentationData.Ccs);
            
            foreach (var seg in alignedSegments)
            {
                var indices = seg.Indices;
                List<int> shiftedIndices = new List<int>();
                for (int i = 0; i < indices.Count; ++i)
                {
                    // Splits a linear index into row rr and column cc on the lifetime map's width
                    // w.
                    int rr = indices[i] / w;
                    int cc = indices[i] - rr * w;
                    // Column map examples: cc 100 → 112.157 − 21.76 = 90.397 → 90, while cc 20 →
                    // 0.67 → 0 is dropped. Only columns strictly between 0 and w are kept, so
                    // pixels near the left edge disappear.
                    int shiftedCol = (int)(cc * 1.12157f - 21.76f);
                    if (shiftedCol > 0 && shiftedCol < w)
                        shiftedIndices.Add(shiftedCol + rr * w);
                }
                // Clear then AddIndices rebuilds the component from the shifted pixels on the
                // lifetime map's dimensions.
                seg.Clear();
                seg.AddIndices(shiftedIndices.ToArray(), fretData.LifetimeData.Lifetime[0].Length,
                    fretData.LifetimeData.Lifetime.Length);
            }
            
            float[][] cfp = fretData.CFPImage.Data.ToMatrix(fretData.CFPImage.Height);
            float[][] yfp = fretData.YFPImage.Data.ToMatrix(fretData.YFPImage.Height);
            FretAnalysisResult res = FretAnalysis(fretData.SegmentationData.Ccs,
                fretData.LifetimeData.Lifetime, cfp, yfp);
            
            // additional aligned segments
            res.AlignedCcs = alignedSegments;
            res.AlignedSegments = alignedSegments.LabeledImage.Data.ToMatrix(alignedSegments.LabeledImage.Height);

            return res;
        }

        /// <summary>
        /// Computes per-segment mean CFP and YFP from the full-resolution images, sampling at 4
        /// times each lifetime-map coordinate, and mean lifetime from the map. A linear fit of
        /// lifetime against YCValue ends it.
        /// </summary>
        public static FretAnalysisResult FretAnalysis(FretDataSet fretData, ConnectedComponentSet ccs)
        {
            // Convert to array
            float[][] cfpDataImage = fretData.CFPImage.Data.ToMatrix(fretData.CFPImage.Height);

            // Rescale
            Bitmap btmRef = ImageUtils.Resize(cfpDataImage.ConvertToBitmap(),
                fretData.LifetimeData.Lifetime[0].Length, fretData.LifetimeData.Lifetime.Length);
            float[] ccfpDataImage = ImageUtils.ConvertToGrayscaleTableFloat(btmRef).ToVector();

            float[][] yfpDataImage = fretData.YFPImage.Data.ToMatrix(fretData.YFPImage.Height);
            Bitmap btmSrc = ImageUtils.Resize(yfpDataImage.ConvertToBitmap(),
                fretData.LifetimeData.Lifetime[0].Length, fretData.LifetimeData.Lifetime.Length);
            float[] cyfpDataImage = ImageUtils.ConvertToGrayscaleTableFloat(btmSrc).ToVector();

            // Segments correspondence
            FretAnalysisResult res = new FretAnalysisResult();
            res.AlignedCcs = ccs;
            res.AlignedSegments = ccs.LabeledImage.Data.ToMatrix(ccs.LabeledImage.Height);

            float[] lftData = fretData.LifetimeData.Lifetime.ToVector();
            int rows = fretData.LifetimeData.Lifetime.Length;
            int cols = fretData.LifetimeData.Lifetime[0].Length;

            int outIdx = 0;
            for (int i = 0; i < ccs.Count; ++i)
            {
                // Index idx on a map with cols columns becomes row·4·CFPImage.Width + col·4, e.g.
                // idx 515 with cols 256 → row 2, col 3 → 8·Width + 12. Only the top-left pixel of
                // each 4 × 4 block is read.
                int[] indices1 = ccs[i].Indices.ToArray();
                for (int j = 0; j < indices1.Length; ++j)
                    indices1[j] = (indices1[j] / cols) * 4 * fretData.CFPImage.Width + (indices1[j] % cols) * 4;
                SegmentFretData fretSegm = new SegmentFretData();
                // Segments without pixels are left out, and outIdx counts only the ones added, so
                // SegmentIdx equals the position in FretResults.
                if (indices1.Length > 0)
                {

                    // Sums over the mapped indices divided by their count give mean intensities;
                    // the lifetime mean uses the unmapped indices on the lifetime map.
                    fretSegm.CFPIntensity = NumericUtils.Sum(fretData.CFPImage.Data, indices1) / indices1.Length;
                    fretSegm.YFPIntensity = NumericUtils.Sum(fretData.YFPImage.Data, indices1) / indices1.Length;
                    fretSegm.Lifetime = NumericUtils.Sum(lftData, ccs[i].Indices.ToArray())
                        / ccs[i].Indices.Count;

                    fretSegm.Segment = ccs[i];
                    fretSegm.SegmentIdx = outIdx;
                    res.FretResults.Add(fretSegm);
                    ++outIdx;
                }
            }

            float[] cyValues = new float[res.FretResults.Count];
            float[] lfValues = new float[res.FretResults.Count];
            for (int i = 0; i < res.FretResults.Count; ++i)
            {
                cyValues[i] = res.FretResults[i].YCValue;
                lfValues[i] = res.FretResults[i].Lifetime;
            }
            // LinearFit receives YCValue values with the matching lifetimes; its two returned
            // coefficients are stored as LinearFitA and LinearFitB.
            float[] linearFit = Utils.LinearFit(cyValues, lfValues);
            res.LinearFitA = linearFit[0];
            res.LinearFitB = linearFit[1];

            return res;
        }

        /// <summary>
        /// For each component, keeps the points whose column maps inside the lifetime map. The
        /// lifetime is read at the point itself, and CFP/YFP at (4·y, 4·newX). Values are averaged
        /// per segment, and lifetime is fitted against YCValue.
        /// </summary>
        public static FretAnalysisResult FretAnalysis(ConnectedComponentSet segms, float[][] lfMap, float[][] cfpData, float[][] yfpData)
        {
            int lifeWidth = lfMap[0].Length;
            FretAnalysisResult res = new FretAnalysisResult();
            int outIdx = 0;
            foreach (ConnectedComponent cc in segms)
            {
                int total = 0;
                double lfSum = 0;
                List<float> lfVec = new List<float>();
                List<float> cfpVec = new List<float>();
                List<float> yfpVec = new List<float>();
                foreach (int[] pt in cc.Points)
                {
                    int x = pt[0];
                    int y = pt[1];
                    // Same column map as FretAnalysisFast, but here newX = 0 is accepted.
                    int newX = (int)(x * 1.12157f - 21.76f);
                    if (newX >= 0 && newX < lifeWidth)
                    {
                        int cx = newX * 4;
                        int cy = y * 4;
                        float lf = lfMap[y][x];
                        lfSum += lf;
                        lfVec.Add(lf);
                        cfpVec.Add(cfpData[cy][cx]);
                        yfpVec.Add(yfpData[cy][cx]);
                        ++total;
                    }
                }
                // A component with no accepted point is skipped, yet outIdx still advances below,
                // so SegmentIdx is the component's position among all of segms.
                if (total > 0)
                {
                    string stmp1 = (yfpVec.ToArray().Sum() / cfpVec.ToArray().Sum()) + "\t" + (lfSum / total);
                    string stmp2 = (Statistics.Median(yfpVec.ToArray()) / Statistics.Median(cfpVec.ToArray())) + "\t" + Statistics.Median(lfVec.ToArray());
                    
                    // segment's fret data
                    var fretSegm = new SegmentFretData();

                    fretSegm.CFPIntensity = cfpVec.Average();
                    fretSegm.YFPIntensity = yfpVec.Average();
                    // Zero lifetimes from pixels that were not fitted are excluded from the mean.
                    // If all are zero, DefaultIfEmpty supplies one 0, so Average returns 0 instead
                    // of throwing.
                    fretSegm.Lifetime = lfVec.Where(lf => lf != 0).DefaultIfEmpty().Average();

                    fretSegm.Segment = cc;
                    fretSegm.SegmentIdx = outIdx;
                    res.FretResults.Add(fretSegm);

                    
                }
                ++outIdx;
            }

            // Fits lifetime against YCValue over the kept segments, as in the other overload.
            float[] cyValues = new float[res.FretResults.Count];
            float[] lfValues = new float[res.FretResults.Count];
            for(int i = 0; i < res.FretResults.Count; ++i)
            {
                cyValues[i] = res.FretResults[i].YCValue;
                lfValues[i] = res.FretResults[i].Lifetime;
            }
            float[] linearFit = Utils.LinearFit(cyValues, lfValues);
            res.LinearFitA = linearFit[0];
            res.LinearFitB = linearFit[1];


            return res;
        }

        ///////////////////////////////////
        // Tests
        ///////////////////////////////////

        public static void TestKMeansSlicesSegmentation(int classCount, float overlapThr)
        {
            // Runs the stacked segmentation steps on a fixed file in the working directory with
            // the given class count and overlap threshold; TestSegmentsMerge then writes the
            // result image.
            string sdtFileName = "912+72-1_100s.sdt";
            SDTDataFile sdtFile = new SDTDataFile(sdtFileName);
            SDTData sdtData = new SDTData(sdtFile);

            // Sum of counts in time bins (for every pixels (single projection))
            float[][] zsum = Utils.ComputeZSumFloat(sdtData.Data.Block);
            ImageUtils.SaveToPngNormalize(zsum, sdtFileName + "_zsum.png");

            float maxVal = Statistics.Max(zsum);

            float[] fimg = zsum.ToVector();
            float[] pp = Statistics.Percentiles(fimg, new float[] { 0.05f });
            // Uses the same low cut and 0.1% minimum component size as SegmentStacked.
            Utils.ApplyThreshold(ref fimg, pp[0]);

            float minSegmentSize = (float)(zsum.Length * zsum[0].Length) * 0.001f;

            #region KMEANS performed once test

            float[] thrs = Thresholder.GetKmeansThresholds(fimg, classCount);
            List<float> bounds = new List<float>();
            bounds.Add(0);
            bounds.AddRange(thrs);
            bounds.Add(maxVal);

            //
            // Form slices
            //
            List<float[][]> slices = Utils.GetSlicesLabelled(ImageUtils.ApplyThresholds(zsum, thrs));

            
            //
            // Algorithm implementation (testing)
            // 
            List<float[][]> imgs = new List<float[][]>(); // debug
            List<float[][]> imgs2 = new List<float[][]>(); // debug

            List<ConnectedComponentSet> ccsSlices = new List<ConnectedComponentSet>();
            int numSegms = 0;
            for (int i = 0; i < slices.Count; i++)
            {
                //
                // Processing of single slice
                //

                float[][] proc = TestSliceProcessing(slices[i]);
                // Each slice is processed as in SegmentStacked. Its component mask also multiplies
                // zsum into imgs and is labelled with the slice number into imgs2.
                proc = Matrix.Binarize(proc, 1);
                Image3DStub iproj = new Image3DStub(proc);
                ConnectedComponentSet ccs = new ConnectedComponentSet(iproj, ConnectedComponentSet.DEFAULT_CONNECTIVITY,
                    minSegmentSize, ConnectedComponentSet.DEFAULT_MAX_VOLUME);
                ccsSlices.Add(ccs);
                numSegms += ccs.Count;

                float[][] mskBin = Matrix.Binarize(Conversion.ToMatrix(
                    ccs.LabeledImage.Data, ccs.LabeledImage.Height), 1);
                float[][] mskKmeans = Matrix.MaskMul(zsum, mskBin);
                imgs.Add(mskKmeans);

                // Multiplying the binary mask by i + 1 gives slice i its own label value.
                Matrix.Mul(ref mskBin, i + 1);
                imgs2.Add(mskBin);
            } // for clusters

            ImageUtils.OverlayMax(imgs);
            ImageUtils.OverlayMax(imgs2);

            //
            // Show labels image
            //
            float[][] kImgLabeled = ImageUtils.ApplyThresholds(zsum, thrs);
            kImgLabeled.SaveToPngNormalize(sdtFileName + "_kmeans_" + classCount + ".png");

            //
            // Segments merging procedure
            //
            SegmentationWorkset ws = new SegmentationWorkset
            {
                Width = zsum[0].Length,
                Height = zsum.Length,
                CcsSlices = ccsSlices,
                OverlapThr = overlapThr
            };
            ws.Messages.Add("Total number of segments in all slices:\t" + numSegms);
            TestSegmentsMerge(ws);

            #endregion
        }

        /// <summary>
        /// Same scoring as SelectK but with 2000 bins, each max/2000 wide.
        /// </summary>
        public static int TestKSelection(float[][] img, int minK, int maxK)
        {
            float[] data = img.ToVector();
            float max = Statistics.Max(data);
            float bin = max / 2000;
            int[] hist = Statistics.MakeHistogram(data, NumericUtils.Sequence(0, max, bin));

            List<float> ms = new List<float>();

            List<float> avgVariations = new List<float>();
            List<float> avgThresholds = new List<float>();
            List<float> ratios = new List<float>();
            for (int k = minK; k <= maxK; ++k)
            {
                float[] pp;
                float[] thrs = Thresholder.GetKmeansThresholds(data, k, out pp);
                float avg = 0;
                foreach (float p in pp)
                {
                    int pi = (int)(p / bin);
                    float pr = (p - (pi * bin)) / bin;
                    float pl = 1 - pr;
                    avg += hist[pi] * pl + hist[pi + 1] * pr;
                }
                avgVariations.Add((avg / pp.Length));
                avg = 0;
                foreach (float thr in thrs)
                {
                    int ti = (int)(thr / bin);
                    float tr = (thr - (ti * bin)) / bin;
                    float tl = 1 - tr;
                    avg += hist[ti] * tl + hist[ti + 1] * tr;
                }
                avgThresholds.Add(avg / thrs.Length);
                ratios.Add(avgVariations[avgVariations.Count - 1] / avgThresholds[avgThresholds.Count - 1]);
            }

            return ratios.ToArray().IndexOfMax() + minK;
        }

        public static void TestSlices()
        {
            string path = "cct3-1_200s.sdt";
            SDTDataFile sdtFile = new SDTDataFile(path);
            SDTData sdtData = new SDTData(sdtFile);

            float[][] zsum = Utils.ComputeZSumFloat(sdtData.Data.Block);
            float maxVal = Statistics.Max(zsum);
            // Equal-width bands: a maximum of 500 gives thresholds 0, 100, 200 and so on. Each
            // slice is saved as a numbered PNG.
            float[] thrs = NumericUtils.Sequence(0, maxVal, maxVal / 5.0f);
            var slices = Utils.GetSlices(zsum, thrs);

            int idx = 0;
            foreach (var slice in slices)
                ImageUtils.SaveToPngNormalize(slice, path + "slice_" + ++idx + ".png");

            //
            //  Save
            //
            ImageUtils.SaveToPngNormalize(zsum, path + "_zsum.png");
        }

        /// <summary>
        /// Loads four text matrices named in the code and saves each as a normalised PNG beside it.
        /// </summary>
        public static void TestFittingCoeffsMap()
        {
            string fileA1 = "912+72-1_100s_a1.asc";
            string fileOff = "912+72-1_100s_offset.asc";
            string filePhot = "912+72-1_100s_photons.asc";
            string fileT1 = "912+72-1_100s_t1.asc";

            float[][] ai = Utils.LoadMatrix(fileA1);
            ImageUtils.SaveToPngNormalize(ai, fileA1 + ".png");
            
            ai = Utils.LoadMatrix(fileOff);
            ImageUtils.SaveToPngNormalize(ai, fileOff + ".png");
            
            ai = Utils.LoadMatrix(filePhot);
            ImageUtils.SaveToPngNormalize(ai, filePhot + ".png");
            
            ai = Utils.LoadMatrix(fileT1);
            ImageUtils.SaveToPngNormalize(ai, fileT1 + ".png");
        }

        public static void TestKMeansSlices2to9()
        {
            string sdtFileName = "912+72-1_100s.sdt";
            SDTDataFile sdtFile = new SDTDataFile(sdtFileName);
            SDTData sdtData = new SDTData(sdtFile);

            // Sum of counts in time bins (for every pixels (single projection))
            float[][] zsum = Utils.ComputeZSumFloat(sdtData.Data.Block);
            float[] fimg = zsum.ToVector();
            float maxVal = Statistics.Max(fimg);

            List<string> strs = new List<string>();

            // Tries class counts 3 through 9. The slice bounds are 0, the k-means thresholds, then
            // the maximum, and the first classCount slices are saved.
            for (int classCount = 3; classCount < 10; ++classCount)
            {
                float[] thrs = Thresholder.GetKmeansThresholds(fimg, classCount);
                List<float> bounds = new List<float>();
                bounds.Add(0);
                bounds.AddRange(thrs);
                bounds.Add(maxVal);

                //
                // Form slices
                //
                List<float[][]> slices = Utils.GetSlices(zsum, bounds.ToArray());
                for (int j = 0; j < classCount; ++j)
                {
                    ImageUtils.SaveToPngNormalize(slices[j], sdtFileName + "_slice_" + classCount + "_" + (j + 1) + ".png");
                }
            }
        }

        /// <summary>
        /// Same closing and opening as SliceProcessing.
        /// </summary>
        public static float[][] TestSliceProcessing(float[][] slice)
        {
            float[] fslice = slice.ToVector();

            int closingRadius = 1;
            float[][] proc0 = ImageUtils.Closing(slice, closingRadius);
            float[][] proc1 = ImageUtils.Opening(proc0, closingRadius * 2);

            return proc1;
        }

        /// <summary>
        /// Runs the same three passes as MergeSegments, except the area limit is not capped at 300.
        /// Afterwards the segments are closed with radius 2, overlaid and saved as resImg_ followed
        /// by OverlapThr.
        /// </summary>
        public static void TestSegmentsMerge(SegmentationWorkset ws)
        {
            int slicesNo = ws.CcsSlices.Count;
            int h = ws.CcsSlices[0].LabeledImage.Height;
            int w = ws.CcsSlices[0].LabeledImage.Width;

            List<ConnectedComponent> segms = new List<ConnectedComponent>();
            
            for (int i = slicesNo - 1; i > 0; i--)
            {
                int ccNumber = ws.CcsSlices[i].Count;
                float[] prev = ws.CcsSlices[i - 1].LabeledImage.Data;

                for (int j = 0; j < ccNumber; j++)
                {
                    // processing of single segment
                    ConnectedComponent current = ws.CcsSlices[i][j];
                    if (current.Indices.Count == 0)
                        continue;

                    for (int z = i - 1; z >= 0; z--)
                    {
                        List<int> nonempty = Utils.FindOverlappingSegmentsIdx(current, ws.CcsSlices[z], ws.OverlapThr);

                        if (nonempty.Count != 0)
                        {
                            foreach (int k in nonempty)
                            {
                                current.AddIndices(ws.CcsSlices[z][k].Indices.ToArray(), w, h);
                                ws.CcsSlices[z][k].Clear();
                            }
                        }
                    }
                    segms.Add(current);
                }
            }

            // Add the first slice segments
            for (int k = 0; k < ws.CcsSlices[0].Count; ++k)
            {
                if (ws.CcsSlices[0][k].Width != 0)
                    segms.Add(ws.CcsSlices[0][k]);
            }
            ws.Messages.Add("No. of segments after top-down step:\t" + segms.Count);

            List<ConnectedComponent> ccs = new List<ConnectedComponent>();
            for (int i = 0; i < segms.Count; ++i)
            {
                ConnectedComponent current = segms[i];
                int thr = current.Width * current.Height;

                if (current.Volume == 0) continue;

                for (int j = i + 1; j < segms.Count; ++j)
                {
                    float olapVol = Utils.ComputeRectOverlap(current, segms[j]);
                    if (olapVol == thr)
                    {
                        current.AddIndices(segms[j].Indices.ToArray(), w, h);
                        segms[j].Clear();
                    }
                }
                ccs.Add(current);
            }
            ws.Messages.Add("No. of segments after bottom-up step:\t" + ccs.Count);


            //
            // Consider removing small segments
            //
            float[] volumes = new float[ccs.Count];
            for (int i = 0; i < volumes.Length; ++i)
            {
                volumes[i] = ccs[i].Volume;
            }


            // Select 0.1 quantile of segment volumes as a volume threshold;
            // volumes that are smaller than the threshold are considered
            // outliers and erased
            float[] perc = volumes.Percentiles(new float[] { 0.1f });
            // Uncapped, a 0.1 volume value of 450 drops every segment under 450, where
            // MergeSegments would use 300.
            ws.AreaLimit = perc[0];
            segms = new List<ConnectedComponent>();
            for (int i = 0; i < volumes.Length; ++i)
            {
                if (ccs[i].Volume >= ws.AreaLimit)
                    segms.Add(ccs[i]);
            }
            ws.Messages.Add("No. of segments after small areas removal:\t" + segms.Count);

            ws.Segms = segms;

            //
            // Summary result
            //
            float[][] img = Matrix.Zeros(w, h);
            for (int i = 0; i < segms.Count; ++i)
            {
                float[][] mskSegm = ImageUtils.FromIndices(segms[i].Indices, w, h, (i + 1));
                mskSegm = ImageUtils.Closing(mskSegm, 2);
                img = ImageUtils.OverlayNoOverlap(img, mskSegm);
            }
            img.SaveToPngNormalize("resImg_" + ws.OverlapThr + ".png");
        }

        /// <summary>
        /// Builds lifetime and amplitude maps with the block-wide IRF of TestComputeIRF and
        /// TestEstimateLifetime, and writes both as text and PNG.
        /// </summary>
        public static void TestFitting(SDTData sdtData, LifetimeSettings lfSets)
        {
            // Estimation of IRF
            float[] irf = TestComputeIRF(sdtData.Data.Block, lfSets.Threshold, 1);
            // Converts the IRF to photons in place.
            NumericUtils.Mul(ref irf, 1.0f / sdtData.Data.PhotonsPerCount);

            float[][] lifetimes = new float[sdtData.Data.BlockHeight][];
            float[][] aparams = new float[sdtData.Data.BlockHeight][];

            int ts = 0; // irf index to start the convolution

            //
            // Compute map of lifetimes/amplitdues
            //
            int cntNoResult = 0;
            for (int y = 0; y < sdtData.Data.BlockHeight; ++y)
            {
                lifetimes[y] = new float[sdtData.Data.BlockWidth];
                aparams[y] = new float[sdtData.Data.BlockWidth];
                for (int x = 0; x < sdtData.Data.BlockWidth; ++x)
                {
                    float v = 0;
                    // Sums only the first 256 bins, so traces need at least 256 entries.
                    for (int z = 0; z < 256; ++z) v += sdtData.Data.Block[y][x][z];
                    if (v > lfSets.Threshold)
                    {
                        float[] data = new float[sdtData.Data.Block[y][x].Length];
                        for (int i = 0; i < data.Length; ++i) data[i] = sdtData.Data.Block[y][x][i];
                        NumericUtils.NormalizeL1(ref data);

                        //
                        // "Pixel's decay trace" fitting of the convolved model
                        //
                        float[] res = TestEstimateLifetime(data, lfSets, irf, ts);

                        // Index 0 goes to the amplitude map and index 1 to the lifetime map, both
                        // unscaled.
                        aparams[y][x] = res[0];
                        lifetimes[y][x] = res[1];
                    }
                    else
                    {
                        // Only counted; pixels below the threshold stay 0 in both maps.
                        ++cntNoResult;
                    }
                } // lifetime map computation
            } // lifetime map computation

            string[] lfLines = StringUtils.ToStrings(lifetimes, false);
            File.WriteAllLines("lifetime.txt", lfLines);
            ImageUtils.SaveToPngNormalize(lifetimes, "lifetime.png");

            string[] lfLines2 = StringUtils.ToStrings(aparams, false);
            File.WriteAllLines("aparam.txt", lfLines2);
            ImageUtils.SaveToPngNormalize(aparams, "aparam.png");
        }

        /// <summary>
        /// Uses time values i·DEFAULT_DELTA_T, start values 0.001 and 5000, and returns the result
        /// unscaled.
        /// </summary>
        public static float[] TestEstimateLifetime(int[] pts, LifetimeSettings lfSets, float[] irf, int ts)
        {
            // Estimate
            double[] xvals = new double[256];
            for (int i = 0; i < xvals.Length; ++i) xvals[i] = i * DEFAULT_DELTA_T;
            // time values
            double[] yvals = pts.ToDoubles();
            // expected counts
            float[] res = Utils.AlglibFitting(xvals, yvals, new double[] { 0.001, 5000 },
                new Utils.FittingParams { irf = irf, ts = 0, ExpLut = null, timeStep = DEFAULT_DELTA_T });
            return res;
        }

        /// <summary>
        /// Runs the same fit as EstimateLifetime on bin indices, but without the ×1000 scaling.
        /// </summary>
        public static float[] TestEstimateLifetime(float[] pts, LifetimeSettings lfSets, float[] irf, int ts)
        {
            // Estimate
            double[] xvals = new double[256];
            for (int i = 0; i < xvals.Length; ++i) xvals[i] = i;
            // time values
            double[] yvals = pts.ToDoubles();
            // expected counts
            float[] res = Utils.AlglibFitting(xvals, yvals, new double[] { 0.005, 30 },
                new Utils.FittingParams { irf = irf, ts = 0, ExpLut = null, timeStep = DEFAULT_DELTA_T });
            return res;
        }

        /// <summary>
        /// irf.Length + val equals ts + i, so the sum runs over k &lt; min(ts + i, irf.Length).
        /// With ts 0, result[0] is 0 and result[3] uses irf[0..2].
        /// </summary>
        public static float[] TestConvolution(float a, float tau, float[] irf, int ts)
        {
            float[] result = new float[256];
            for (int i = 0; i < result.Length; ++i)
            {
                int val = ts + i - irf.Length;
                float sum = 0;
                for (int k = 0; k < irf.Length + val && k < irf.Length; ++k)
                {
                    // Term example: k 1, i 2, tau 2.5 give exp(−3·0.0976563 / 2.5) = exp(−0.117) ≈
                    // 0.889, weighted by irf[1].
                    sum += (float)(Math.Exp(-(float)(k + i) * DEFAULT_DELTA_T / tau)) * irf[k];
                }
                result[i] = a * sum;
            }
            return result;
        }

        /// <summary>
        /// The loops are fixed at 256 × 256 × 256, so block must be at least that large. Rises are
        /// divided by DEFAULT_DELTA_T by default, so a rise of 1 count becomes about 10.24.
        /// </summary>
        public static float[] TestComputeIRF(int[][][] block, int thr, float timestep = DEFAULT_DELTA_T)
        {
            float[] irf = new float[256];
            int cnt = 0;
            for (int y = 0; y < 256; ++y)
            {
                for (int x = 0; x < 256; ++x)
                {
                    int val = 0;
                    for (int z = 0; z < 256; ++z) val += block[y][x][z];

                    //
                    // "Pixel's decay trace" fitting of the convolved model
                    //
                    if (val >= thr)
                    {
                        // Positive rises of one pixel's trace are added to the running IRF sum.
                        float[] irfi = TestComputeIRF(block[y][x], timestep);
                        NumericUtils.Accumulate(ref irf, irfi);
                        ++cnt;
                    }
                }
            }
            // As in ComputeIRF, a cnt of 0 makes 1.0f / cnt positive infinity.
            NumericUtils.Mul(ref irf, 1.0f / cnt);
            int irfIdx = irf.IndexOfMax(); // located at 1/3 of irf
            float[] irf2 = new float[irfIdx + 3];
            for (int i = 0; i < irf2.Length; ++i) irf2[i] = irf[i];
            return irf2;
        }

        /// <summary>
        /// Same as ComputeIRFRaw, but with DEFAULT_DELTA_T as the default step.
        /// </summary>
        public static float[] TestComputeIRF(int[] pts, float timestep = DEFAULT_DELTA_T)
        {
            int l = pts.Length;
            float[] ir = new float[l];
            int pt0 = pts[0];
            for (int i = 1; i < l; ++i)
            {
                float val = (pts[i] - pts[i - 1]) / timestep;
                ir[i - 1] = (val > 0) ? val : 0; // unrealistic negative coefficients
            }
            return ir;
        }

        //
        // Ex-Gaussian tests
        //
        public static void TestExGaussian()
        {
            // Evaluates SingleExGaussianNoIrf at 256 time points with parameters {2, 0.3, 0.2, 1}
            // into a local array.
            double[] pars3 = new double[] { 2, 0.3, 0.2, 1 };
            double[] vs = new double[256];
            for (int i = 0; i < vs.Length; ++i)
            {
                double fVal = 0;
                Utils.SingleExGaussianNoIrf(pars3, new double[] { i * DEFAULT_DELTA_T }, ref fVal, null);
                vs[i] = fVal;
            }
        }

        public static void TestExGaussian2()
        {
            // Evaluates the three-parameter LC3 variant over the same 256 time points.
            double[] pars3 = new double[] { 3, 0.2, 2.5 };
            double[] vs = new double[256];
            for (int i = 0; i < vs.Length; ++i)
            {
                double fVal = 0;
                Utils.SingleExGaussianNoIrfLC3(pars3, new double[] { i * DEFAULT_DELTA_T }, ref fVal, null);
                vs[i] = fVal;
            }
        }
        public static void TestExGaussian3()
        {
            // Evaluates the four-parameter LC4 variant, the one the ex-Gaussian fits use as
            // objective, over the same time points.
            double[] pars4 = new double[] { 3, 0.2, 2.5, 2 };
            double[] vs = new double[256];
            for (int i = 0; i < vs.Length; ++i)
            {
                double fVal = 0;
                Utils.SingleExGaussianNoIrfLC4(pars4, new double[] { i * DEFAULT_DELTA_T }, ref fVal, null);
                vs[i] = fVal;
            }
        }

        /// <summary>
        /// Runs end to end through the settings controls: segmentation, lifetime, then FRET
        /// analysis on the combined data set, writing TestAllSteps.log. It returns silently when
        /// any of the three input files is missing.
        /// </summary>
        public static void TestAllSteps()
        {
            string sdtFileName = "cct3-1_200s.sdt";
            string chFileName0 = "CCT3-SOD interaction#_CCT3-1_ch00.tif";
            string chFileName1 = "CCT3-SOD interaction#_CCT3-1_ch01.tif";
            if (!File.Exists(sdtFileName) || !File.Exists(chFileName0) || !File.Exists(chFileName1)) return;
            SDTDataFile sdtFile = new SDTDataFile(sdtFileName);
            SDTData sdtData = new SDTData(sdtFile);
            float[][] imgData0 = ImageUtils.LoadFromFileGrayscale(chFileName0);
            float[][] imgData1 = ImageUtils.LoadFromFileGrayscale(chFileName1);

            var segSt = new SegmSettingsControl();
            var lifSt = new LifetimeSettingsControl();
            var fretSt = new FretSettingsControl();

            Datamodels.SegmentationData sd = segSt.ProcessOneSet(sdtData, null);
            Datamodels.LifetimeData ld = lifSt.ProcessOneSet(sdtData);

            Datamodels.FretDataSet fs = new Datamodels.FretDataSet(sdtData, sd, ld, imgData0, imgData1);
            Datamodels.FretAnalysisResult ar = fretSt.ProcessOneSet(fs);
            ar.ToFile("TestAllSteps.log");
        }

        public static void LoadTestData(out SDTData sdtdata, out float[][] cfpData, out float[][] yfpData)
        {
            string sdtFileName = "912+72-1_100s.sdt";
            string chFileName0 = "CFP-YFP_912+72-1_ch00.tif";
            string chFileName1 = "CFP-YFP_912+72-1_ch01.tif";
            // Throws FileNotFoundException when any of the three files is absent, so the out
            // values are assigned only when all exist.
            if (!File.Exists(sdtFileName) || !File.Exists(chFileName0) || !File.Exists(chFileName1))
            {
                throw new FileNotFoundException("LoadTestData");
            }
            SDTDataFile sdtFile = new SDTDataFile(sdtFileName);
            sdtdata = new SDTData(sdtFile);
            cfpData = ImageUtils.LoadFromFileGrayscale(chFileName0);
            yfpData = ImageUtils.LoadFromFileGrayscale(chFileName1);
        }
    }
}
