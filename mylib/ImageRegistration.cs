/*
 * Estimates the translation, rotation and scale that align a sensed float image to a reference
 * image. Translation comes from phase correlation: the spectrum of the reference is multiplied by
 * the conjugate spectrum of the sensed image, each product is set to unit magnitude, the result is
 * inverse-transformed, and the peak position is wrapped into a signed shift. Rotation and scale
 * come from the same correlation run on log-polar resampled magnitude spectra, where the X shift
 * is read as log-scale steps and the Y shift as angle steps. RegisterImage then rotates and scales
 * the sensed image, correlates it again for translation, shifts it, and returns it with a
 * TransformParameters record. The overloads that take guesses search for the peak only inside
 * corner windows sized by the guess, and can refine the peak to sub-pixel precision.
 */
using System;
using System.Linq;

namespace mylib
{
    /// <summary>
    /// Holds no state: every member is static, and TransformParameters is the only type that gets
    /// instances.
    /// </summary>
    public class ImageRegistration
    {

        /// <summary>
        /// Plain record of a similarity transform: shift in pixels, angle in radians as produced by
        /// RegisterImage, and a scale factor; the fields are public and not validated.
        /// </summary>
        public class TransformParameters
        {
            public float DeltaX;
            public float DeltaY;
            public float Angle;
            public float Scale;

            /// <summary>
            /// Fields are tab-separated in the same order as HeaderString, so rows printed this way
            /// line up under that header.
            /// </summary>
            public override string ToString()
            {
                return DeltaX + "\t" + DeltaY + "\t" + Angle + "\t" + Scale;
            }

            public static string HeaderString()
            {
                return "DeltaX\tDeltaY\tAngle\tScale";
            }

            /// <summary>
            /// Inverts the record in place by negating the shift and angle and taking the
            /// reciprocal of the scale; a Scale of 0 gives float infinity.
            /// </summary>
            public void Reverse()
            {
                DeltaX = -DeltaX;
                DeltaY = -DeltaY;
                Angle = -Angle;
                Scale = 1 / Scale;
            }
        }
        #region Phase Correlation

        // Phase correlation Fourier Mellin transform

        /// <summary>
        /// Registers image with respect to reference and finds deltaX and deltaY translation
        /// </summary>
        /// <param name="imgRef">Reference image</param>
        /// <param name="imgSense">Image to register</param>
        /// <param name="deltaX">X translation</param>
        /// <param name="deltaY">Y translation</param>
        public static void PhaseCorrelation(float[][] imgRef, float[][] imgSense, out float deltaX, out float deltaY, bool verbose = false)
        {
            // Only transforms the images; PhaseCorrelationFourier does the correlation, and
            // RegisterImage calls that overload directly with spectra it already holds.
            alglib.complex[][] imgRefFourier = Transforms.FFT(imgRef);
            alglib.complex[][] imgSenseFourier = Transforms.FFT(imgSense);

            if (verbose)
            {
                // Debug images go to fixed file names in the working directory, so each verbose
                // call overwrites the previous ones.
                ImageUtils.SaveToPngNormalize(Transforms.GetAbs(imgRefFourier), "fftref.png");
                ImageUtils.SaveToPngNormalize(Transforms.GetAbs(imgSenseFourier), "fftsense.png");
            }

            PhaseCorrelationFourier(imgRefFourier, imgSenseFourier, out deltaX, out deltaY, verbose: verbose);
        }
        
