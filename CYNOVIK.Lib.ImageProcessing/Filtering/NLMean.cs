using System;
using System.Linq;
using CYNOVIK.Core;
using CYNOVIK.Lib.Mathematics;
using CYNOVIK.Lib.Mathematics.Geometry;
using CYNOVIK.Lib.Mathematics.Statistics;
using CYNOVIK.Lib.Mathematics.Morphology;

using System.Threading;

namespace CYNOVIK.Lib.ImageProcessing.Filtering
{
    /// <summary>
    /// Parameters for a non-local means filtering.
    /// </summary>
    public class NLMeanFilteringParam : FilteringParam
    {
        /// <summary>
        /// The filtering amount.
        /// </summary>
        public float FilteringAmount;
    }

    /// <summary>
    /// Non-local means filtering.
    /// </summary>
    public class NLMean : AbstractFiltering
    {
        #region private and internal fields
        /////// added for NLMeans
        int imin, imax, jmin, jmax;
        /// <summary>
        /// When true, the centre sample is left out of each patch distance, and each ring average
        /// divides by one sample fewer. The constructor sets it to true.
        /// </summary>
        Boolean central;
        /// <summary>
        /// Serializes the writes that the per-column workers make to the shared output image.
        /// </summary>
        Mutex mut;
        Image CurrentPatch;

        #endregion

        #region ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="NLMean"/> class.
        /// </summary>
        public NLMean()
        {
            this.central = true;
            mut = new Mutex();

        }
        #endregion

        #region public and overriden methods
        /// <summary>
        /// <para> Compute the non-local means filtering. </para>
        /// <para>
        /// The parameters is expected to be of type NLMeanFilteringParam.
        /// </para>
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <param name="output">Output image.</param>
        /// <param name="parameters">Additional parameters.</param>
        public override void Compute(float[] input, int width, int height, float[] output, FilteringParam parameters)
        {
            // A null parameters object or one of another type makes Compute return without
            // touching output.
            NLMeanFilteringParam param = parameters as NLMeanFilteringParam;
            if (param == null)
                return;


            Image out_ = new Image(width, height);

            // Uses the default patch radius 20 and search radius 7 of nlDenoise.
            nlDenoise(new Image(width, height, input), out_, param.FilteringAmount);

            // Copies only the shorter of the two lengths. A null output discards the result.
            if (output != null)
                Array.Copy(out_.Data, output, Math.Min(out_.Data.Length, output.Length));
        }

        #endregion

        #region private and internal methods

        /// <summary>
        /// Recopie simplement l'image de départ dans l'image allargit. Les bords de l'image de départ
        /// sont repliés par réflexion sur l'image allargie.
        /// </summary>
        ///
        ///  <param name = "u" > image de départ</param>
        ///  <param name="offset">Offset of the first pixel read in the source image.</param>
        ///  <param name = "v" > image de arrivée</param>
        ///  <param name = "allarg" >Width of the border added on each side.</param>
        private void fborder_replicate(Image u, int offset, Image v, int allarg)
        {
            // Fills v, which is padded by allarg on every side, with mirrored values of u. u must
            // be at least allarg + 1 wide and tall, or the mirrored index leaves the array.
            int i1, j1;
            int nx = u.Width;
            int ny = u.Height;
            for (int i = 0; i < nx + 2 * allarg; i++)
            {
                for (int j = 0; j < ny + 2 * allarg; j++)
                {
                    // The left side mirrors without repeating the edge, and the right side repeats
                    // it. With allarg 2 and nx 5, the columns read are 2,1,0,1,2,3,4,4,3.
                    if (i < allarg) i1 = allarg - i;
                    else if (i > nx + allarg - 1) i1 = 2 * nx + allarg - i - 1;
                    else i1 = i - allarg;

                    if (j < allarg) j1 = allarg - j;
                    else
                        if (j > ny + allarg - 1)
                            j1 = 2 * ny + allarg - j - 1;
                        else
                            j1 = j - allarg;

                    // Both images are row-major: i is the column and j the row.
                    v.Data[i + j * v.Width] = u.Data[offset + i1 + j1 * u.Width];
                }
            }
        }


