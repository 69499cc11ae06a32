/*
 * Holds app-wide UI state in the static UI instance: the loaded FRET data sets, the selected set
 * and the manual labelling points. Setting either data property raises its own Action event and
 * then PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Datamodels;

namespace Frontend 
{
	internal class UIGlobalData : AbstractViewModel
	{
		public static UIGlobalData UI = new UIGlobalData();

		public UIGlobalData () {
		}

		public event Action<UIFretDataSet> SelectedFretDataSetChanged = (p => { });
		public event Action<List<UIFretDataSet>> CurrentLoadedFretCollectionDataChanged = (p => { });

		private List<UIFretDataSet> _CurrentLoadedFretCollectionData;
		public List<UIFretDataSet> CurrentLoadedFretCollectionData
		{
			get { return _CurrentLoadedFretCollectionData; }
			set {
				// The old sets are disposed before replacement, so callers must not keep using the
				// previous list after assigning a new one.
				if (_CurrentLoadedFretCollectionData != null) {
					foreach (var fretDataSet in _CurrentLoadedFretCollectionData)
					{
						fretDataSet.Dispose();
					}
				}
				_CurrentLoadedFretCollectionData = value;
				CurrentLoadedFretCollectionDataChanged(value);
				OnPropertyChanged("CurrentLoadedFretCollectionData");
			}
		}


		private UIFretDataSet _SelectedFretDataSet;
		public UIFretDataSet SelectedFretDataSet
		{
			get { return _SelectedFretDataSet; }
			set
			{
				_SelectedFretDataSet = value;
				SelectedFretDataSetChanged(value);
				OnPropertyChanged("SelectedFretDataSet");
			}
		}

		/// <summary>
		/// This flag is static, so every instance shares it even though the property is
		/// instance-level.
		/// </summary>
		private static bool _manualLabelling = false;
		public bool ManualLabelling
		{
			get { return _manualLabelling; }
			set
			{
				_manualLabelling = value;
				// Turning labelling off clears the collected points.
				if (!_manualLabelling)
				{
					_manualLabels.Clear();
				}
			}
		}

		private List<Point> _manualLabels = new List<Point>();
		public List<Point> ManualLabels
		{
			get { return _manualLabels; }
		}
	}
}
