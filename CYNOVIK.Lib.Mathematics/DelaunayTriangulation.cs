/*
 * Builds a Delaunay triangulation incrementally from integer vertices and draws it, or its Voronoi
 * dual, onto a Graphics surface or a float image. The constructor seeds the edges array with the
 * six half-edges of one enclosing triangle. Insert finds the triangle containing a new vertex by
 * walking across edges, splits it into three with six new half-edges, and calls organize to flip
 * edges recursively wherever the vertex across an edge falls inside its triangle's circumcircle.
 * From slot 6 on, half-edges are appended in twin pairs, so the readers step through them two at a
 * time. width and height track the largest x and stored y inserted and bound what the drawing
 * methods output.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace CYNOVIK.Lib.Mathematics {
    public class Delaunay2D {
        private const int INIT = 200;
        private static Pen pen1 = new Pen(Color.DarkGray, 1f);
        private static Pen pen2 = new Pen(Color.Red, 1f);
        /// <summary>
        /// Every half-edge in insertion order. Slots 0 to 5 hold the enclosing triangle, and later
        /// twins sit in pairs (6,7), (8,9) and so on. count is the number of slots in use and
        /// capacity is the array length.
        /// </summary>
        private DelaunayEdge[] edges;
        private int count;
        private int capacity = INIT;
        /// <summary>
        /// Largest x and largest stored y among inserted vertices, both starting at 0.
        /// </summary>
        private int width;
        private int height;

        public Delaunay2D() {
            count = 0;
            edges = new DelaunayEdge[INIT];

            // Stored coordinates; getY returns them negated.
            DelaunayVertex a = new DelaunayVertex(0, -3000);
            DelaunayVertex b = new DelaunayVertex(3000, 2000);
            DelaunayVertex c = new DelaunayVertex(-2000, 2000);

            // Only ab, ca and bb are linked into a next cycle. Their twins bc, cc and aa keep null
            // next links, and isBbox makes organize stop at all six.
            DelaunayEdge ab = new DelaunayEdge(c, null, null);
            DelaunayEdge bc = new DelaunayEdge(a, null, null);
            DelaunayEdge ca = new DelaunayEdge(b, null, null);

            DelaunayEdge aa = new DelaunayEdge(c, null, null);
            DelaunayEdge bb = new DelaunayEdge(a, null, null);
            DelaunayEdge cc = new DelaunayEdge(b, null, null);

            ab.setNext(ca);
            ca.setNext(bb);
            bb.setNext(ab);
            ab.setTwin(bc);
            ca.setTwin(cc);
            bb.setTwin(aa);

            newEdge(ab);
            newEdge(bc);
            newEdge(ca);
            newEdge(aa);
            newEdge(bb);
            newEdge(cc);
                  
        }
      
        #region Delaunay

        /// <summary>
        /// Ignores a vertex whose coordinates already appear as the destination of some edge.
        /// Otherwise temp is a half-edge of the containing triangle, and the six new half-edges
        /// join v to that triangle's three corners.
        /// </summary>
        public void Insert(DelaunayVertex v) {
            if (alreadyExist(v))
                return;

            DelaunayEdge temp = inWhichTriangle(v);

            // The drawing bounds grow before the split; -getY is the stored y.
            width = Math.Max(width, v.getX());
            height = Math.Max(height, -v.getY());
            
            /* divide the triangle into three new ones by connecting the new
            *  vertex to the three other vertices
            *  the e.twin always points to the "previous" triangle (i.e. a -> b in this case)
            *
            *  v 
            *  /| 
            *  / | 
            *  / e|  c = e.twin.dest  
            *  /--+->-- 
            *  \ temp | 
            *  \ | 
            *  \ | 
            *  x 
            * 
            *  this gives
            *  
            *  /|\ 
            *  / | \ 
            *  / a| \ 
            *  x--+->v 
            *  \ v/ 
            *  \ / 
            *  \ 
            *  
            *  Six edges are needed for this, but two of them already exist
            */

            DelaunayEdge a = new DelaunayEdge(v, null, null), b = new DelaunayEdge(temp.getDest(), null, null); // the edge going from the vertex to the point
            DelaunayEdge c = new DelaunayEdge(v, null, null), d = new DelaunayEdge(temp.getNext().getDest(), null, null);
            DelaunayEdge e = new DelaunayEdge(v, null, null), f = new DelaunayEdge(temp.getTwin().getDest(), null, null);

            // a runs from temp's destination to v and f from v back to temp's origin. The new next
            // links make each of the three triangles a cycle of one old edge and two new ones:
            // (temp, a, f), (old next, c, b) and (old next-next, e, d).
            a.setNext(f);
            b.setNext(temp.getNext());
            c.setNext(b);
            d.setNext(temp.getNext().getNext());
            e.setNext(d);
            f.setNext(temp);

            // set the correct "next" pointers 
            temp.getNext().getNext().setNext(e);
            temp.getNext().setNext(c);
            temp.setNext(a);

            // create twins
            a.setTwin(b);
            c.setTwin(d);
            e.setTwin(f);

            // add them to the vector
            newEdge(a);
            newEdge(b);
            newEdge(c);
            newEdge(d);
            newEdge(e);
            newEdge(f);

            // organize the edges
            organize(f.getNext());
            organize(b.getNext());
            organize(d.getNext());
        }

        /// <summary>
        /// Walks from edges[0]. When t lies on the tested side of one of the current triangle's
        /// edges, the walk crosses into the neighbouring triangle through that edge's twin, and it
        /// returns the current edge once no test moves it.
        /// </summary>
        private DelaunayEdge inWhichTriangle(DelaunayVertex t) {
            /* Start from first edge and find out in which triangle we are */

            DelaunayEdge temp = edges[0]; /* temp is always the raw edge of the current triangle */

            while (true) {
                if (isOnLeft(t, temp.getDest(), temp.getTwin().getDest()))
                    temp = temp.getTwin();
                else if (isOnLeft(t, temp.getNext().getDest(), temp.getDest()))
                    temp = temp.getNext().getTwin();
                else if (isOnLeft(t, temp.getTwin().getDest(), temp.getNext().getDest()))
                    temp = temp.getNext().getNext().getTwin();
                else
                    return temp;
            }
        }

        /// <summary>
        /// Debug listing of every half-edge together with its next and twin, numbered from 1.
        /// </summary>
        public void output() {
            Console.WriteLine();
            for (int i = 0; i < count; i++) {
                DelaunayEdge e = edges[i];
                Console.WriteLine((i + 1) + " " + e + ", next " + e.getNext() + ", twin " + e.getTwin());
            }
        }

        public int getCount() {
            return count;
        }

        /// <summary>
        /// Valid indices run from 0 to getCount()-1, and slots 0 to 5 belong to the enclosing
        /// triangle.
        /// </summary>
        public DelaunayEdge getEdge(int i) {
            return edges[i];
        }

        /// <summary>
        /// Doubles capacity when the array is full and copies the used slots, so existing indices
        /// never move and appends take amortised constant time.
        /// </summary>
        private void newEdge(DelaunayEdge e) {
            if ((count >= capacity)) { // resize if needed
                capacity *= 2;
                DelaunayEdge[] tmp = new DelaunayEdge[capacity];
                for (int i = 0; i < count; i++)
                    tmp[i] = edges[i];
                edges = tmp;
            }

            // add the new edge, update count
            edges[count] = e;
            count++;
        }

        /// <summary>
        /// Sign of the orientation determinant of a, b and t in getX/getY coordinates, computed in
        /// integer arithmetic. A positive value puts t on one fixed side of the directed line from
        /// a to b; collinear points (zero) count as not on it.
        /// </summary>
        private bool isOnLeft(DelaunayVertex t, DelaunayVertex a, DelaunayVertex b) {
            return (a.getX() * (b.getY() - t.getY()) - a.getY() * (b.getX() - t.getX()) + (b.getX() * t.getY() - b.getY() * t.getX())) > 0;
        }

        /// <summary>
        /// If the vertex across e lies inside the circle through e's triangle, swap replaces e with
        /// the other diagonal, and the two edges now facing the new diagonal are checked in turn.
        /// Edges of the enclosing triangle are never flipped.
        /// </summary>
        private void organize(DelaunayEdge e) {
            if (isBbox(e))
                return;

            if (inCircle(e.getDest(), e.getNext().getDest(), e.getTwin().getDest(), e.getTwin().getNext().getDest())) {
                swap(e);
                organize(e.getNext().getNext());
                organize(e.getTwin().getNext());
            }
        }

        /// <summary>
        /// Compares by reference with slots 0 to 5, which newEdge never moves and swap never
        /// replaces.
        /// </summary>
        private bool isBbox(DelaunayEdge e) {
            for (int i = 0; i < 6; i++)
                if (e == edges[i])
                    return true;
            return false;
        }

        /// <summary>
        /// Circle determinant with p moved to the origin: each row is (dx, dy, dx*dx + dy*dy) for
        /// q, r and s relative to p. Returns true when it is negative; organize passes e's triangle
        /// as p, q and r, and the vertex across e as s.
        /// </summary>
        private bool inCircle(DelaunayVertex p, DelaunayVertex q, DelaunayVertex r, DelaunayVertex s) {
            double a, b, c;
            a = p.getX() - q.getX();
            b = p.getY() - q.getY();
            c = a * a + b * b;

            double e, f, g;
            e = p.getX() - r.getX();
            f = p.getY() - r.getY();
            g = e * e + f * f;

            double h, i, j;
            h = p.getX() - s.getX();
            i = p.getY() - s.getY();
            j = h * h + i * i;

            return c * (e * i - f * h) - g * (a * i - b * h) + j * (a * f - b * e) < 0;
        }

        /// <summary>
        /// Solves the two perpendicular-bisector equations for the circumcentre by Cramer's rule,
        /// working in stored y (hence -getY) so the result can go straight to the DelaunayVertex
        /// constructor. Coordinates are truncated to int, and collinear inputs give a zero
        /// determinant.
        /// </summary>
        private DelaunayVertex center(DelaunayVertex p, DelaunayVertex q, DelaunayVertex r) {
            // finding the circumcenter, using Cramer's rule

            double a = p.getX();
            double b = -p.getY();

            double c = q.getX();
            double d = -q.getY();

            double e = r.getX();
            double f = -r.getY();

            double aux1 = -0.5 * (a * a - c * c + b * b - d * d);
            double aux2 = (a - c);
            double aux3 = (b - d);

            double aux4 = -0.5 * (c * c - e * e + d * d - f * f);
            double aux5 = (c - e);
            double aux6 = (d - f);

            double determinant = aux2 * aux6 - aux5 * aux3;

            double x = -(aux1 * aux6 - aux4 * aux3) / determinant;
            double y = (aux1 * aux5 - aux4 * aux2) / determinant;

            DelaunayVertex cc = new DelaunayVertex((int)x, (int)y);

            return cc;
        }

        /*  this is  done by changing destinations:                         p
        *                                                                    o
        *   p                     p                                       /   o
        *  / \                  / | \                                   q /     o
        * /   \                /  |  \                                 o-------o
        * q-->--r              q  |  r     then to                      \       o
        *  \   /          =>    \ | /           and vice versa            o     o 
        *   \ /                  \|/                                       o   o
        *    s                    s                                         o o
        *                                                                     s 
        */


        void swap(DelaunayEdge e) {
            //set p and s
            e.setDest(e.getNext().getDest());
            // Both destinations change first, while the old next links still lead to the two
            // apexes: e ends at the apex of its own triangle and its twin at the apex of the
            // other.
            e.getTwin().setDest(e.getTwin().getNext().getDest());

            //set q and r
            e.getNext().getNext().setNext(e.getTwin().getNext());
            e.getTwin().getNext().getNext().setNext(e.getNext());

            e.setNext(e.getNext().getNext());
            e.getTwin().setNext(e.getTwin().getNext().getNext());

            // Closes each new triangle back onto e and onto its twin. No half-edge is created or
            // moved in edges; only dest and next change.
            e.getNext().getNext().setNext(e);
            e.getTwin().getNext().getNext().setNext(e.getTwin());
        }

        /// <summary>
        /// Linear scan over all half-edge destinations, including the corners of the enclosing
        /// triangle; an inserted vertex is the destination of several half-edges, so one match is
        /// enough.
        /// </summary>
        private bool alreadyExist(DelaunayVertex v) {
            for (int i = 0; i < count; i++) {
                if (edges[i].getDest().getX() == v.getX() && edges[i].getDest().getY() == v.getY())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Steps by 2 from slot 6 so each twin pair is drawn once. An edge is drawn only when both
        /// endpoints fall within 0..width and 0..height in stored coordinates, which leaves out
        /// edges that reach beyond that box.
        /// </summary>
        public void DrawDelaunay(Graphics offscreen) {
            for (int i = 6; i < count; i += 2) {
                //To skip not valid points (negative Y is converted to positive Y due to opencv)
                if (edges[i].getDest().getX() >= 0 && edges[i].getDest().getX() <= width &&
                    edges[i].getTwin().getDest().getX() >= 0 && edges[i].getTwin().getDest().getX() <= width &&
                    -edges[i].getDest().getY() >= 0 && -edges[i].getDest().getY() <= height &&
                    -edges[i].getTwin().getDest().getY() >= 0 && -edges[i].getTwin().getDest().getY() <= height) {

                    offscreen.DrawLine(pen1, edges[i].getDest().getX(), -edges[i].getDest().getY(), edges[i].getTwin().getDest().getX(), -edges[i].getTwin().getDest().getY());
                }
            }
        }

        /// <summary>
        /// Same filter as DrawDelaunay, returning one half-edge per twin pair; each can then be
        /// sampled with ComputeLine.
        /// </summary>
        public List<DelaunayEdge> getEdges() {
            List<DelaunayEdge> lines = new List<DelaunayEdge>();

            for (int i = 6; i < count; i += 2) {
                //To skip not valid points (negative Y is converted to positive Y due to opencv)
                if (edges[i].getDest().getX() >= 0 && edges[i].getDest().getX() <= width &&
                    edges[i].getTwin().getDest().getX() >= 0 && edges[i].getTwin().getDest().getX() <= width &&
                    -edges[i].getDest().getY() >= 0 && -edges[i].getDest().getY() <= height &&
                    -edges[i].getTwin().getDest().getY() >= 0 && -edges[i].getTwin().getDest().getY() <= height) {

                    lines.Add(edges[i]);
                }
            }

            return lines;
        }

        /// <summary>
        /// For each kept edge, joins the circumcentres of the triangles on its two sides, which
        /// gives the Voronoi edge dual to it. The bounds here are strict.
        /// </summary>
        public void DrawVoronoi(Graphics offscreen) {
            for (int i = 6; i < count; i += 2) {
                if (edges[i].getDest().getX() >= 0 && edges[i].getDest().getX() < width &&
                    edges[i].getTwin().getDest().getX() >= 0 && edges[i].getTwin().getDest().getX() < width &&
                    -edges[i].getDest().getY() >= 0 && -edges[i].getDest().getY() < height &&
                    -edges[i].getTwin().getDest().getY() >= 0 && -edges[i].getTwin().getDest().getY() < height) {

                    DelaunayVertex temp = center(edges[i].getDest(), edges[i].getTwin().getDest(), edges[i].getNext().getDest());
                    DelaunayVertex temp1 = center(edges[i].getDest(), edges[i].getTwin().getDest(), edges[i].getTwin().getNext().getDest());

                    offscreen.DrawLine(pen2, temp.getX(), -temp.getY(), temp1.getX(), -temp1.getY());
                }
            }
        }

        /// <summary>
        /// Raster form of DrawVoronoi. The width and height parameters hide the fields, so the
        /// filter uses the image size, and centres that IrregularVertex rejects are not drawn.
        /// </summary>
        public void DrawVoronoi(float[] image, int width, int height, int band, float value) {
            for (int i = 6; i < count; i += 2) {
                if (edges[i].getDest().getX() >= 0 && edges[i].getDest().getX() <= width &&
                    edges[i].getTwin().getDest().getX() >= 0 && edges[i].getTwin().getDest().getX() <= width &&
                    -edges[i].getDest().getY() >= 0 && -edges[i].getDest().getY() <= height &&
                    -edges[i].getTwin().getDest().getY() >= 0 && -edges[i].getTwin().getDest().getY() <= height) {

                    DelaunayVertex temp = center(edges[i].getDest(), edges[i].getTwin().getDest(), edges[i].getNext().getDest());
                    DelaunayVertex temp1 = center(edges[i].getDest(), edges[i].getTwin().getDest(), edges[i].getTwin().getNext().getDest());

                    if (!IrregularVertex(temp) && !IrregularVertex(temp1)) {
                        DrawLine(image, width, height, temp.getX(), -temp.getY(), temp1.getX(), -temp1.getY(), value);
                    }
                   
                }
            }
        }


        /// <summary>
        /// True when either coordinate's magnitude exceeds 1000000; nearly collinear triangles have
        /// circumcentres this far out, and the raster DrawVoronoi skips them.
        /// </summary>
        public bool IrregularVertex(DelaunayVertex v) {
            return 1000000 < v.getX() ||  v.getX() < -1000000 || 1000000 < v.getY() || v.getY() < -1000000;
        }

        /// <summary>
        /// Draws circles of radius size around both endpoints of each kept edge, so a vertex shared
        /// by several edges is drawn several times.
        /// </summary>
        public void DrawVertex(Graphics offscreen) {
            int size = 5;
            for (int i = 6; i < count; i += 2) {
                if (edges[i].getDest().getX() >= 0 && edges[i].getDest().getX() < width &&
                    edges[i].getTwin().getDest().getX() >= 0 && edges[i].getTwin().getDest().getX() < width &&
                    -edges[i].getDest().getY() >= 0 && -edges[i].getDest().getY() < height &&
                    -edges[i].getTwin().getDest().getY() >= 0 && -edges[i].getTwin().getDest().getY() < height) {
                    offscreen.DrawEllipse(pen2, edges[i].getDest().getX() - size, -edges[i].getDest().getY() - size, size * 2, size * 2);
                    offscreen.DrawEllipse(pen2, edges[i].getTwin().getDest().getX() - size, -edges[i].getTwin().getDest().getY() - size, size * 2, size * 2);
                }
            }
        }
        
        #region Bresenham's line algorithm
        /// <summary>
        /// Bresenham-style rasteriser into a row-major image. Vertical lines are filled directly
        /// with their y range clipped to the image, while other lines step along the longer axis as
        /// in DelaunayEdge.ComputeLine. Every pixel is bounds-checked, so lines partly outside the
        /// image are clipped.
        /// </summary>
        private void DrawLine(float[] image, int width, int height, int x0, int y0, int x1, int y1, float value) {
            if (Math.Abs(x1 - x0) < 0.0001) {
                //not drawing outside the image if it's vertical
                if (x0 < 0 || x0 >= width)
                    return;

                //Vertical line
                int y_min = (y0 >= y1) ? y1 : y0;
                int y_max = (y0 <= y1) ? y1 : y0;

                y_min = (0 <= y_min) ? y_min : 0; //starting from 0 in case that it's outside the image
                y_max = (y_max < height) ? y_max : height - 1; //ending in height in case that it's outside the image

                for (int line_y = y_min; line_y <= y_max; line_y++) {
                    image[(line_y * width) + x0] = value;
                }
                return;
            }

            float slope = ((float)(y1 - y0) / (float)(x1 - x0));
            bool steep = Math.Abs(slope) > 1;

            int temp;
            if (steep) {
                //Swap x and y
                temp = x0;
                x0 = y0;
                y0 = temp;

                temp = x1;
                x1 = y1;
                y1 = temp;

                slope = 1.0f / slope;
            }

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

            //Draw line
            for (int x = x0; x <= x1; ++x) {
                error = (error + error_unit);

                if (steep) {
                    // Coordinates are swapped in this branch, so y is the column and x is the row.
                    if (0 <= y && y < width && 0 <= x && x < height)
                        image[(x * width) + y] = value;                    
                }

                else {
                    if (0 <= x && x < width && 0 <= y && y < height)
                        image[(y * width) + x] = value;
                }

                if (error >= 0.5) {
                    y = y + ystep;
                    error = error - 1;
                }
                ++step;
            }
        }
        #endregion
        #endregion
    }
    
}