        /// <summary>
        /// Non-local means denoising of the input image.
        /// </summary>
        ///  <param name="input">Input image.</param>
        ///  <param name="output">Denoised output image.</param>
        ///  <param name="h">Filtering amount.</param>
        ///  <param name="fen">Radius of the compared patches.</param>
        ///  <param name="tblo">Radius of the search window.</param>
        public void nlDenoise(Image input,  Image output, float h, int fen = 20, int tblo = 7)
        {
            // ! taille de l'image
            int nx = input.Width;
            // The border is one pixel wider than the patch radius.
            int ny = input.Height;
            /// ! rayon (approximatif) de la fenetre de reference (carrée)
            int nwin = fen;
            /// ! taille de l'image allargie
            int allarg = nwin + 1;

            ImageUtils.SaveToPngNormalize(input.Data, input.Height, "0. input.png");

            //! Image allargie
            Image b;

            int maxCompletionPorts, maxWorkers;


            // This changes the worker limit of the process-wide thread pool to 32 and keeps the
            // completion-port limit.
            ThreadPool.GetMaxThreads(out maxWorkers, out maxCompletionPorts);
            maxWorkers = 32;
            ThreadPool.SetMaxThreads(maxWorkers, maxCompletionPorts);


            b = new Image(nx + 2 * allarg, ny + 2 * allarg);

            // With offset 0, reading starts at the first input pixel and workers write from output
            // index 0.
            int offset = 0;

            /// dessus on alloue et on initialise !
            fborder_replicate(input, offset, b, allarg);

            // The counter and event are static, so the lock keeps concurrent nlDenoise calls from
            // mixing their counts.
            lock (LineProcessor.syncRoot)
            {
                // The counter is raised by nx before anything is queued, so an early worker cannot
                // bring it to zero while other columns are still uncounted.
                LineProcessor.numAsyncOps += nx;
                for (int x1 = 0; x1 < nx; x1++)
                    ThreadPool.QueueUserWorkItem(new LineProcessor(fen, tblo, h, x1, offset, b, output, this).processLine);
                // Waits until the last worker brings the counter to zero and sets the event.
                if (LineProcessor.numAsyncOps != 0)
                {
                    LineProcessor.asyncOpsAreDone.WaitOne();
                }
                ImageUtils.SaveToPngNormalize(output.Data, output.Height, "output.png");
            }

        }


        /// <summary>
        /// Function computing the new pix value for a patch.
        /// </summary>
        /// <param name="InputImage">Original source image 2D</param>
        /// <param name="Patch">Patch compared to the image.</param>
        /// <param name="hSquare">Squared filtering amount</param>
        private float NewPixValue(Image InputImage, Image Patch, float hSquare)
        {

            // Compares Patch with the window around every pixel whose full window fits in the
            // image, including the patch's own position, and returns the weighted mean of those
            // centre pixels.
            float Deltaf;
            float Sum = 0;
            float Up = 0;
            float Weight = 0;
            int window_radius = Patch.Width/2;

            for (int i = window_radius; i < InputImage.Height - window_radius; i++)
            { 
                for (int j = window_radius; j < InputImage.Width - window_radius; j++)
                {
                    float[] inputPat = Matrix.Submatrix<float>(InputImage.Data,InputImage.Width, InputImage.Height,
                        i - window_radius, i + window_radius, j - window_radius, j + window_radius);
                        
                    Deltaf = 0;
                    for (int k = 0; k < Patch.Data.Length; k++)
                    {
                        float distance = Distance.EuclidianDistance(Patch.Data[k], inputPat[k]);
                        Deltaf += distance;
                    }
                    Deltaf = Deltaf / Patch.Data.Length;
                    // Weight is exp(-mean distance / hSquare). A mean distance of 0.5 with hSquare
                    // 0.25 gives exp(-2) ≈ 0.135.
                    Deltaf = Deltaf / hSquare;
                    Weight = (float)Math.Exp(-Deltaf);
                    Sum = Sum + Weight;
                    Up = Up + Weight * InputImage.Data[j + i * InputImage.Width];
                }
            }


            return Up / Sum;
        }


        ///*******************************************************************************************

