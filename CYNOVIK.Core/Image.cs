/*
 * Grayscale float images stored as one row-major array, with Image2D adding lazy loading from a
 * file. Image holds the width, the height and the pixel buffer, and indexes it as [y, x]. Image2D
 * keeps channel, z, time, path and page. On the first read of Width, Height or Data it calls the
 * static Loader with the path and page, and caches the returned Image until Dispose drops it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CYNOVIK.Core
{

    /// <summary>
    /// The base class image object
    /// </summary>
    public class Image : IDisposable
    {
        public virtual int Width { get; private set; }
        public virtual int Height { get; private set; }

        public virtual float[] Data { get; set; }

        /// <summary>
        /// Leaves Width and Height at 0 and Data null.
        /// </summary>
        public Image()
        {

        }

        public Image(int width, int height)
        {
            Width = width;
            Height = height;
            // The buffer holds width * height zeros, one float per pixel.
            Data = new float[width * height];
        }

        public Image(int width, int height, float[] data)
        {
            Width = width;
            Height = height;
            // The array is cloned, so later changes to the caller's array do not reach this image.
            Data = (float[])data.Clone();
        }

        public void Dispose()
        {
            Data = null;
        }

        #region indexer

        /// <summary>
        /// Row-major access: in an image 10 wide, [2, 3] reads Data[2 * 10 + 3] = Data[23]. On an
        /// Image2D, Data and Width resolve to the loaded image.
        /// </summary>
        public float this[int y, int x]
        {
            get
            {
                return Data[y * Width + x];
            }
            set
            {
                Data[y * Width + x] = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// A set of 2 dimensional images + zstacks + sequences
    /// </summary>
    public class Image2D : Image, IDisposable
    {
        private Image _image;

        public int ID { get; set; }
        public int Channel { get; set; }
        public int ZIndex { get; set; }
        public int TIndex { get; set; }
        public string FilePath { get; set; }
        public int? PageNumber { get; set; }

        /// <summary>
        /// Must be assigned before any Image2D reads Width, Height or Data. If it is still null,
        /// that first read throws NullReferenceException.
        /// </summary>
        public static Func<string, int?, Image> Loader { get; set; }

        public virtual System.Collections.Generic.IList<Tag> Tags { get; private set; }

        /// <summary>
        /// The width of the image
        /// </summary>
        public override int Width
        {
            get
            {
                // Loads on first use. After Dispose, the next read loads the image again through
                // Loader.
                if (_image == null) _loadData();
                return _image.Width;
            }
        }

        /// <summary>
        /// The height of the image
        /// </summary>
        public override int Height
        {
            get
            {
                if (_image == null) _loadData();
                return _image.Height;
            }
        }

        /// <summary>
        /// The image data
        /// </summary>
        public override float[] Data
        {
            get
            {
                if (_image == null) _loadData();
                return _image.Data;
            }
        }

        public Image2D()
        {
            Tags = new List<Tag>();
        }

        public Image2D(string path, int? page = null, int channel = 0, int zindex = 0, int tindex = 0)
            : this()
        {
            FilePath = path;
            PageNumber = page;
            Channel = channel;
            ZIndex = zindex;
            TIndex = tindex;
        }

        // load this image into the memory
        private void _loadData()
        {
            _image = Loader(FilePath, PageNumber);
        }

        /// <summary>
        /// Because Image2D redeclares IDisposable, using blocks and IDisposable calls reach this
        /// method, while a call through an Image-typed reference runs the base Dispose instead.
        /// </summary>
        new public void Dispose()
        {
            if (_image != null)
            {
                _image.Dispose();
                _image = null;
            }
        }
    }
}