        /// <summary>
        /// Registers image with respect to reference and finds deltaX and deltaY translation
        /// </summary>
        /// <param name="refF">Reference image</param>
        /// <param name="senseF">Image to register</param>
        /// <param name="deltaX">X translation</param>
        /// <param name="deltaY">Y translation</param>
        public static void PhaseCorrelationFourier(alglib.complex[][] refF, alglib.complex[][] senseF, out float deltaX, out float deltaY, bool verbose = false)
        {
            // Both spectra must have the same rectangular size, because the width is read from the
            // first row of refF and the loop indexes senseFc with the same bounds.
            alglib.complex[][] senseFc = Matrix.Conj(senseF); // Compute complex conjugate of Image
            int h = refF.Length;
            int w = refF[0].Length;
            alglib.complex[][] q = new alglib.complex[h][];
            for (int y = 0; y < h; y++)
            {
                q[y] = new alglib.complex[w];
                for (int x = 0; x < w; x++)
                {
                    alglib.complex midVal = refF[y][x] * senseFc[y][x];
                    // Dividing by the magnitude keeps only the phase difference, so the inverse
                    // transform becomes a sharp peak at the shift instead of a broad correlation
                    // hump.
                    q[y][x] = midVal / (Math.Sqrt(midVal.x * midVal.x + midVal.y * midVal.y));
                }
            }

            float[][] invPhase = Transforms.IFFT(q);

            if (verbose)
            {
                ImageUtils.SaveToPngNormalize(invPhase, "inv_phase.png");
            }

            int deltaYInt, deltaXInt;
            // IndexOfMax returns the row first and then the column, which is why the outputs are
            // named Y then X.
            Statistics.IndexOfMax(invPhase, out deltaYInt, out deltaXInt);
            // A peak in the upper half of the range stands for a negative shift, because the
            // circular correlation wraps. Example with w = 256: a peak at 250 gives -6, one at 100
            // gives 100, and one at 128 gives -128.
            deltaX = deltaXInt < w / 2 ? deltaXInt : deltaXInt - w;
            deltaY = deltaYInt < h / 2 ? deltaYInt : deltaYInt - h;
        }

        /// <summary>
        /// Registers image with respect to reference and finds deltaX and deltaY translation
        /// </summary>
        /// <param name="imgRef">Reference image</param>
        /// <param name="imgSense">Image to register</param>
        /// <param name="deltaX">X translation</param>
        /// <param name="deltaY">Y translation</param>
        public static void PhaseCorrelation(float[][] imgRef, float[][] imgSense, float guessDeltaX, float guessDeltaY, out float deltaX, out float deltaY, 
            bool subpixel = false, bool verbose = false)
        {
            // This overload is the same as the one above except that the guessed shift and the
            // subpixel flag are passed on to the windowed Fourier overload.
            alglib.complex[][] imgRefFourier = Transforms.FFT(imgRef);
            alglib.complex[][] imgSenseFourier = Transforms.FFT(imgSense);

            if (verbose)
            {
                ImageUtils.SaveToPngNormalize(Transforms.GetAbs(imgRefFourier), "fftref.png");
                ImageUtils.SaveToPngNormalize(Transforms.GetAbs(imgSenseFourier), "fftsense.png");
            }

            PhaseCorrelationFourier(imgRefFourier, imgSenseFourier, guessDeltaX, guessDeltaY, out deltaX, out deltaY, subpixel, verbose: verbose);
        }

        /// <summary>
        /// Registers image with respect to reference and finds deltaX and deltaY translation
        /// </summary>
        /// <param name="refF">Reference image</param>
        /// <param name="senseF">Image to register</param>
        /// <param name="deltaX">X translation</param>
        /// <param name="deltaY">Y translation</param>
        public static void PhaseCorrelationFourier(alglib.complex[][] refF, alglib.complex[][] senseF, float guessDeltaX, float guessDeltaY, out float deltaX, out float deltaY, 
            bool subpixel = false, bool verbose = false)
        {
            alglib.complex[][] senseFc = Matrix.Conj(senseF); // Compute complex conjugate of Image
            int h = refF.Length;
            int w = refF[0].Length;
            alglib.complex[][] q = new alglib.complex[h][];
            for (int y = 0; y < h; y++)
            {
                q[y] = new alglib.complex[w];
                for (int x = 0; x < w; x++)
                {
                    alglib.complex midVal = refF[y][x] * senseFc[y][x];
                    q[y][x] = midVal / (Math.Sqrt(midVal.x * midVal.x + midVal.y * midVal.y));
                }
            }

            float[][] invPhase = Transforms.IFFT(q);

            if (verbose)
            {
                ImageUtils.SaveToPngNormalize(invPhase, "inv_phase.png");
            }

            int yUL, xUL;
            // Positive shifts peak near the start of an axis and negative shifts wrap to its end,
            // so the search covers four corner windows sized by the guess instead of the whole
            // surface. Example: w = h = 256 with a guess of (10, 20) searches x 0..10 and y 0..20
            // here, and x 246..255 and y 236..255 in the lower-right window. The guesses are
            // truncated to int.
            Statistics.IndexOfMax(invPhase, 0, 0, (int)guessDeltaX, (int)guessDeltaY, out yUL, out xUL);

            int yLR, xLR;
            Statistics.IndexOfMax(invPhase, (int)(w - guessDeltaX), (int)(h - guessDeltaY), w - 1, h - 1, out yLR, out xLR);

            int yUR, xUR;
            Statistics.IndexOfMax(invPhase, (int)(w - guessDeltaX), 0, w - 1, (int)guessDeltaY, out yUR, out xUR);

            int yLL, xLL;
            Statistics.IndexOfMax(invPhase, 0, (int)(h - guessDeltaY), (int)guessDeltaX, h - 1, out yLL, out xLL);

            // The upper-left peak is the starting candidate. A later corner replaces it only if
            // its value is strictly greater, so ties go to the earliest corner in the order UL,
            // LR, UR, LL.
            float deltaXF = xUL;
            float deltaYF = yUL;
            float valMax = invPhase[yUL][xUL];

            float valTmp =  invPhase[yLR][xLR];
            if (valTmp > valMax)
            {
                valMax = valTmp;
                deltaYF = yLR;
                deltaXF = xLR;
            }

            valTmp = invPhase[yUR][xUR];
            if (valTmp > valMax)
            {
                valMax = valTmp;
                deltaYF = yUR;
                deltaXF = xUR;
            }


            valTmp = invPhase[yLL][xLL];
            if (valTmp > valMax)
            {
                valMax = valTmp;
                deltaYF = yLL;
                deltaXF = xLL;
            }

            // The fractional correction is added before wrapping, so it carries into the signed
            // result.
            if (subpixel)
            {
                float dxtmp = 0, dytmp = 0;
                ComputeSubpixelShift(invPhase, deltaXF, deltaYF, out dxtmp, out dytmp);
                deltaXF += dxtmp;
                deltaYF += dytmp;
            }

            // The same wrap as the integer version, applied to a float. Example with w = 256: a
            // refined peak at 250.4 becomes -5.6.
            deltaX = deltaXF < w / 2 ? deltaXF : deltaXF - w;
            deltaY = deltaYF < h / 2 ? deltaYF : deltaYF - h;
        }



