/*
 * Plain field container for one lifetime result, its curves and chi-square values.
 */
namespace Datamodels
{
    public class LifetimeCurve
    {
        public float A;
        public float Lifetime;
        public float[] IRF;
        public float[] Curve;
        public float[] DecayTrace;
        public float ChiSquareValue;
        public float[] ChiSquareResiduals;
    }
}
