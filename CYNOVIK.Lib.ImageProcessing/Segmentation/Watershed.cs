/*
 * Segments a grey-level image by flooding labels outward from bright regions, highest level first,
 * using one FIFO queue per integer grey level held in a single pinned int array. Each public flood
 * method pads the image by one background pixel on every side with Boundary2D and gets neighbour
 * index offsets for that padded width from ConnOffset. It then floods labels through the padded
 * arrays and calls Boundary2D again with negative padding to crop the label map back to the input
 * size. WatershedIFT creates one label per regional top it finds, while WatershedIFTSeeded only
 * grows the labels given in a seed image.
 */
using System;
using System.Linq;
using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics.Graph;

namespace CYNOVIK.Lib.ImageProcessing.Segmentation
{
    public class Watershed
    {
        /// <summary>
        /// Returns a label map the size of Img: 0 for background and 1..n for the regions grown,
        /// numbered in the order their starting pixel is first dequeued. Below, threshGlobal splits
        /// background from foreground and h lowers every level so that only peaks rising by more
        /// than h start their own region.
        /// </summary>
        public unsafe float[] WatershedIFT(CYNOVIK.Core.Image Img, int threshGlobal, int h, Connectivity2D connectivity)
        {
            int width, height;
            width = Img.Width;
            height = Img.Height;
            int membraneLabel;

            membraneLabel = 0;
            int maxLevels = Int32.MinValue;
            // Every value at or below threshGlobal collapses onto this single level, so it marks
            // "not floodable" for the rest of the method.
            int backgroundLabel = threshGlobal - 1;
            int ri = 1, rj = 1; // this is the spacing for adding a background boundary. the image needs to be bigger to accoun for starting superlevel boundary conditions
            // The one-pixel ring at backgroundLabel means a pixel that gets queued is never on the
            // array edge, so adding any offset from N stays inside the array.
            float[] input = Boundary2D(Img.Data, width, height, ri, rj, backgroundLabel);
            input = Array.ConvertAll(input, p => (float)Math.Floor(p)); // ensure no float level values
            for (int i = 0; i < input.Length; i++) { if (input[i] <= threshGlobal) { input[i] = backgroundLabel; } }
            float[] levels = new float[input.Length];
            for (int i = 0; i < levels.Length; i++)
            {
                // Flooding starts from the image lowered by h + 1 and clamped at background. For
                // example, input 20 with h = 15 gives 4, and input 12 gives -4 but is clamped when
                // backgroundLabel is larger.
                levels[i] = (input[i] - h - 1 > backgroundLabel ? input[i] - h - 1 : backgroundLabel);
                if ((int)levels[i] > maxLevels) { maxLevels = (int)levels[i]; }// get the maximum intensity value
            }

            maxLevels = maxLevels + 1; // this is because the loop runs from 1 to (maxlevels-1), which skips the maximum intensity value. So, just increment it to account for this

            float[] markers = new float[input.Length];
            for (int i = 0; i < input.Length; i++) { markers[i] = 0; }

            int Wdt = width + 2 * ri;
            int Hgt = height + 2 * rj;
            // Offsets are computed for the padded width Wdt, not the image width. An unsupported
            // connectivity yields an all-zero result at the unpadded size.
            int[] N = ConnOffset(connectivity, Wdt, Hgt);
            if (N == null)
            {
                return new float[width * height];
            }

            int nPixels = input.Length;
            int nLevels = maxLevels - backgroundLabel;
            // One block holds four tables: per-level queue tails (firsts) and heads (lasts), then
            // per-pixel forward (nexts) and backward (prevs) links. Each pixel table has one extra
            // slot so that index -1 is valid.
            int[] LEVELS = new int[nLevels * 2 + nPixels * 2 + 2];
            fixed (int* LEVELS_ptr = &LEVELS[0])
            {
                int* firsts, lasts, nexts, prevs;
                // The offsets let firsts and lasts be indexed directly by level, from
                // backgroundLabel + 1 up to maxLevels.
                firsts = LEVELS_ptr - backgroundLabel - 1;
                lasts = LEVELS_ptr + nLevels - backgroundLabel - 1;
                nexts = LEVELS_ptr + 2 * nLevels + 1;
                prevs = LEVELS_ptr + 2 * nLevels + nPixels + 2;
                for (int i = backgroundLabel + 1; i <= maxLevels; i++)
                {
                    lasts[i] = -1;
                    firsts[i] = -1;
                }
                // Writing through index -1 lets the unlink code run without checking whether a
                // neighbour link is absent.
                nexts[-1] = -1;
                prevs[-1] = -1;
                // Every pixel above background is appended at the tail of its level's queue.
                // Background pixels, including the padding, are never queued.
                for (int i = 0; i < nPixels; i++)
                {
                    nexts[i] = -1;
                    prevs[i] = -1;
                    int lvl = (int)levels[i];
                    if (lvl > backgroundLabel)
                    {
                        if (lasts[lvl] < 0) { lasts[lvl] = i; }
                        else
                        {
                            nexts[firsts[lvl]] = i; prevs[i] = firsts[lvl];
                        }
                        firsts[lvl] = i;
                    }
                }
                int current_level, q_ofs, q, lvlq, f;
                // Flooding always takes the head of the highest non-empty level queue, index
                // maxLevels - 1.
                current_level = lasts[maxLevels - 1];
                while (current_level >= 0 && maxLevels - 1 > backgroundLabel)
                {
                    lasts[maxLevels - 1] = nexts[current_level];
                    nexts[current_level] = -1;

                    // A pixel dequeued before any region reached it starts a new label. Its level
                    // is raised by one so that neighbours on the same plateau pass the strict
                    // less-than test below. For example, a seed at 5 next to another 5 becomes 6,
                    // and maxLevels grows so pixels later queued at 6 are taken next.
                    if (markers[current_level] == 0)
                    {
                        membraneLabel += 1;
                        levels[current_level] = levels[current_level] + 1;
                        markers[current_level] = membraneLabel;
                        maxLevels++;
                    }

                    for (int nQ = 0; nQ < N.Length; nQ++)
                    {
                        q_ofs = current_level + N[nQ];
                        q = q_ofs;
                        lvlq = (int)levels[q];
                        // Only unlabeled neighbours that sit lower than the current pixel can be
                        // taken over. The padding ring fails this test or the f test below, so it
                        // never gets a label.
                        if (lvlq < levels[current_level] && markers[q] == 0)
                        {
                            // The new level is the lower of the neighbour's own intensity and the
                            // level flowing in. For example, current level 6 into a pixel with
                            // input 9 gives 6.
                            f = (int)input[q] < (int)levels[current_level] ? (int)input[q] : (int)levels[current_level];
                            if (f > lvlq)
                            {
                                // A neighbour still waiting in its old level queue is unlinked,
                                // updating head and tail if needed, so it is not dequeued again
                                // under a stale level.
                                if (lvlq > backgroundLabel)
                                {
                                    if (q == lasts[lvlq])
                                    {
                                        lasts[lvlq] = nexts[q];
                                    }
                                    if (q == firsts[lvlq])
                                    {
                                        firsts[lvlq] = prevs[q];
                                    }
                                    prevs[nexts[q]] = prevs[q];
                                    nexts[prevs[q]] = nexts[q];
                                    nexts[q] = -1;
                                    prevs[q] = -1;
                                }
                                // The neighbour takes over the current label and is appended at
                                // level f, so it floods onward later at that height.
                                levels[q] = f;
                                markers[q] = markers[current_level];
                                if (lasts[f] < 0)
                                {
                                    lasts[f] = q;
                                }
                                else
                                {
                                    nexts[firsts[f]] = q; prevs[q] = firsts[f];
                                }
                                firsts[f] = q;
                            }
                        }
                    }
                    // When the top queue is empty, maxLevels steps down to the next non-empty
                    // level. The loop ends once only background remains.
                    current_level = lasts[maxLevels - 1];
                    if (current_level < 0)
                    {
                        while (current_level < 0 && maxLevels - 1 > backgroundLabel)
                        {
                            maxLevels--;
                            current_level = lasts[maxLevels - 1];
                        }
                    }
                }
            }
            // the above algorithm returns output images at fullFigure*(backgroundLabel:membraneLabel). At the end, we just need
            //  to crop the image to fit the original input image size. We first flip the pad parameters, ri and rj
            //  to use the Boundary function instead of adding the negative of these parameters, which the algorithm was 
            //  expecting as input arguments.
            return this.Boundary2D(markers, Wdt, Hgt, -ri, -rj);
        }