        /// <summary>
        /// Registers image with respect to reference and finds deltaX and deltaY translation
        /// </summary>
        /// <param name="refF">Reference image</param>
        /// <param name="senseF">Image to register</param>
        /// <param name="deltaX">X translation</param>
        /// <param name="deltaY">Y translation</param>
        public static void PhaseCorrelationFourieSubpixel(alglib.complex[][] refF, alglib.complex[][] senseF, out float deltaX, out float deltaY, bool verbose = false)
        {
            // This is the unwindowed correlation of PhaseCorrelationFourier, followed by a
            // sub-pixel refinement of the global peak.
            alglib.complex[][] senseFc = Matrix.Conj(senseF); // Compute complex conjugate of Image
            int h = refF.Length;
            int w = refF[0].Length;
            alglib.complex[][] q = new alglib.complex[h][];
            for (int y = 0; y < h; y++)
            {
                q[y] = new alglib.complex[w];
                for (int x = 0; x < w; x++)
                {
                    alglib.complex midVal = refF[y][x] * senseFc[y][x];
                    q[y][x] = midVal / (Math.Sqrt(midVal.x * midVal.x + midVal.y * midVal.y));
                }
            }

            float[][] invPhase = Transforms.IFFT(q);

            if (verbose)
            {
                // This writes the raw surface with SaveToPng, not the normalizing variant that the
                // other overloads use.
                ImageUtils.SaveToPng(invPhase, "inv_phase.png");
            }

            int deltaYInt, deltaXInt;
            Statistics.IndexOfMax(invPhase, out deltaYInt, out deltaXInt);

            float fixDeltaX = 0, fixDeltaY = 0;
            
            ComputeSubpixelShift(invPhase, deltaXInt, deltaYInt, out fixDeltaX, out fixDeltaY);

            deltaX = deltaXInt + fixDeltaX;
            deltaY = deltaYInt + fixDeltaY;

            // The wrap test here is a strict greater-than, so a peak at exactly w/2 stays
            // positive. With w = 256, a peak at 128 stays 128 here, but PhaseCorrelationFourier
            // turns it into -128.
            if (deltaX > w / 2)
            {
                deltaX = deltaX - w;
            }
            if (deltaY > h / 2)
            {
                deltaY = deltaY - h;
            }
        }


       

