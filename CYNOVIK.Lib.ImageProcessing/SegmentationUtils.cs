/*
 * Measures, outlines and splits segmented objects. Per-segment intensity sums, means and sizes are
 * read straight from segment points. Splitting runs in stages: the surface points of a segment are
 * traced into a closed chain, and leftover surface points are grouped into extra chains. Points
 * where the outline bends inward are picked from a curvature measure. Such points are paired when
 * their direction vectors roughly oppose each other and the pair's midpoint lies inside the
 * segment. The segment is cut along the lines between the pairs and rebuilt into 8-connected
 * components. SplitSegmentsNonRound drives this for every segment that fails the circle test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

using CYNOVIK.Core;

using CYNOVIK.Lib.Mathematics;
using CYNOVIK.Lib.Mathematics.Geometry;
using CYNOVIK.Lib.Mathematics.Statistics;
using CYNOVIK.Lib.Mathematics.Morphology;
using CYNOVIK.Lib.Mathematics.Graph;
using Point = System.Drawing.Point;
using static mylib.Conversion;


namespace CYNOVIK.Lib.ImageProcessing
{
    namespace Segmentation
    {
        public class SegmentationUtils
        {
            /// <summary>
            /// Compute the average intensity inside each segment.
            /// </summary>
            public static float[] MeanIntensities(List<SegmentedObject> segms, float[] data, int width)
            {
                // Results follow the order of segms. LINQ Average throws on an empty sequence, so
                // each segment must have at least one value.
                float[] intens = new float[segms.Count];
                int c = 0;
                foreach (SegmentedObject s in segms)
                {
                    float[] vals = Matrix.GetValuesAt(data, width, s.Points);
                    intens[c] = vals.Average();
                    c++;
                }
                return intens;
            }

            /// <summary>
            /// Compute the sum of intensities inside each segment.
            /// </summary>
            public static float[] SumIntensities(List<SegmentedObject> segms, float[] data, int width)
            {
                // Same traversal as MeanIntensities, but an empty segment yields 0 rather than
                // throwing.
                float[] intens = new float[segms.Count];
                int c = 0;
                foreach (SegmentedObject s in segms)
                {
                    float[] vals = Matrix.GetValuesAt(data, width, s.Points);
                    intens[c] = vals.Sum();
                    c++;
                }
                return intens;
            }

            /// <summary>
            /// Volume in voxels = number of voxels in a segment.
            /// </summary>
            public static float[] VolumesInVoxels(List<SegmentedObject> segms)
            {
                float[] vols = new float[segms.Count];
                for (int i = 0; i < segms.Count; i++)
                {
                    // The size is the raw point count stored as a float, with no scaling to
                    // physical units.
                    vols[i] = segms[i].Points.Count;
                }
                return vols;
            }

            #region Auxiliary methods
            /// <summary>
            /// This method finds segmentation surface points, i.e. the points of the segmentation
            /// whose 4-neighbours are not all in the segmentation.
            /// </summary>
            /// <param name="points">Points of the segmentation.</param>
            /// <returns>segmentation surface points.</returns>
            public static List<int[]> FindSurfaceContour2D(List<Point> points)
            {
                // find maximum values of x and y coordinates
                int maxX = -1;
                // The grid spans from 0 to the largest coordinate rather than from the smallest,
                // so coordinates must be non-negative. An empty list leaves both maxima at -1 and
                // returns an empty result.
                int maxY = -1;
                foreach (Point pt in points)
                {
                 
                    if (pt.X > maxX)
                    {
                        maxX = pt.X;
                    }
                    if (pt.Y > maxY)
                    {
                        maxY = pt.Y;
                    }
                }

                // The grid is indexed [x][y], not [row][column].
                bool[][] im = new bool[maxX + 1][];
                int i, j;
                for (i = 0; i < maxX + 1; i++)
                {
                    im[i] = new bool[maxY + 1];
                    for (j = 0; j < maxY + 1; j++)
                    {
                        im[i][j] = false;
                    }
                }
                foreach (var p in points)
                {
                    im[p.X][p.Y] = true;
                }

                List<int[]> pts = new List<int[]>();

                for (i = 0; i < maxX + 1; i++)
                {
                    for (j = 0; j < maxY + 1; j++)
                    {
                        if (im[i][j])
                        {
                            int[] ptVals = new int[] { i, j };
                            // Points on the grid edge are counted as surface without a neighbour
                            // test; this also stops the lookups below from running off the grid.
                            // Example: for a filled 3x3 square at 1..3, only (2,2) has all four
                            // neighbours set and is excluded.
                            if (i == 0 || i == maxX || j == 0 || j == maxY)
                            {
                                pts.Add(ptVals);
                            }
                            else
                            {
                                int neighbs = 0;
                                if (im[i - 1][j])
                                {
                                    neighbs++;
                                }
                                if (im[i + 1][j])
                                {
                                    neighbs++;
                                }
                                if (im[i][j - 1])
                                {
                                    neighbs++;
                                }
                                if (im[i][j + 1])
                                {
                                    neighbs++;
                                }
                                if (neighbs < 4)
                                {
                                    pts.Add(ptVals);
                                }
                            }
                        }
                    }
                }
                return pts;
            }

            #region Contour finding stuff
            /// <summary>
            /// Traces one closed outline with an 8-direction chain walk. The walk starts at the
            /// first set pixel in row-major order and tries directions in turn from each point. It
            /// ends on returning to the start or after more than eight failed tries. The result is
            /// in original coordinates, with the start point repeated at the end.
            /// </summary>
            public static List<int[]> FreemanContour(List<int[]> segmentSurface, int imgWidth, int imgHeight)
            {
                // With fewer than two surface points there is no outline to follow, and an empty
                // list is returned.
                if (segmentSurface.Count == 0 || segmentSurface.Count == 1)
                {
                    return new List<int[]>();
                }

                int neighb = 0;
                int direction = 0;
                int width = imgWidth;
                int height = imgHeight;
                int length = width * height;
                int[] initialPoint = new int[2];
                int[] currentPoint = new int[2];
                int[] dPoint = new int[2];
                int[] cPoint = new int[2];
                List<int> directions = new List<int>();
                List<int[]> contour = new List<int[]>();

                // find min coordinates
                int minX = int.MaxValue;
                int minY = int.MaxValue;
                foreach (int[] pt in segmentSurface)
                {
                    if (pt[0] < minX)
                    {
                        minX = pt[0];
                    }
                    if (pt[1] < minY)
                    {
                        minY = pt[1];
                    }
                }

                // create image
                float[] img = new float[width * height];
                for (int i = 0; i < length; i++)
                {
                    img[i] = 0;
                }
                for (int i = 0; i < segmentSurface.Count; i++)
                {
                    img[segmentSurface[i][0] - minX + (segmentSurface[i][1] - minY) * width] = 255.0f;
                }

                // Search for the starting point.
                initialPoint[0] = -1;
                initialPoint[1] = -1;
                // Scanning in memory order finds the lowest-y point first, and the leftmost among
                // those, so the trace always starts at the top-left of the shape.
                for (int i = 0; i < img.Length; i++)
                {
                    if (img[i] != 0)
                    {
                        initialPoint[0] = i % width;
                        initialPoint[1] = i / width;
                        break;
                    }
                }
                if (initialPoint[0] == -1 && initialPoint[1] == -1)
                {
                    return contour;
                }

                // Add the startpoint first.
                int[] startPt = new int[2] { initialPoint[0] + minX, initialPoint[1] + minY };
                contour.Add(startPt);

                currentPoint[0] = initialPoint[0];
                currentPoint[1] = initialPoint[1];
                dPoint[0] = 0;
                dPoint[1] = 0;
                while (true)
                {
                    // neighb counts the directions tried since the last move. Once more than eight
                    // have failed, the point has no further neighbour and the walk stops.
                    neighb++;
                    // Direction 0 is +x and 2 is +y; each step adds 1 to the index.
                    switch (direction % 8)
                    {
                        case 0:
                            dPoint[0] = 1;
                            dPoint[1] = 0;
                            break;

                        case 1:
                            dPoint[0] = 1;
                            dPoint[1] = 1;
                            break;

                        case 2:
                            dPoint[0] = 0;
                            dPoint[1] = 1;
                            break;

                        case 3:
                            dPoint[0] = -1;
                            dPoint[1] = 1;
                            break;

                        case 4:
                            dPoint[0] = -1;
                            dPoint[1] = 0;
                            break;

                        case 5:
                            dPoint[0] = -1;
                            dPoint[1] = -1;
                            break;

                        case 6:
                            dPoint[0] = 0;
                            dPoint[1] = -1;
                            break;

                        case 7:
                            dPoint[0] = 1;
                            dPoint[1] = -1;
                            break;

                    }

                    cPoint[0] = currentPoint[0] + dPoint[0]; //x
                    cPoint[1] = currentPoint[1] + dPoint[1]; //y

                    // If cPoint == startPoint then end algorithm.
                    if ((cPoint[0] == initialPoint[0] && cPoint[1] == initialPoint[1]) || neighb > 8)
                    {
                        directions.Add(directions[0]);
                        contour.Add(contour[0]);
                        return contour;
                    }

                    // A candidate is accepted only if it lies inside the image and on a surface
                    // pixel.
                    if (cPoint[0] >= 0 && cPoint[0] < width && cPoint[1] >= 0 && cPoint[1] < height && img[cPoint[0] + cPoint[1] * width] != 0)
                    {
                        int[] ptc = new int[2] { cPoint[0] + minX, cPoint[1] + minY };

                        directions.Add(direction);
                        contour.Add(ptc);

                        currentPoint[0] = cPoint[0];
                        currentPoint[1] = cPoint[1];

                        // Together with the +1 below, this makes the next search start six steps
                        // on from the direction just taken, two steps back from it. This lets the
                        // walk hug the boundary instead of cutting across it.
                        direction = (direction + 5) % 8;
                        neighb = 0;
                    }
                    direction = (direction + 1) % 8;
                }
            }

            /// <summary>
            /// The first list is always the Freeman trace. Further lists hold the surface points
            /// the trace missed, chained by adjacency.
            /// </summary>
            public static List<List<int[]>> FindContours(SegmentedObject cc, int imgWidth, int imgHeight)
            {
                List<List<int[]>> contours = new List<List<int[]>>();
                // 1. find surface points
                List<int[]> surfPts = FindSurfaceContour2D(cc.Points);
                // 2. find contours
                List<int[]> prCont = FreemanContour(surfPts, imgWidth, imgHeight);

                contours.Add(prCont);
                // Leftovers are looked for only when the trace has fewer entries than there are
                // surface points. The trace's repeated start point counts towards that total.
                if (prCont.Count < surfPts.Count)
                {
                    List<ConnectedChain> chains = new List<ConnectedChain>();

                    // few points left - must be restored chainwise
                    chains.Add(new ConnectedChain());
                    // Coordinates are integers, so an L1 distance below 1e-6 means the point is
                    // exactly on the traced contour.
                    float distThresh = 1e-06f;
                    foreach (int[] pt in surfPts)
                    {
                        bool onbd = false;
                        foreach (int[] cpt in prCont)
                        {
                            if (mylib.NumericUtils.DistanceL1(pt, cpt) < distThresh)
                            {
                                onbd = true;
                                break;
                            }
                        }
                        if (onbd) continue;

                        bool chainFound = false;
                        // A leftover point joins the first chain whose tail accepts it. The
                        // initial empty chain accepts the first leftover, and a point no chain
                        // accepts starts a new one.
                        foreach (ConnectedChain ch in chains)
                        {
                            if (ch.CanBeAttached(pt))
                            {
                                ch.Points.Add(pt);
                                chainFound = true;
                                break;
                            }
                        }
                        if (!chainFound)
                        {
                            ConnectedChain chain = new ConnectedChain();
                            chain.Points.Add(pt);
                            chains.Add(chain);
                        }
                    }

                    // Re-connect separated points into lines & cycles
                    {
                        bool compress = false;
                        // The passes repeat until none merges anything. Chain j is appended to
                        // chain i when its head, or its tail after reversal, fits i's tail, so the
                        // joined list stays in walking order. An emptied chain i accepts any later
                        // chain, because CanBeAttached is true for an empty list.
                        do
                        {
                            compress = false;
                            for (int i = 0; i < chains.Count; i++)
                            {
                                for (int j = i + 1; j < chains.Count; j++)
                                {
                                    // Head would index an empty list, so emptied chains are
                                    // skipped.
                                    if (chains[j].Points.Count == 0) continue;
                                    if (chains[i].CanBeAttached(chains[j].Head))
                                    {
                                        chains[i].Points.AddRange(chains[j].Points);
                                        chains[j].Points.Clear();
                                        compress = true;
                                    }
                                    else if (chains[i].CanBeAttached(chains[j].Tail))
                                    {
                                        chains[j].Points.Reverse();
                                        chains[i].Points.AddRange(chains[j].Points);
                                        chains[j].Points.Clear();
                                        compress = true;
                                    }
                                }
                            }
                        } while (compress);
                        // Chains emptied by merging are dropped; the rest become extra contours in
                        // their current order.
                        for (int i = 0; i < chains.Count; i++)
                        {
                            if (chains[i].Points.Count != 0)
                            {
                                contours.Add(chains[i].Points);
                            }
                        }
                    }
                }
                return contours;
            }

            /// <summary>
            /// A point list that is extended only at its tail. Head and Tail throw when the list is
            /// empty.
            /// </summary>
            public class ConnectedChain
            {
                public int[] Head
                {
                    get
                    {
                        return Points[0];
                    }
                }
                public int[] Tail
                {
                    get
                    {
                        return Points[Points.Count - 1];
                    }
                }
                public List<int[]> Points = new List<int[]>();

                /// <summary>
                /// Only the tail is compared. A point is accepted when the largest coordinate
                /// difference from the tail is exactly 1, which rejects a repeat of the tail point.
                /// </summary>
                public bool CanBeAttached(int[] pt)
                {
                    if (Points.Count == 0) return true;
                    int[] diff = Vector.Sub(Points[Points.Count - 1], pt);
                    diff = Vector.Abs(diff);
                    return Mathematics.Statistics.Basic.Max(diff) == 1;
                }
            }

            #endregion

            /// <summary>
            /// A concave contour point: x is its contour coordinate. DirectionVector points from
            /// the midpoint of the contour points on either side of it towards the point itself.
            /// Scale is the window size used, and ScaleResponses are the curvature responses behind
            /// the choice.
            /// </summary>
            public class ProminentPoint
            {
                public int[] x;
                public PointF DirectionVector;
                public int Scale;
                public float[] ScaleResponses;
            }

            public static List<ProminentPoint> FindConcavePointsDir(SegmentedObject cc, int imgWidth, int imgHeight, out List<List<int[]>> contours, bool diskWindow = true)
            {
                // The window size is 1% of the smaller image dimension but at least 7 pixels.
                // Contours shorter than that are ignored.
                float R_min_scale_factor = 0.01f;
                float gamma = 0.1f;
                float gamma_morph = 0.5f;
                float minR_scale_abs = 7.0f;

                float[][] segmData = Matrix.Zeros(imgWidth, imgHeight);
                Matrix.SetValuesAt(segmData, cc.Points, (float)cc.Label);

                // Example: a 500x400 mask gives 4, which is raised to 7.
                float minR = segmData[0].Length > segmData.Length ? segmData.Length * R_min_scale_factor : segmData[0].Length * R_min_scale_factor;
                minR = Math.Max(minR, minR_scale_abs);
                List<ProminentPoint> pts = new List<ProminentPoint>();
                contours = FindContours(cc, imgWidth, imgHeight);
                foreach (List<int[]> contour in contours)
                {
                    if (contour.Count < minR)
                    {
                        continue;
                    }

                    // Longer contours get a larger window, rounded to the nearest integer: a
                    // 1000-point contour gives max(7, 10) = 10.
                    int R = (int)(Math.Max(minR, contour.Count * R_min_scale_factor) + 0.5);
                    float[] curv = diskWindow ? ImageUtils.AreasRatioCurvatureCircle(contour, segmData, R) : ImageUtils.AreasRatioCurvature(contour, segmData, R);
                    // Subtracting 1 and negating turns the area ratio c into 1 - c, so the
                    // response is positive where the ratio is below 1.
                    curv = Vector.Add(curv, -1.0f);
                    Vector.NegateInplace(curv);
                    float[] localMax = Morphology1D.LocalMaximaCyclic(curv, gamma, (int)(R * gamma_morph));

                    // The contour is padded cyclically by R. extCntr[i] and extCntr[i + 2R] are
                    // then taken as the points R steps before and after contour[i].
                    int[][] extCntr = Vector.ToPseudoCyclicVector(contour.ToArray(), R);
                    for (int i = 0; i < curv.Length; i++)
                    {
                        // Only local maxima stronger than 0.6 become concave points.
                        if (localMax[i] > 0.6f)
                        {
                            ProminentPoint pt = new ProminentPoint();
                            pt.x = contour[i];

                            // find dir. vect
                            int[] sum = Vector.Add(extCntr[i], extCntr[i + R * 2]);
                            float[] dirvect = Vector.Mul(sum, (float)0.5);
                            PointF v = new PointF((float)contour[i][0] - dirvect[0], (float)contour[i][1] - dirvect[1]);
                            pt.DirectionVector = v;
                            pt.Scale = R;
                            pt.ScaleResponses = new float[] { localMax[i] };

                            pts.Add(pt);
                        }
                    }
                }
                return pts;
            }

            /// <summary>
            /// Multi-scale variant: curvature maxima are computed for every window from minR to
            /// maxR. For each contour point, the scale with the strongest response is kept.
            /// </summary>
            public static List<ProminentPoint> FindConcavePointsDir(SegmentedObject cc, int imgWidth, int imgHeight, out List<List<int[]>> contours,
                                                                    int minR, int maxR, bool diskWindow = true)
            {
                float gamma = 0.1f;
                float gamma_morph = 0.5f;

                float[][] segmData = Matrix.Zeros(imgWidth, imgHeight);
                Matrix.SetValuesAt<float>(segmData, cc.Points, (float)cc.Label);

                contours = FindContours(cc, imgWidth, imgHeight);
                List<ProminentPoint> pts = new List<ProminentPoint>();

                foreach (var contour in contours)
                {
                    List<float[]> curv = new List<float[]>();
                    for (int r = minR; r <= maxR; r++)
                    {
                        int R = r;
                        float[] curvR = diskWindow ? ImageUtils.AreasRatioCurvatureCircle(contour, segmData, R) : ImageUtils.AreasRatioCurvature(contour, segmData, R);
                        curvR = Vector.Add(curvR, -1.0f);
                        Vector.NegateInplace(curvR);
                        float[] localMaxR = Morphology1D.LocalMaximaCyclic(curvR, gamma, (int)(R * gamma_morph));
                        curv.Add(localMaxR);
                    }

                    // The padding is maxR here, so contour[i] sits at extCntr[i + maxR] for every
                    // scale.
                    int[][] extCntr = Vector.ToPseudoCyclicVector(contour.ToArray(), maxR);
                    for (int i = 0; i < contour.Count; i++)
                    {
                        float maxResp = curv[0][i];
                        int scale = minR;
                        float[] resps = new float[curv.Count];
                        resps[0] = curv[0][i];
                        int numZ = resps[0] == 0.0f ? 1 : 0;
                        for (int j = 1; j < curv.Count; j++)
                        {
                            resps[j] = curv[j][i];
                            // With <=, a tie moves the chosen scale to the larger window.
                            if (maxResp <= curv[j][i])
                            {
                                maxResp = curv[j][i];
                                scale = minR + j;
                            }
                            if (resps[j] == 0.0f) numZ++;
                        }
                        // Points are dropped when the best response is at most 0.6, or when at
                        // least half the scales gave no response. Example: with minR 5 and maxR 8
                        // there are 4 scales, so two zeros reject the point.
                        if (maxResp <= 0.6f || numZ >= resps.Length / 2) continue;

                        ProminentPoint pt = new ProminentPoint();
                        pt.x = contour[i];
                        int[] sum = Vector.Add(extCntr[i + maxR - scale], extCntr[i + maxR + scale]);
                        float[] dirvect = Vector.Mul(sum, (float)0.5);
                        PointF v = new PointF((float)contour[i][0] - dirvect[0], (float)contour[i][1] - dirvect[1]);

                        // IndexOf finds the smallest scale that reaches the maximum, while scale
                        // holds the largest. On a tie, the direction is averaged between the two.
                        int scaleI = minR + Array.IndexOf(resps, maxResp);
                        if(scaleI != scale)
                        {
                            int[] sum1 = Vector.Add(extCntr[i + maxR - scaleI], extCntr[i + maxR + scaleI]);
                            float[] dirvect1 = Vector.Mul(sum1, (float)0.5);
                            PointF v1 = new PointF((float)contour[i][0] - dirvect1[0], (float)contour[i][1] - dirvect1[1]);
                            v.X = 0.5f * (v.X + v1.X);
                            v.Y = 0.5f * (v.Y + v1.Y);
                        }
                        
                        pt.DirectionVector = v;
                        pt.Scale = scale;
                        pt.ScaleResponses = resps;

                        pts.Add(pt);
                    }
                }
                return pts;
            }
            #endregion

            /// <summary>
            /// Segments that pass the circle test with the given sensitivity are kept as they are.
            /// Every other segment is replaced by its pieces, or kept whole when SplitSegment finds
            /// nothing to cut.
            /// </summary>
            public static List<SegmentedObject> SplitSegmentsNonRound(List<SegmentedObject> segms, int imgWidth, int imgHeight, float sensitivity = 0.7f)
            {
                List<SegmentedObject> segmsF = new List<SegmentedObject>();

                foreach (SegmentedObject s in segms)
                {
                    if(MathUtility.IsCircle(s.Points, sensitivity))
                    {
                        segmsF.Add(s);
                        continue;
                    }
                    SegmentedObjectSet sp = SplitSegment(s, imgWidth, imgHeight);
                    if(sp == null)
                    {
                        segmsF.Add(s);
                    }
                    else
                    {
                        segmsF.AddRange(sp.Components);
                    }
                }
                return segmsF;
            }

            /// <summary>
            /// Returns null when no usable pair of concave points is found. Otherwise it returns
            /// the pieces after cutting, smoothing and size filtering. With verbose set it writes
            /// resps.log, markedsegmdirs.png and markedsegmars.png to the working directory.
            /// </summary>
            public static SegmentedObjectSet SplitSegment(SegmentedObject cc, int imgWidth, int imgHeight, int minValue = 0, int maxValue = int.MaxValue, bool verbose = false)
            {
                Bitmap bitmap = new Bitmap(imgWidth, imgHeight);

                List<List<int[]>> contours;
                List<ProminentPoint> cp = FindConcavePointsDir(cc, imgWidth, imgHeight, out contours, true);

                if (verbose)
                {
                    List<CircleMarker> markers = new List<CircleMarker>();
                    int rs = 2;
                    for (int i = 0; i < cp.Count; i++)
                    {
                        markers.Add(new CircleMarker(cp[i].x[0], cp[i].x[1], rs));
                    }
                    float[] segmData = Vector.Zeros(imgWidth * imgHeight);
                    Matrix.SetValuesAt<float>(segmData, imgWidth, cc.Points, (float)cc.Label);
                    Vector.MulInplace(segmData, 255.0f);
                    bitmap = (Bitmap)ImageUtils.ToBitmap(segmData, imgHeight);
                    bitmap = ImageUtils.SetMarkers(bitmap, markers, rs + 1);

                    List<string> outs = new List<string>();
                    foreach (ProminentPoint p in cp)
                    {
                        outs.Add(mylib.StringUtils.ToString(p.ScaleResponses, "\t"));
                    }
                    File.WriteAllLines("resps.log", outs.ToArray());
                }
                int maxSideSize = Math.Max(imgHeight, imgWidth);

                // Pairs are formed from opposing directions first, then kept only if the point
                // halfway between them lies inside the segment.
                List<ProminentPoint[]> pairs = FindPairsByOrientation(cp, (float)maxSideSize * 0.15f);
                pairs = FilterPairsByMidPoint(pairs, cc);

                List<Line> markerLines = new List<Line>();
                foreach (ProminentPoint[] pair in pairs)
                {
                    markerLines.Add(new Line(pair[0].x[0], pair[0].x[1], pair[1].x[0], pair[1].x[1], 2.0f));
                }

                if (verbose)
                {
                    Bitmap bl = ImageUtils.SetLineMarkers(bitmap, markerLines, 2.0f);
                    bl.Save("markedsegmdirs.png");
                    var dirs = new List<PointF>();
                    var pts = new List<int[]>();
                    foreach (var p in cp)
                    {
                        dirs.Add(p.DirectionVector);
                        pts.Add(p.x);
                    }
                    Bitmap marked = ImageUtils.SetArrowMarkers(bitmap, pts, dirs, 2.0f);
                    marked.Save("markedsegmars.png");
                }
                if (pairs.Count > 0)
                {
                    // The label mask is cut along the pair lines, and the pieces are painted back
                    // with their new labels before smoothing.
                    SegmentedObjectSet splitSegms = SplitSegment(cc, imgWidth, imgHeight, pairs);

                    // reconstruct segments
                    float[][] cd = Matrix.Zeros(imgWidth, imgHeight);
                    foreach (SegmentedObject s in splitSegms.Components)
                    {
                        Matrix.SetValuesAt(cd, s.Points, (float)s.Label);
                    }
                    // The opening radius grows with width: 1 pixel up to 200 pixels wide,
                    // otherwise 0.5% of the width, for example 3 for a width of 600.
                    int r = imgWidth > 200 ? (int)(imgWidth * 0.005f) : 1;
                    float[] res = cd.ToVector();

                    res = Morphology2D.OpeningCircle(res, cd[0].Length, cd.Length, r);
                    // Components are rebuilt after the opening because it can remove thin bridges
                    // and tiny fragments. Pieces outside minValue..maxValue are then filtered out.
                    splitSegms = SegmentedObjectMaker.Make(res, cd.Length, Connectivity2D.NEIGH_8);
                    splitSegms = SegmentedObjectUtils.FilterBySize(splitSegms, minValue, maxValue);
                    return splitSegms;
                }
                else
                {
                    return null;
                }
            }

            public static SegmentedObjectSet SplitSegment(SegmentedObject cc, int imgWidth, int imgHeight,
                                                          List<ProminentPoint[]> pairs)
            {
                // The mask holds the segment label on its points and 0 elsewhere, indexed [y][x]
                // as the cut below uses it.
                float[][] cmask = Matrix.FromValuesAtPoints(imgWidth, imgHeight, cc.Points, (float)cc.Label);

                foreach (ProminentPoint[] pair in pairs)
                {
                    Point p1 = new Point(pair[0].x[0], pair[0].x[1]);
                    Point p2 = new Point(pair[1].x[0], pair[1].x[1]);

                    List<int[]> pp = MathUtility.GetLinePointCoordinates(p1, p2);
                    // Every pixel on the line between the two points is cleared, whether or not it
                    // lies inside the segment.
                    foreach (int[] ptt in pp)
                    {
                        int x = ptt[0];
                        int y = ptt[1];
                        cmask[y][x] = 0.0f;
                    }
                }

                //creating new segms
                float[] newSegms = cmask.ToVector();
                SegmentedObjectSet splitSegms = SegmentedObjectMaker.Make(newSegms, imgHeight, Connectivity2D.NEIGH_8);
                return splitSegms;
            }

            /// <summary>
            /// Each unordered pair is tested once, and a point may end up in several pairs. The
            /// threshold -√2/2 is the cosine of 135°, so directions must be at least that far
            /// apart.
            /// </summary>
            public static List<ProminentPoint[]> FindPairsByOrientation(List<ProminentPoint> pts, float maxDist)
            {
                float angleTreshold = (float)(-Math.Sqrt(2) / 2.0f);
                float[] lengths = new float[pts.Count];
                float[] lengthsInv = new float[pts.Count];
                for (int i = 0; i < pts.Count; i++)
                {
                    lengths[i] = (float)Math.Sqrt(pts[i].DirectionVector.X * pts[i].DirectionVector.X + pts[i].DirectionVector.Y * pts[i].DirectionVector.Y);
                    lengthsInv[i] = 1.0f / lengths[i];
                }

                List<ProminentPoint[]> dirPairs = new List<ProminentPoint[]>();
                for (int i = 0; i < pts.Count; i++)
                {
                    ProminentPoint p = pts[i];

                    for (int j = i + 1; j < pts.Count; j++)
                    {
                        ProminentPoint r = pts[j];
                        float meas = p.DirectionVector.X * r.DirectionVector.X + p.DirectionVector.Y * r.DirectionVector.Y;
                        // A positive dot product already means an angle under 90°, so those pairs
                        // are dropped before normalising.
                        if (meas > 0.0f) continue;
                        meas *= lengthsInv[i] * lengthsInv[j];
                        if (meas <= angleTreshold) //filtering
                        {
                            float dist = mylib.NumericUtils.EuclidianDistance(p.x, r.x);
                            // The distance is judged against the two direction lengths. Example:
                            // with lengths 3 and 4, pairs up to 7 apart are accepted directly,
                            // pairs from 7 to 21 apart must also point at each other, and pairs
                            // further apart are dropped.
                            if (dist > 3.0f * (lengths[i] + lengths[j]))
                            {
                                continue;
                            }
                            else if (dist > lengths[i] + lengths[j])
                            {
                                int[] diff = Vector.Sub(r.x, p.x);
                                float[] v = diff.ToFloats();
                                float distInvPrim = 1.0f / mylib.NumericUtils.L2norm(v);

                                // Each direction must lie within 45° of the line towards the other
                                // point: p's against p→r, and r's against r→p.
                                float meas1 = (v[0] * p.DirectionVector.X + v[1] * p.DirectionVector.Y) * lengthsInv[i] * distInvPrim;
                                if (meas1 < -angleTreshold) continue;
                                float meas2 = (-v[0] * r.DirectionVector.X - v[1] * r.DirectionVector.Y) * lengthsInv[j] * distInvPrim;
                                if (meas2 < -angleTreshold) continue;
                            }


                            //path test unnecessary

                            ProminentPoint[] vp = new ProminentPoint[2];
                            vp[0] = p;
                            vp[1] = r;
                            dirPairs.Add(vp);
                        }
                    }
                }
                return dirPairs;
            }

            public static List<ProminentPoint[]> FilterPairsByMidPoint(List<ProminentPoint[]> pairs, SegmentedObject cc)
            {
                List<ProminentPoint[]> outPairs = new List<ProminentPoint[]>();
                foreach (var pair in pairs)
                {
                    int[] sum = Vector.Add(pair[0].x, pair[1].x);
                    float[] midpt = Vector.Mul(sum, 0.5f);
                    // The midpoint is truncated to integer coordinates before the membership test.
                    if (cc.Contains((int)midpt[0], (int)midpt[1]))
                    {
                        outPairs.Add(pair);
                    }
                }
                return outPairs;
            }
        }
    }
}