        /// <summary>
        /// Convenience overload: uses 4-connectivity and h = 0, and sets the threshold one below
        /// the truncated minimum. For a non-negative minimum, no pixel falls to background.
        /// </summary>
        public float[] WatershedIFT(float[] imgData, int width, int height)
        {
            Connectivity2D conn = Connectivity2D.C4;
            float min = Lib.Mathematics.Statistics.Basic.Min(imgData);
            int bg_thresh = (int)min - 1;
            int fill_thresh = 0;
            Image img = new Image(width, height, imgData);

            return WatershedIFT(img, bg_thresh, fill_thresh, conn);
        }

        /// <summary>
        /// Returns each pixel labeled with the seed value whose region reached it, or 0 where none
        /// did. Regions grow only over pixels above threshGlobal.
        /// </summary>
        public unsafe float[] WatershedIFTSeeded(Image img, Image seed, int threshGlobal, Connectivity2D connectivity)
        {
            int width, height;
            width = img.Width;
            height = img.Height;

            int maxLevels = Int32.MinValue;
            int backgroundLabel = threshGlobal - 1;
            int ri = 1, rj = 1; // this is the spacing for adding a background boundary. the image needs to be bigger to accoun for starting superlevel boundary conditions
            float[] input = Boundary2D(img.Data, width, height, ri, rj, backgroundLabel); 
            input = Array.ConvertAll(input, p => (float)Math.Floor(p)); // ensure no float level values
            for (int i = 0; i < input.Length; i++) { if (input[i] <= threshGlobal) { input[i] = backgroundLabel; } }
            float[] seedData = seed.Data;
            // The padded seed map is both the input seeds and the output. A non-zero value marks a
            // pixel that is already labeled and stays fixed.
            float[] MASK = Boundary2D(seedData, width, height, ri, rj, 0.0F);

                        
            float[] levels = new float[input.Length];
            for (int i = 0; i < levels.Length; i++)
            {
                if (MASK[i] > 0) // ignore boundary seeds
                {
                    // Only seed pixels get a floodable level and are queued. Every other pixel
                    // starts at background, waiting to be claimed.
                    levels[i] = (input[i] > threshGlobal ? input[i] : backgroundLabel);
                }
                else
                {
                    levels[i] = (backgroundLabel); // force boundaries to stay as background
                }
                if ((int)levels[i] > maxLevels) { maxLevels = (int)levels[i]; }// get the maximum intensity value
            }

            maxLevels = maxLevels + 1; // this is because the loop runs from 1 to (maxlevels-1), which skips the maximum intensity value. So, just increment it to account for this


            int Wdt = width + 2 * ri;
            int Hgt = height + 2 * rj;
            int[] N = ConnOffset(connectivity, Wdt, Hgt);
            if (N == null)
            {
                return new float[width * height];
            }

            int nPixels = input.Length;
            int nLevels = maxLevels - backgroundLabel;
            // Only one link table is needed because claimed pixels are never removed from a queue.
            // Here prevs is used as a forward link from head to tail, with slot -1 as the
            // sentinel.
            int[] LEVELS = new int[nLevels * 2 + nPixels + 1];
            fixed (int* LEVELS_ptr = &LEVELS[0])
            {
                int* firsts, lasts, prevs;
                firsts = LEVELS_ptr - backgroundLabel - 1;
                lasts = LEVELS_ptr + nLevels - backgroundLabel - 1;
                prevs = LEVELS_ptr + 2 * nLevels + 1;
                for (int i = backgroundLabel + 1; i <= maxLevels; i++)
                {
                    lasts[i] = -1;
                    firsts[i] = -1;
                }
                prevs[-1] = -1;
                for (int i = 0; i < nPixels; i++)
                {
                    prevs[i] = -1;
                    int lvl = (int)levels[i];
                    if (lvl > backgroundLabel)
                    {
                        if (lasts[lvl] < 0) { lasts[lvl] = i; }
                        else
                        {
                            // The previous tail now links forward to the new pixel.
                            prevs[firsts[lvl]] = i;
                        }
                        firsts[lvl] = i;
                    }
                }
                int current, q_ofs, q, lvlq, f;
                current = lasts[maxLevels - 1];
                while (current >= 0 && maxLevels - 1 > backgroundLabel)
                {
                    // Pop the head of the highest queue and clear its link.
                    lasts[maxLevels - 1] = prevs[current];
                    prevs[current] = -1;

                    for (int nQ = 0; nQ < N.Length; nQ++)
                    {
                        q_ofs = current + N[nQ];
                        q = q_ofs;
                        lvlq = (int)levels[q];
                        // Unclaimed pixels (MASK 0) still sit at background, so f > lvlq holds
                        // only where the pixel's own input is above background. A claimed pixel is
                        // never revisited, so no unlink step is needed.
                        if (lvlq < levels[current] && MASK[q] == 0)
                        {
                            f = (int)input[q] < (int)levels[current] ? (int)input[q] : (int)levels[current];
                            if (f > lvlq)
                            {
                                levels[q] = f;
                                MASK[q] = MASK[current];
                                if (lasts[f] < 0)
                                {
                                    lasts[f] = q;
                                }
                                else
                                {
                                    prevs[firsts[f]] = q;
                                }
                                firsts[f] = q;
                            }
                        }
                    }
                    current = lasts[maxLevels - 1];
                    if (current < 0)
                    {
                        while (current < 0 && maxLevels - 1 > backgroundLabel)
                        {
                            maxLevels--;
                            current = lasts[maxLevels - 1];
                        }
                    }
                }
            }
            // the above algorithm returns output images at fullFigure*(backgroundLabel:membraneLabel). At the end, we just need
            //  to crop the image to fit the original input image size. We first flip the pad parameters, ri and rj
            //  to use the Boundary function instead of adding the negative of these parameters, which the algorithm was 
            //  expecting as input arguments.
            return this.Boundary2D(MASK, Wdt, Hgt, -ri, -rj);
        }