        /// <summary>
        /// Refines an integer peak along one axis. It steps toward the strongest of the four
        /// neighbours and replaces the peak coordinate on that axis with the value-weighted mean of
        /// the two samples. At most one of dx and dy is nonzero.
        /// </summary>
        public static void ComputeSubpixelShift(float[][] invPhase, float xp, float yp, out float dx, out float dy)
        {
            // The branches below read the neighbourhood in the order 0 above, 1 right, 2 below, 3
            // left of the peak.
            float[] neigboorhood = Matrix.Get4Neighborhood(invPhase, (int)xp, (int)yp);
            
            int x = (int)xp;
            int y = (int)yp;
            // Get max outside of neigburhood
            int maxIndex = Statistics.IndexOfMax(neigboorhood);
            // The bounds checks keep the step inside the surface. If the step is blocked, x and y
            // stay equal to the peak, and both offsets remain zero.
            if (maxIndex == 0 && y > 0)
            {
                y = y - 1;
            }
            else if (maxIndex == 1 && x < invPhase[0].Length - 1)
            {
                x = x + 1;
            }
            else if (maxIndex == 2 && y < invPhase.Length - 1)
            {
                y = y + 1;
            }
            else if (maxIndex == 3 && x > 0)
            {
                x = x - 1;
            }

            // Both offsets default to zero so that an unmoved peak reports no correction.
            dx = 0;
            dy = 0;

            if (x > xp)
            {
                // Worked example: peak at xp = 10 with value 0.8 and its neighbour at x = 11 with
                // value 0.2 give (0.2*11 + 0.8*10) / 1.0 = 10.2, so dx = 0.2. A left neighbour
                // yields a negative dx.
                dx = -xp + (invPhase[(int)yp][x] * x + invPhase[(int)yp][(int)xp] * xp) / (invPhase[(int)yp][x] + invPhase[(int)yp][(int)xp]);
            }
            else if (x < xp)
            {
                dx = -xp + (invPhase[(int)yp][x] * x + invPhase[(int)yp][(int)xp] * xp) / (invPhase[(int)yp][x] + invPhase[(int)yp][(int)xp]);
            }

            if (y > yp)
            {
                // This is the same weighted mean along the column, using the row moved to and the
                // peak row.
                dy = -yp + (invPhase[y][(int)xp] * y + invPhase[(int)yp][(int)xp] * yp) / (invPhase[y][(int)xp] + invPhase[(int)yp][(int)xp]);
            }
            else if (y < yp)
            {
                dy = -yp + (invPhase[y][(int)xp] * y + invPhase[(int)yp][(int)xp] * yp) / (invPhase[y][(int)xp] + invPhase[(int)yp][(int)xp]);
            }
        }

        #endregion

