// Stand-in for Microsoft.Research.DynamicDataDisplay.DataSources: point sources built from sequences,
// each value mapped to x and/or y and to properties set on a point's marker.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        int Count { get; }

        /// <summary>Sets the coordinates of point <paramref name="index"/> that this source maps.</summary>
        void GetPoint(int index, ref Point point);

        /// <summary>Sets the mapped properties of point <paramref name="index"/> on <paramref name="target"/>.</summary>
        void ApplyMappings(int index, DependencyObject target);
    }

    public class EnumerableDataSource<T> : IPointDataSource
    {
        private readonly List<T> _data;
        private readonly Dictionary<DependencyProperty, Func<T, object>> _mappings = new Dictionary<DependencyProperty, Func<T, object>>();
        private Func<T, double> _xMapping;
        private Func<T, double> _yMapping;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            _data = data.ToList();
        }

        public int Count
        {
            get { return _data.Count; }
        }

        public void SetXMapping(Func<T, double> mapping)
        {
            _xMapping = mapping;
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            _yMapping = mapping;
        }

        public void AddMapping(DependencyProperty property, Func<T, object> mapping)
        {
            _mappings[property] = mapping;
        }

        public void GetPoint(int index, ref Point point)
        {
            if (_xMapping != null)
                point.X = _xMapping(_data[index]);
            if (_yMapping != null)
                point.Y = _yMapping(_data[index]);
        }

        public void ApplyMappings(int index, DependencyObject target)
        {
            foreach (var mapping in _mappings)
                target.SetValue(mapping.Key, mapping.Value(_data[index]));
        }
    }

    /// <summary>Joins sources point by point, e.g. one mapping x and one mapping y.</summary>
    public class CompositeDataSource : IPointDataSource
    {
        private readonly IPointDataSource[] _sources;

        public CompositeDataSource(params IPointDataSource[] sources)
        {
            _sources = sources;
        }

        public int Count
        {
            get { return _sources.Min(s => s.Count); }
        }

        public void GetPoint(int index, ref Point point)
        {
            foreach (var source in _sources)
                source.GetPoint(index, ref point);
        }

        public void ApplyMappings(int index, DependencyObject target)
        {
            foreach (var source in _sources)
                source.ApplyMappings(index, target);
        }
    }

    public static class DataSourceExtensions
    {
        public static EnumerableDataSource<T> AsXDataSource<T>(this IEnumerable<T> collection)
        {
            var source = new EnumerableDataSource<T>(collection);
            source.SetXMapping(x => Convert.ToDouble(x));
            return source;
        }

        public static EnumerableDataSource<T> AsYDataSource<T>(this IEnumerable<T> collection)
        {
            var source = new EnumerableDataSource<T>(collection);
            source.SetYMapping(y => Convert.ToDouble(y));
            return source;
        }
    }
}