        /// <summary>
        /// Pads by ri columns and rj rows on each side when these are positive, filling new cells
        /// with fillVal. Negative values crop that many from each side instead. The two methods
        /// above pass ri and rj with the same sign.
        /// </summary>
        public unsafe float[] Boundary2D(float[] input, int width, int height, int ri, int rj, float fillVal)
        {
            int newSize = (width + 2 * ri) * (height + 2 * rj);
            float[] output = new float[newSize];

            // Row stride of whichever array is wider: the output when padding, the input when
            // cropping.
            int w = width + 2 * Math.Max(ri, 0);


            // After each copied row, the write pointer skips 2*ri padding cells, or the read
            // pointer skips the cropped columns.
            int fin_ri = Math.Max(2 * ri, 0);
            int org_ri = Math.Max(-2 * ri, 0);
            int rowTo, colTo, rowFrom, colFrom;
            rowTo = Math.Min(height, height + 2 * rj);
            rowFrom = 0;
            colTo = Math.Min(width, width + 2 * ri);
            colFrom = 0;
            fixed (float* output_ptr = &output[0], input_ptr = &input[0])
            {
                // first set the newly padded array to the fillvalue given
                float* cCol = output_ptr;
                // When only cropping, every output cell is overwritten by the copy, so no fill is
                // needed.
                if (ri > 0 || rj > 0)
                {
                    for (int i = 0; i < output.Length; i++) { *cCol = fillVal; cCol++; }
                }
                // Example: a 3x2 image with ri = rj = 1 gives a 5x4 output. Copying starts at
                // output index 1 + 1*5 = 6, with 3 values per row and 2 skipped. Cropping that 5x4
                // back with -1 reads from index 6 and skips 2 per row.
                cCol = output_ptr + Math.Max(ri, 0) + Math.Max(rj, 0) * w;
                // then fill with the contents of the original image
                float* cCol2 = input_ptr + Math.Max(-ri, 0) + Math.Max(-rj, 0) * w;
                for (int r = rowFrom; r < rowTo; r++)
                {
                    for (int c = colFrom; c < colTo; c++)
                    {
                        *cCol = *cCol2;
                        cCol2++; cCol++;
                    }
                    cCol += fin_ri;
                    cCol2 += org_ri;
                }
            }
            return output;
        }