        /// <summary>
        /// Reduction of the noise with the "low photon count image" version in place
        /// </summary>
        /// <param name="InputImage">The original low photon image</param>
        /// <param name="OutputImage">The denoised image</param>
        /// <param name="WindowSize">The size of the image patch used to calculate distances </param>
        /// <param name="h">Smoothing parameter chosen by the user: the higher this parameter,
        /// the higher the smoothing </param>
        public void NLMeanLowPhoton(Image InputImage, Image OutputImage, int WindowSize,
                                       float h)
        {
            // Pixels closer than window_radius to an edge are never written to OutputImage. Each
            // written pixel scans the whole image, so the cost grows with the square of the pixel
            // count.
            int window_radius = WindowSize / 2;
            // Input image patch
            Image Patch = new Image(WindowSize, WindowSize);

            // Current output image patch
            CurrentPatch = new Image(Patch.Width, Patch.Height);

            // Push back borders to avoid side effects
            for (int Height = window_radius; Height < InputImage.Height - window_radius; Height++)
            {
                for (int Width = window_radius; Width < InputImage.Width - window_radius; Width++)
                {
                    // Compute new grey value at (Height, Width) position
                    // Current patch around (Height, Width) pixel
                    Patch.Data = Matrix.Submatrix<float>(InputImage.Data, InputImage.Width, InputImage.Height,
                        Height - window_radius, Height + window_radius, Width - window_radius, Width + window_radius);

                    ////  Compute denoised values
                    OutputImage.Data[Height * OutputImage.Width + Width] = NewPixValue(InputImage, Patch, h * h);
                }

            }
        }

        #endregion

        /// <summary>
        /// One instance per output column. All instances share the static counter, event and lock.
        /// </summary>
        class LineProcessor
        {

            #region private variables
            /// <summary>
            /// allarg is recomputed as nwin + 1 and must match the border width that nlDenoise gave
            /// sim for the same fen.
            /// </summary>
            private int allarg, x1, bloc, nwin, size;
            private Image output;
            private Image sim;
            private float h;
            private float[] dist;
            private NLMean parent;
            int imin, jmin, imax, jmax, offset;
            #endregion

            #region constructors

            public static AutoResetEvent asyncOpsAreDone;

            public static int numAsyncOps = 0;

            public static readonly object syncRoot = new object();

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="fen">Radius of the compared patches.</param>
            /// <param name="tblo">Radius of the search window.</param>
            /// <param name="filterAmnt">Filtering amount.</param>
            /// <param name="idx">Column processed.</param>
            /// <param name="off7">Offset in the output image.</param>
            /// <param name="simIm">Image with replicated borders.</param>
            /// <param name="outputIm">Output image.</param>
            /// <param name="caller">Calling filter.</param>
            public LineProcessor(int fen, int tblo, float filterAmnt, int idx, int off7, Image simIm, Image outputIm, NLMean caller)
            { //parameters
                nwin = fen;
                bloc = tblo;
                allarg = nwin + 1;
                // One distance per candidate in the search window. With bloc 7 this is 15 * 15 =
                // 225 entries.
                size = (2 * bloc + 1) * (2 * bloc + 1);
                dist = new float[size];
                x1 = idx;
                sim = simIm;
                output = outputIm;
                parent = caller;
                h = filterAmnt;
                offset = off7;
                asyncOpsAreDone = new AutoResetEvent(false);
            }


            #endregion

