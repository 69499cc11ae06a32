using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using mylib;
using im3light;

namespace Algorithms
{
  /// <summary>
  /// Stores objects and settings, that need to be reused over multiple steps of segmentation.
  /// </summary>
  public class SegmentationWorkset
  {
    /// <summary>
    /// Low limit for "area percentage" when segmentations in consecutive slices are connected (2D) into tree dimensional segmentation candidates.
    /// </summary>
    public float OverlapThr;

    /// <summary>
    /// Space dimensions of the data.
    /// </summary>
     public int Width, Height;

    /// <summary>
    /// Low limit on "area percentage" when forming slice segmentations.
    /// </summary>
    public float AreaLimit;

    /// <summary>
    /// Contains messages (strings) for the user.
    /// </summary>
    public List<string> Messages = new List<string>();

    /// <summary>
    /// Slice Segmentation results (as sets of connected components).
    /// </summary>
    public List<ConnectedComponentSet> CcsSlices = new List<ConnectedComponentSet>();

    /// <summary>
    /// Intermittent result of segmentation, containing connected 3D segments.
    /// </summary>
    public List<ConnectedComponent> Segms = new List<ConnectedComponent>();

    /// <summary>
    /// Builds a label image where background is 0 and segment i is labelled i + 1. Segments are
    /// applied in list order through OverlayNoOverlap. An empty Segms gives an all-zero image.
    /// </summary>
    public float[][] GetLabeledImage()
    {
      float[][] result = Matrix.Zeros(Width, Height);
      for (int i = 0; i < Segms.Count; i++)
      {
        float[][] img = ImageUtils.FromIndices(Segms[i].Indices, Width, Height, (float)(i + 1));
        result = ImageUtils.OverlayNoOverlap(result, img);
      }
      return result;
    }

  }
}
