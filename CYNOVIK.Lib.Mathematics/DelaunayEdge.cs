/*
 * Directed half-edge of the triangulation built in Delaunay2D. It stores its destination vertex,
 * the next half-edge around the same triangle, and its twin running the opposite way, whose
 * destination is this edge's origin. The geometry methods read both endpoints through the twin and
 * turn them into image coordinates by negating getY. ComputeLine samples an image along the edge
 * and stores the result in Values and Points.
 */
using System;
using System.Drawing;

namespace CYNOVIK.Lib.Mathematics {
    public class DelaunayEdge {
        
        private DelaunayVertex dest;    // destination vertex of this edge
        private DelaunayEdge next;     // ccw next edge
        private DelaunayEdge twin;     // same edge, but in opposite direction       
        private float[] values;
        private System.Drawing.Point[] points;

        public float[] Values {
            get { return values; }
        }
        public System.Drawing.Point[] Points {
            get { return points; }
        }

        public DelaunayEdge(DelaunayVertex v, DelaunayEdge n, DelaunayEdge t) {
            dest = v;
            next = n;
            twin = t;      
        }

        /// <summary>
        /// Copies the three links only; Values and Points of the copy start out null.
        /// </summary>
        public DelaunayEdge(DelaunayEdge e) {
            dest = e.dest;
            next = e.next;
            twin = e.twin;
        }

        public void  setDest(DelaunayVertex v) {
            dest = v;
        }

        public void setNext( DelaunayEdge e) {
            next = e;
        }

        /// <summary>
        /// Sets the link on both sides, so a.setTwin(b) also makes a the twin of b.
        /// </summary>
        public void  setTwin(DelaunayEdge e) {
            twin = e;
            e.twin = this;
        }

        public DelaunayEdge getNext() {
            return next;
        }

        public DelaunayEdge getTwin() {
            return twin;
        }

        public DelaunayVertex getDest() {
            return dest;
        }

        public string toString() {
            return ("<" + getDest() + ">");
        }

        /// <summary>
        /// Both endpoints are taken as (getX, -getY), which is the stored (x, y) of each
        /// DelaunayVertex.
        /// </summary>
        public float Length() {
            Point p0 = new Point(this.getDest().getX(), -this.getDest().getY());
            Point p1 = new Point(this.getTwin().getDest().getX(), -this.getTwin().getDest().getY());
            return (float)Math.Sqrt((double)((p0.X - p1.X) * (p0.X - p1.X) + (p0.Y - p1.Y) * (p0.Y - p1.Y)));
        }

        /// <summary>
        /// Returns 1 when both endpoints lie in rect, -1 when neither does and 0 when exactly one
        /// does. Rectangle.Contains counts the left and top edges as inside and the right and
        /// bottom edges as outside.
        /// </summary>
        public int Inside(Rectangle rect) {

            Point p0 = new Point(this.getDest().getX(), -this.getDest().getY());
            Point p1 = new Point(this.getTwin().getDest().getX(), -this.getTwin().getDest().getY());

            bool flag1 = rect.Contains(p0);
            bool flag2 = rect.Contains(p1);

            if (flag1) {
                if (flag2) {
                    return 1;
                }
            }
           
            if (!flag1 && !flag2) {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Walks the edge pixel by pixel with a Bresenham-style error term, recording each pixel in
        /// Points and the image value there in Values. image is indexed row-major as y*width + x
        /// with no bounds check. One sample is taken per step along the longer axis, so an edge
        /// from (0,0) to (5,2) yields 6 samples.
        /// </summary>
        public void ComputeLine(float[] image, int height, int width) {
            Point p0 = new Point(this.getDest().getX(), -this.getDest().getY());
            Point p1 = new Point(this.getTwin().getDest().getX(), -this.getTwin().getDest().getY());

            int x0 = p0.X;
            int x1 = p1.X;
            int y0 = p0.Y;
            int y1 = p1.Y;

            float slope = (float)(y1 - y0) / (float)(x1 - x0);
            bool steep = Math.Abs(slope) > 1;

            int temp;

            // Steep edges swap x and y so the loop always runs along the axis that changes most;
            // the sampling below swaps them back.
            if (steep) {
                //Swap x and y
                temp = x0;
                x0 = y0;
                y0 = temp;

                temp = x1;
                x1 = y1;
                y1 = temp;

                slope = 1f / slope;
            }

            // Orders the endpoints so the loop runs forward, so Points go from the smaller to the
            // larger major-axis coordinate rather than from origin to destination.
            if (x0 > x1) {
                temp = x1;
                x1 = x0;
                x0 = temp;

                temp = y1;
                y1 = y0;
                y0 = temp;
            }

            float error = 0;
            int y = y0;
            int ystep = (slope > 0) ? 1 : -1;
            float error_unit = Math.Abs(slope);
            int step = 0;

            values = new float[(x1 - x0) + 1];
            points = new Point[(x1 - x0) + 1];
            //Draw line
            for (int x = x0; x <= x1; ++x) {
                // Each step adds |slope|, and once the total reaches 0.5 the minor coordinate
                // moves after this sample. From (0,0) to (5,2), with slope 0.4, the samples are
                // (0,0), (1,0), (2,1), (3,1), (4,2) and (5,2).
                error = (error + error_unit);

                if (steep) {
                    points[step] = new Point(y, x);
                    values[step] =  image[(x * width) + y];
                }
                else {
                    points[step] = new Point(x, y);
                    values[step] = image[(y * width) + x];
                }

                if (error >= 0.5) {
                    y = y + ystep;
                    error = error - 1;
                }       
                ++step;
            }
        }        

    }    
}