            #region multi-threaded processing
            /// <summary>
            /// Multi-threaded  line processing.
            /// </summary>
            public void processLine(Object foo)
            {
                int x, y;
                {
                    int nx = output.Width, ny = output.Height;
                    int i, k, i1, j1, k1, i3, j3;
                    float diff, dist_k, fac, dist_k1, den;
                    float normf;
                    int pos, posx, posy;
                    float up;
                    for (y = 0; y < ny; y++)
                    {
                        // x and i are the column and row of the current pixel in padded
                        // coordinates.
                        x = allarg + x1;
                        i = allarg + y;
                        // The search window is clipped to the unpadded interior. With bloc 7,
                        // allarg 21 and x1 0, x is 21, imin is 21 and imax is 28.
                        imin = x - bloc > allarg ? x - bloc : allarg;
                        jmin = i - bloc > allarg ? i - bloc : allarg;
                        imax = x + bloc < allarg + nx - 1 ? x + bloc : allarg + nx - 1;
                        jmax = i + bloc < allarg + ny - 1 ? i + bloc : allarg + ny - 1;

                        /////*        computes the patch distances in the search window...
                        k = 0;
                        posx = sim.Width;

                        // The upper bounds are exclusive, so at most 2*bloc by 2*bloc candidates
                        // are visited and k stays below size.
                        for (i1 = imin; i1 < imax; i1++)
                        {
                            for (j1 = jmin; j1 < jmax; j1++)
                            {
                                normf = 0.0f;
                                // The distance starts from the squared difference of the two
                                // centre pixels.
                                diff = sim.Data[i1 + j1 * sim.Width] - sim.Data[x + i * sim.Width];
                                dist_k = diff * diff;
                                // With a patch radius of 0, only the centre pixels are compared.
                                if (nwin == 0)
                                {
                                    normf = dist_k;
                                }
                                else
                                {
                                    //if l'on n'a pas select'un pixel central, on reinitialise dist_k a 0

                                    if (parent.central == true) dist_k = 0.0f;

                                    // Ring k1 adds the top and bottom rows and the two side
                                    // columns without corners, 8*k1 samples. dist_k is never reset
                                    // between rings, so after ring k1 it covers the whole (2k1+1)²
                                    // square.
                                    for (k1 = 1; k1 <= nwin; k1++)
                                    {

                                        /// !                  u(m+i1-k1:m+i1+k1, n+j1-k1) - u(1+i-k1:i+k1, j)

                                        pos = (j1 - k1) * posx + (i1 - k1);
                                        // Patch offsets reach up to nwin beyond the interior
                                        // search window. The border of nwin + 1 keeps these
                                        // indices inside sim.
                                        posy = (i - k1) * posx + (x - k1);
                                        for (i3 = -k1; i3 <= k1; i3++)
                                        {
                                            diff = sim.Data[pos] - sim.Data[posy];
                                            dist_k += diff * diff;
                                            pos++; posy++;
                                        }

                                        /// !  et dans l'autre sens: u(1:D (u, 1), n+j1-k1:n+j1+k1) - u(1:D (u, 1), j-k1:j+k1)

                                        pos = (j1 + k1) * posx + (i1 - k1);
                                        posy = (i + k1) * posx + (x - k1);
                                        for (i3 = -k1; i3 <= k1; i3++)
                                        {
                                            diff = sim.Data[pos] - sim.Data[posy];
                                            dist_k += diff * diff;
                                            pos++; posy++;
                                        }

                                        //   !  left column, without the corners
                                        pos = (j1 - k1 + 1) * posx + (i1 - k1);
                                        posy = (i - k1 + 1) * posx + (x - k1);
                                        for (j3 = -k1 + 1; j3 < k1; j3++)
                                        {
                                            diff = sim.Data[pos] - sim.Data[posy];
                                            dist_k += diff * diff;
                                            pos += posx; posy += posx;
                                        }

                                        //   !  right column, without the corners
                                        pos = (j1 - k1 + 1) * posx + (i1 + k1);
                                        posy = (i - k1 + 1) * posx + (x + k1);
                                        for (j3 = -k1 + 1; j3 < k1; j3++)
                                        {
                                            diff = sim.Data[pos] - sim.Data[posy];
                                            dist_k += diff * diff;
                                            pos += posx; posy += posx;
                                        }

                                        // Divides by the number of samples in the square, minus
                                        // the centre when central is set. For k1 = 1 that is 8
                                        // instead of 9.
                                        if (parent.central == true)
                                            dist_k1 = dist_k / ((2 * k1 + 1) * (2 * k1 + 1) - 1);
                                        else
                                            dist_k1 = dist_k / ((2 * k1 + 1) * (2 * k1 + 1));
                                        normf += dist_k1;
                                    }

                                    // The final distance is the mean of the square averages for
                                    // radii 1 through nwin.
                                    normf = normf / (float)(nwin);
                                }
                                dist[k] = normf;
                                k++;
                            }
                        }
                        // /*Calcul de fac et de den pour pouvoir calculer le nouvelle valeur du pixel */

                        ////*   .. weighted average of all the pixels in the considered window
                        k = 0;
                        fac = 0.0f;
                        den = 0.0f;
                        up = 0.0f;

                        for (i1 = imin; i1 < imax; i1++)
                        {
                            for (j1 = jmin; j1 < jmax; j1++)
                            {
                                // The centre candidate is skipped here and weighted later. k still
                                // advances so it stays aligned with dist.
                                if (i1 != x || j1 != i)
                                {
                                    // Weight is exp(-distance / h), with h not squared. A distance
                                    // of 0.5 with h 0.25 gives exp(-2) ≈ 0.135. With h = 0,
                                    // positive distances give weight 0 and a zero distance gives
                                    // NaN.
                                    diff = (float)Math.Exp((double)(-(dist[k] / h)));
                                    up += diff * sim.Data[i1 + j1 * sim.Width];
                                    den += diff;
                                    if (diff > fac) fac = diff;
                                }
                                k++;
                            }
                        }

                        // The centre pixel gets the largest weight seen among its neighbours.
                        den += fac;
                        up += fac * sim.Data[x + i * sim.Width];
                        // If all weights underflow, the pixel keeps its value from the padded
                        // image.
                        if (den > float.Epsilon)
                            up = up / den;
                        else
                            up = sim.Data[x + i * sim.Width];
                        parent.mut.WaitOne();
                        // The output is indexed in unpadded coordinates: column x1, row y, shifted
                        // by offset.
                        output.Data[offset + x1 + y * output.Width] = up;
                        parent.mut.ReleaseMutex();
                    }

                }

                // The worker that brings the counter to zero wakes the waiting nlDenoise.
                if (Interlocked.Decrement(ref numAsyncOps) == 0)
                {
                    asyncOpsAreDone.Set();
                }
            }
            #endregion

