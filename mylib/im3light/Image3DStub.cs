/*
 * Holds a 2D float image as one row-major array of Width × Height values, indexed x + y·Width; the
 * depth and bands arguments of the first constructor are accepted but ignored.
 */
using mylib;

namespace im3light
{
    public class Image3DStub
    {
        public float[] Data;
        public int Width, Height;

        public Image3DStub(int width, int height, int depth = 0, int bands = 0)
        {
            this.Width = width;
            this.Height = height;

            this.Data = new float[this.Width * this.Height];
        }

        public Image3DStub(float[] data, int width, int height)
        {
            // Keeps the caller's array, so changes made through either reference show in both.
            this.Data = data;
            this.Width = width;
            this.Height = height;
        }

        public Image3DStub(float[][] data)
        {
            this.Data = Conversion.ToVector<float>(data);
            // Width is taken from row 0, so data needs at least one row.
            this.Width = data[0].Length;
            this.Height = data.Length;
        }

        public void Save(string filename)
        {
            float[][] output = mylib.Conversion.ToMatrix(this.Data, this.Height);
            ImageUtils.SaveToPngNormalize(output, filename);
        }
    }
}