        /// <summary>
        /// Zero-filled variant, also used by the flood methods to crop their padded results.
        /// </summary>
        public float[] Boundary2D(float[] input, int width, int height, int ri, int rj)
        {
            float fillVal = 0F;
            return this.Boundary2D(input, width, height, ri, rj, fillVal);
        }

        /// <summary>
        /// Returns flat-index offsets to neighbours in a row-major image of the given width, or
        /// null for an unsupported connectivity. height is not used.
        /// </summary>
        public int[] ConnOffset(Connectivity2D connectivity, int width, int height)
        {
            int[] N = null;
            int w;
            if (connectivity == Connectivity2D.C4)
            {
                w = width;
                // Up, left, right and down.
                N = new int[] { -w, 0 - 1, 0 + 1, w };
            }
            else if (connectivity == Connectivity2D.C8)
            {
                w = width;
                int idx = 0;
                N = new int[9];
                for (int r = -1; r < 2; r++)
                {
                    for (int c = -1; c < 2; c++)
                    {
                        // The centre cell is written and then overwritten because idx steps back.
                        // The ninth entry therefore stays 0, an offset to the pixel itself, which
                        // the flood methods' strict less-than test turns into a no-op.
                        N[idx] = c + r * w;
                        if (c == 0 && r == 0)
                        {
                            idx--;
                        }
                        idx++;
                    }
                }
            }
            else
            {
                Console.WriteLine("connectivity specified is not handled. null _value will be returned ({0})", connectivity);
                N = null;
            }
            return N;
        }
    }
}