            /// <summary>
            /// Fills dist for the search window held in imin..jmax around (x, y), so those bounds
            /// must be set before the call. Here i is the candidate column and j its row.
            /// </summary>
            private void compute_distances(Image u, float[] dist, int x, int y, int nwin,
                 Boolean central)
            {
                int i1, j1, k1, i, j;
                float diff, dist_k, dist_k1;

                int k = 0;
                int posx = u.Width, posy;
                int pos;
                for (i = imin; i < imax; i++)
                {
                    for (j = jmin; j < jmax; j++)
                    {
                        float normf = 0.0f;
                        diff = u.Data[i + j * u.Width] - u.Data[x + y * u.Width];
                        dist_k = diff * diff;
                        if (nwin == 0)
                            normf = dist_k;
                        else
                        {
                            ////if we wish to compare central pixel to central pixel, we reinitialize dist_k to 0 
                            if (central == true)
                                dist_k = 0.0f;

                            for (k1 = 1; k1 <= nwin; k1++)
                            {

                                //                 u(m+i1-k1:m+i1+k1, n+j1-k1) - u(1+i-k1:i+k1, j)
                                pos = (j - k1) * posx + (i - k1);
                                posy = (y - k1) * posx + (x - k1);

                                for (i1 = -k1; i1 <= k1; i1++)
                                {
                                    diff = u.Data[pos] - u.Data[posy];
                                    dist_k += diff * diff;
                                    ++pos; ++posy;
                                }

                                ///             and the other way: u(1:D (u, 1), n+j1-k1:n+j1+k1) - u(1:D (u, 1), j-k1:j+k1)

                                pos = (j + k1) * posx + (i - k1);
                                posy = (y + k1) * posx + (x - k1);
                                for (i1 = -k1; i1 <= k1; i1++)
                                {
                                    diff = u.Data[pos] - u.Data[posy];
                                    dist_k += diff * diff;
                                    ++pos; ++posy;
                                }

                                //             left column, without the corners
                                pos = (j - k1 + 1) * posx + (i - k1);
                                posy = (y - k1 + 1) * posx + (x - k1);
                                for (j1 = -k1 + 1; j1 < k1; j1++)
                                {
                                    diff = u.Data[pos] - u.Data[posy];
                                    dist_k += diff * diff;
                                    pos += posx; posy += posx;
                                }

                                if (central == true)
                                    dist_k1 = dist_k / ((2 * k1 + 1) * (2 * k1 + 1) - 1);
                                else
                                    dist_k1 = dist_k / ((2 * k1 + 1) * (2 * k1 + 1));
                                normf += dist_k1;
                            }
                            normf /= (float)(nwin);
                        }
                        dist[k] = normf;
                        k++;
                    }
                }
            }


            /// <summary>
            /// Weighted average over the same imin..jmax window. dist must have been filled in that
            /// same column-then-row order.
            /// </summary>
            private float compute_level(Image u, float[] dist, float h, int x, int y)
            {

                int k = 0;
                int i1, j1;
                float diff, maxw;
                /*        And the resulting weighted average... */
                maxw = 0.0f;
                float den = 0.0f;
                float up = 0.0f;
                for (i1 = imin; i1 < imax; i1++)
                {
                    for (j1 = jmin; j1 < jmax; j1++)
                    {
                        if (i1 != x || j1 != y)
                        {
                            diff = (float)Math.Exp(-(double)(dist[k] / h));
                            up += diff * u.Data[i1 + j1 * u.Width];
                            den += diff;
                            if (diff > maxw)
                                maxw = diff;
                        }
                        k++;
                    }
                }
                // The centre pixel, skipped in the loop, gets the largest neighbour weight.
                den += maxw;

                up += maxw * u.Data[x + y * u.Width];
                ////* If den is null, then there are no differences between the whole 
                ////* search window and the reference patch!
                ////* In this case, we take no weighted average, and set the pixel to 
                ////* its original value...
                if (den > float.Epsilon)
                {
                    up /= den;
                }
                else
                {
                    up = u.Data[x + y * u.Width];
                }
                return up;
            }
        }
    }
}