        public static float[][] RegisterImage(float[][] refImg, float[][] senseImg, out TransformParameters trParams, bool verbose = false)
        {
            int widthRef = refImg[0].Length;
            int heightRef = refImg.Length;

            // Pads the sensed image by the width and height difference from the reference, so both
            // can be transformed at the reference size.
            float[][] sense = Matrix.AddBorders(senseImg, 0, widthRef - senseImg[0].Length, heightRef - senseImg.Length, 0);
            // Datainit
            alglib.complex[][] refImgF = Transforms.FFT(refImg); // Reference image
            alglib.complex[][] senseImgF = Transforms.FFT(sense, refImgF.Length, refImgF[0].Length); // Image to register
            // FftShift puts the zero frequency at the centre, which is where the log-polar origin
            // is placed below.
            refImgF = Transforms.FftShift(refImgF);
            senseImgF = Transforms.FftShift(senseImgF);

            if (verbose)
            {
                float[][] image0 = Transforms.GetAbs(refImgF);
                float[][] imageT0 = Transforms.GetAbs(senseImgF);
                ImageUtils.SaveToPngNormalize(image0, "absref.png");
                ImageUtils.SaveToPngNormalize(imageT0, "abssense.png");
            }

            // The log-polar origin is the array centre, which is the shifted DC term.
            int origImageX = refImg[0].Length / 2;
            int origImageY = refImg.Length / 2;

            // First compute angle/scale
            int valsR = 720;

            // Transform to LogPolar space, to avoid interpolation using nearest neighboorhood
            alglib.complex[][] logpolarFref = NumericUtils.LogPolarTransform(refImgF, origImageX, origImageY, valsR);
            // Both spectra use the same origin and sample count, so a row or column shift between
            // the two maps can be compared directly.
            alglib.complex[][] logpolarFsense = NumericUtils.LogPolarTransform(senseImgF, origImageX, origImageY, valsR);

            if (verbose)
            {
                var lpref = Transforms.GetAbs(logpolarFref);
                var lpsense = Transforms.GetAbs(logpolarFsense);
                ImageUtils.SaveToPngNormalize(lpref, "logpolarref.png");
                ImageUtils.SaveToPngNormalize(lpsense, "logpolarsense.png");
            }

            // Detect scale and angle
            float deltaScaleF = 0, deltaAngleF = 0;

            // Only magnitudes are correlated, because a spectrum's magnitude does not change with
            // translation; this leaves just rotation and scale to detect.
            float[][] angleSpectrumRef = Transforms.GetAbs(logpolarFref);
            float[][] angleSpectrumSense = Transforms.GetAbs(logpolarFsense);
            // The X output is the shift in log-radius steps and the Y output is the shift in angle
            // steps; both variables are reused later for translation.
            PhaseCorrelation(angleSpectrumRef, angleSpectrumSense, out deltaScaleF, out deltaAngleF, verbose: verbose);

            // Get scale
            double logbase = (valsR + Math.PI) / (valsR - Math.PI);
            // logbase is (720 + pi) / (720 - pi), about 1.00876 per step. Example: a shift of 10
            // steps gives logbase^10 ≈ 1.0912, so scale ≈ 0.916.
            float scale = (float)(1.0 / Math.Pow(logbase, deltaScaleF));

            // Get angle
            float angle = (float)(deltaAngleF * Math.PI * 2 / valsR);

            if (verbose)
            {
                // These are separate debug copies; the images actually used are recomputed below.
                float[][] image1 = ImageUtils.Rotate<float>(sense, angle);
                float[][] image2 = ImageUtils.Scale<float>(image1, scale);
                ImageUtils.SaveToPngNormalize(image1, "rotsense.png");
                ImageUtils.SaveToPngNormalize(image2, "scrotsense.png");
            }

            // The rotation is applied before the scaling.
            float[][] senseRotScale = ImageUtils.Rotate(sense, angle);
            senseRotScale = ImageUtils.Scale(senseRotScale, scale);

            // If rotation or scaling leaves the image smaller than the spectrum size, it is padded
            // back so the FFT below covers at least that size.
            if (senseRotScale.Length < senseImgF.Length || senseRotScale[0].Length < senseImgF[0].Length)
            {
                int addWidth = senseRotScale[0].Length < senseImgF[0].Length ? senseImgF[0].Length - senseRotScale[0].Length : 0;
                int addHeight = senseRotScale.Length < senseImgF.Length ? senseImgF.Length - senseRotScale.Length : 0;
                senseRotScale = Matrix.AddBorders(senseRotScale, 0, addWidth, addHeight, 0);
            }
            
            // This new spectrum is not FftShift-ed, and the next line shifts refImgF a second time
            // so the two are compared in the same layout.
            senseImgF = Transforms.FFT(senseRotScale, senseImgF.Length, senseImgF[0].Length);

            refImgF = Transforms.FftShift(refImgF);

            // Finally translation is detected using phase correlation in Fourier space              
            PhaseCorrelationFourier(refImgF, senseImgF, out deltaScaleF, out deltaAngleF, verbose: verbose); // reuse the variables

            // Translate
            senseRotScale = ImageUtils.TranslateResize(senseRotScale, (int)deltaScaleF, (int)deltaAngleF);

            if (verbose)
            {
                ImageUtils.SaveToPngNormalize(senseRotScale, "trrotsense.png");
            }


            // The record stores the reciprocal scale and the negated angle and shift. Calling
            // Reverse on it gives back the values that were applied to the sensed image.
            trParams = new TransformParameters();
            trParams.Scale = 1.0f / scale;
            trParams.Angle = -angle;
            trParams.DeltaX = -deltaScaleF;
            trParams.DeltaY = -deltaAngleF;

            return senseRotScale;
        }


