namespace CYNOVIK.Lib.ImageProcessing.Filtering
{
    /// <summary>
    /// Parameters for the anisotropic diffusion.
    /// </summary>
    public class AnisotropicDiffusionParam : FilteringParam
    {
        /// <summary>
        /// Gets or sets the time scale.
        /// </summary>
        public float TimeScale { get; set; }

        /// <summary>
        /// Gets or sets the length scale.
        /// </summary>
        public float LengthScale { get; set; }

        /// <summary>
        /// Gets or sets the edge sensitivity.
        /// </summary>
        public float EdgeSensitivity { get; set; }

        /// <summary>
        /// Gets or sets the number of iterations.
        /// </summary>
        public int NumIterations { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnisotropicDiffusionParam"/> class.
        /// </summary>
        public AnisotropicDiffusionParam()
        {
            // These defaults apply until a caller overrides them: time and length scale 0.4, edge
            // sensitivity 7 and 25 iterations.
            this.TimeScale = 0.4f;
            this.LengthScale = 0.4f;
            this.EdgeSensitivity = 7;
            this.NumIterations = 25;
        }
    }
}
