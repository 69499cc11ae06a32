/*
 * Stores a grayscale image as one flat float array with its width and height. The path constructor
 * loads jagged rows through ImageUtils, and both filling constructors flatten them in initiate,
 * which takes height from the row count and width from the first row.
 */
namespace Datamodels
{
    public class ImageData
    {
        public float[] Data;
        public int Width;
        public int Height;

        public ImageData()
        {
            
        }

        public ImageData(string filepath)
        {
            var split = mylib.ImageUtils.LoadFromFileGrayscale(filepath);
            initiate(split);
           
        }

        public ImageData(float[][] data)
        {
            initiate(data);
        }

        void initiate(float[][] data)
        {
            Data = mylib.Conversion.ToVector<float>(data);
            Height = data.Length;
            Width = data[0].Length;
        }
    }
}
