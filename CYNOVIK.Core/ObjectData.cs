/*
 * Segmented image objects, each a list of pixel points with a label and tags, plus a set that
 * collects such objects in order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CYNOVIK.Core
{
    [Serializable]
    public class SegmentedObject
    {
        public List<Point> Points = null;

        public ICollection<Tag> Tags { get; set; }

        public Point this[int i]
        {
            get { return Points[i]; }
        }

        /// <summary>
        /// Stays -1 when no label is given.
        /// </summary>
        public int Label = -1;

        public SegmentedObject()
        {
            Points = new List<Point>();
            Tags = new List<Tag>();
        }

        public SegmentedObject(int label)
            : this()
        {
            Label = label;
        }

        /// <summary>
        /// The list is stored as given, not copied, so the caller and this object share it.
        /// </summary>
        public SegmentedObject(int label, List<Point> pts)
        {
            Label = label;
            Points = pts;
            Tags = new List<Tag>();
        }

        public void Add(int x, int y)
        {
            Points.Add(new Point(x, y));
        }

        /// <summary>
        /// Linear scan over all points, so its cost grows with the object's size.
        /// </summary>
        public bool Contains(int x, int y)
        {
            foreach (Point pt in Points)
            {
                if (pt.X == x && pt.Y == y) return true;
            }
            return false;
        }
    }

    [Serializable]
    public class SegmentedObjectSet
    {
        public List<SegmentedObject> Components
            = new List<SegmentedObject>();

        public SegmentedObject this[int i]
        {
            get { return Components[i]; }
        }

        public void Add(int label, List<Point> pts)
        {
            // The parameterless constructor gives new Tags and Points lists, and Points is then
            // replaced by the given list.
            Components.Add(new SegmentedObject() { Label = label, Points = pts });
        }
    }
}
