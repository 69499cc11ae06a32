/*
 * Holds the UI-wide state in one static instance: the list of loaded FRET data sets and the
 * currently selected set. Each setter stores the value, raises a plain Action event with it, then
 * raises PropertyChanged for binding, so subscribers of either kind hear about every assignment,
 * even one that repeats the old value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Frontend.Results;
using System.ComponentModel;
using Datamodels;
using System.Windows.Threading;

namespace Frontend {
  public abstract class AbstractViewModel : INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        // Copying the handler to a local keeps an unsubscribe on another thread from nulling it
        // between the check and the call.
        var h = PropertyChanged;
        if (h != null)
            h(this, new PropertyChangedEventArgs(propertyName));
    }
  }

  class UIGlobalData : AbstractViewModel {
    private List<UIFretDataSet> _CurrentLoadedFretCollectionData;
    private UIFretDataSet _SelectedFretDataSet;

    /// <summary>
    /// Starting with an empty lambda lets the setters invoke the event without a null check.
    /// </summary>
    public event Action<UIFretDataSet> SelectedFretDataSetChanged = p => { };

    public event Action<List<UIFretDataSet>> CurrentLoadedFretCollectionDataChanged = p => { };

    public static UIGlobalData UI = new UIGlobalData();

    public List<UIFretDataSet> CurrentLoadedFretCollectionData {
      get {
        return _CurrentLoadedFretCollectionData;
      }
      set {
        this._CurrentLoadedFretCollectionData = value;
        CurrentLoadedFretCollectionDataChanged(value);
        OnPropertyChanged("CurrentLoadedFretCollectionData");
      }
    }

    public UIFretDataSet SelectedFretDataSet {
      get {
        return this._SelectedFretDataSet;
      }
      set {
        this._SelectedFretDataSet = value;
        SelectedFretDataSetChanged(value);
        OnPropertyChanged("SelectedFretDataSet");
      }
    }

  }

}
