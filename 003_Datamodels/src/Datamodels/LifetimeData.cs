namespace Datamodels
{
    public class LifetimeData
    {
        public float[] IRF;
        public float[][] Lifetime;
        public float[][] A;
    }
}
