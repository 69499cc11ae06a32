/*
 * Holds the per-segment FRET results together with the aligned segments and components and two
 * linear-fit coefficients. ToFile writes a header line followed by one line per entry of
 * FretResults, in list order, replacing any existing file.
 */
using System.Collections.Generic;
using System.IO;

namespace Datamodels
{
    public class FretAnalysisResult
    {
        public List<SegmentFretData> FretResults = new List<SegmentFretData>();
        public im3light.ConnectedComponentSet AlignedCcs;
        public float[][] AlignedSegments;
        public float LinearFitA { get; set; }
        public float LinearFitB { get; set; }

        public void ToFile(string path)
        {
            List<string> lines = new List<string>();
            lines.Add(SegmentFretData.Header());
            foreach (SegmentFretData fretData in FretResults)
            {
                lines.Add(fretData.ToString());
            }
            File.WriteAllLines(path, lines.ToArray());
        }
    }
}
