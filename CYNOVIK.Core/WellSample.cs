/*
 * One imaging field in a well. It holds its Image2D objects laid out by channel, z and time, its
 * position, and tags keyed by name. The three-argument constructor sizes the image list, the
 * indexer maps (channel, z, t) to a flat index, and Dispose releases each loaded image.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CYNOVIK.Core
{
    /// <summary>
    /// The well sample object
    /// </summary>
    public class WellSample : IDisposable
    {
        public int ID { get; set; }

        [Required]
        public int NumChannels { get; set; }

        [Required]
        public int NumZStacks { get; set; }

        [Required]
        public int NumSequences { get; set; }

        public double PositionX { get; set; }

        public double PositionY { get; set; }

        [Required]
        public virtual System.Collections.Generic.IList<Image2D> Images { get; set; }

        /// <summary>
        /// Keyed by tag name, so AbstractPlugin.AddData with a name already present throws
        /// ArgumentException.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, Tag> Tags { get; set; }

        /// <summary>
        /// A call with no arguments picks this overload, which leaves Images null and all counts 0.
        /// </summary>
        public WellSample()
        {
            Tags = new System.Collections.Generic.Dictionary<string, Tag>();
        }

        public WellSample(int numChannels = 1, int numZStacks = 1, int numSequences = 1) : this()
        {
            NumChannels = numChannels;

            NumZStacks = numZStacks;

            NumSequences = numSequences;

            // A fixed-size array: its entries start null, and Add through IList throws
            // NotSupportedException.
            Images = new Image2D[numChannels * numZStacks * numSequences];
        }

        #region indexer

        /// <summary>
        /// Get scan with channelIndex, zIndex, and tIndex
        /// </summary>
        public Image2D this[int channel = 0, int zIndex = 0, int tIndex = 0]
        {
            get
            {
                // Time is the slowest index and channel the fastest. With 2 channels and 3 z
                // levels, channel 1, z 2, t 1 gives 1*3*2 + 2*2 + 1 = 11.
                return Images[tIndex * NumZStacks * NumChannels + zIndex * NumChannels + channel];
            }
            set
            {
                Images[tIndex * NumZStacks * NumChannels + zIndex * NumChannels + channel] = value;
            }
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Null entries are skipped. Disposed images load again through Loader when next read.
        /// </summary>
        public void Dispose()
        {
            if (Images == null)
                return;
            foreach (Image2D item in Images)
            {
                if (item != null)
                    item.Dispose();
            }
        }

        #endregion
    }
}