        /// <summary>
        /// This overload differs from the one above in three ways: guesses limit every peak search
        /// to corner windows, sub-pixel refinement is optional, and no padding is done after
        /// rotation and scaling.
        /// </summary>
        public static float[][] RegisterImage(float[][] refImg, float[][] senseImg, TransformParameters guess, out TransformParameters trParams, bool subpixel = false, bool verbose = false)
        {

            int widthRef = refImg[0].Length;
            int heightRef = refImg.Length;

            float[][] sense = Matrix.AddBorders(senseImg, 0, widthRef - senseImg[0].Length, heightRef - senseImg.Length, 0);
            // Datainit
            alglib.complex[][] refImgF = Transforms.FFT(refImg); // Reference image
            alglib.complex[][] senseImgF = Transforms.FFT(sense, refImgF.Length, refImgF[0].Length); // Image to register
            refImgF = Transforms.FftShift(refImgF);
            senseImgF = Transforms.FftShift(senseImgF);

            if (verbose)
            {
                float[][] image0 = Transforms.GetAbs(refImgF);
                float[][] imageT0 = Transforms.GetAbs(senseImgF);
                ImageUtils.SaveToPngNormalize(image0, "absref.png");
                ImageUtils.SaveToPngNormalize(imageT0, "abssense.png");
            }

            int origImageX = refImg[0].Length / 2;
            int origImageY = refImg.Length / 2;

            // First compute angle/scale
            int valsR = 720;

            // Transform to LogPolar space, to avoid interpolation using nearest neighboorhood
            alglib.complex[][] logpolarFref = NumericUtils.LogPolarTransform(refImgF, origImageX, origImageY, valsR);
            alglib.complex[][] logpolarFsense = NumericUtils.LogPolarTransform(senseImgF, origImageX, origImageY, valsR);

            if (verbose)
            {
                var lpref = Transforms.GetAbs(logpolarFref);
                var lpsense = Transforms.GetAbs(logpolarFsense);
                ImageUtils.SaveToPngNormalize(lpref, "logpolarref.png");
                ImageUtils.SaveToPngNormalize(lpsense, "logpolarsense.png");
            }

            // Detect scale and angle
            float deltaScaleF = 0, deltaAngleF = 0;

            float[][] angleSpectrumRef = Transforms.GetAbs(logpolarFref);
            float[][] angleSpectrumSense = Transforms.GetAbs(logpolarFsense);
            
            // Compute from guesses
            double logbase = (valsR + Math.PI) / (valsR - Math.PI);
            // Converts the guessed scale into log-radius steps and truncates toward zero. Example:
            // guess.Scale = 0.1 gives ln(1.1) / ln(1.00876) ≈ 10.9, so the window is 10 steps.
            float guessS = (int)(Math.Log((1 + guess.Scale)) / Math.Log(logbase));
            // Converts the guessed angle into half-degree steps. Example: 0.2618 rad gives 30
            // steps.
            float guessA = (int)(guess.Angle * valsR / (2 * Math.PI));

            // guessS and guessA become the window sizes for the X and Y peak searches on the
            // log-polar magnitudes.
            PhaseCorrelation(angleSpectrumRef, angleSpectrumSense, guessS, guessA, out deltaScaleF, out deltaAngleF, subpixel: subpixel, verbose: verbose);

            // Get scale
            float scale = (float)(1.0 / Math.Pow(logbase, deltaScaleF));

            // Get angle
            float angle = (float)(deltaAngleF * Math.PI * 2 / valsR);

            if (verbose)
            {
                float[][] image1 = ImageUtils.Rotate<float>(sense, angle);
                float[][] image2 = ImageUtils.Scale<float>(image1, scale);
                ImageUtils.SaveToPngNormalize(image1, "rotsense.png");
                ImageUtils.SaveToPngNormalize(image2, "scrotsense.png");
            }

            float[][] senseRotScale = ImageUtils.Rotate(sense, angle);
            senseRotScale = ImageUtils.Scale(senseRotScale, scale);


            // The rotated and scaled image goes into the FFT without the padding check used in the
            // other overload.
            senseImgF = Transforms.FFT(senseRotScale, senseImgF.Length, senseImgF[0].Length);

            refImgF = Transforms.FftShift(refImgF);

            // Finally translation is detected using phase correlation in Fourier space           
            PhaseCorrelationFourier(refImgF, senseImgF, guess.DeltaX, guess.DeltaY, out deltaScaleF, out deltaAngleF, 
                subpixel: subpixel, verbose: verbose); // reuse the variables

            // Translate
            senseRotScale = ImageUtils.TranslateResize<float>(senseRotScale, (int)deltaScaleF, (int)deltaAngleF);

            if (verbose)
            {
                ImageUtils.SaveToPngNormalize(senseRotScale, "trrotsense.png");
            }


            // The record uses the same reciprocal and negation as the other overload, so the two
            // results can be compared directly.
            trParams = new TransformParameters();
            trParams.Scale = 1.0f / scale;
            trParams.Angle = -angle;
            trParams.DeltaX = -deltaScaleF;
            trParams.DeltaY = -deltaAngleF;

            return senseRotScale;
        }
    }
}
