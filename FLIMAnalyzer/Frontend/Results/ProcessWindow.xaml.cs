/*
 * Runs segmentation, lifetime and FRET analysis on every loaded FRET data set in a background
 * thread, then opens a result window with one result per set. The worker changes UI elements only
 * through synchronous Dispatcher.Invoke calls, which select each data set before its three steps
 * run and update the status label and the progress bar. The single button starts the worker on its
 * first click and aborts it on any later click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Frontend.Results
{
	/// <summary>
	/// Interaction logic for ProcessWindow.xaml
	/// </summary>
	public partial class ProcessWindow : Window
	{
		/// <summary>
		/// This is set on the first click and never reset, because the window closes after either
		/// an abort or completion.
		/// </summary>
		private bool _processing;
		private MainControls _mainControls;
		/// <summary>
		/// Static, so it holds the thread most recently started by any instance.
		/// </summary>
		private static Thread TheThread;

		public ProcessWindow(MainControls mainControls)
		{
			InitializeComponent();
			_mainControls = mainControls;
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			if (!_processing)
			{
				_processing = true;
				button.Content = "Stop processing";
				startThread(this, _mainControls);
			}
			else
			{
				button.Content = "Stopping processing...";
				Thread.Sleep(2000);

				// After the abort the collected results are dropped and no result window opens.
				TheThread.Abort();
				MessageBox.Show("Processing aborted");
				Close();
				// This clears the wait cursor the worker set at start.
				Mouse.OverrideCursor = null;
			}
		}

		
		private static void startThread(ProcessWindow window, MainControls _mainControls)
		{
			TheThread = new Thread(() =>
			{
				// The list is used only by the worker until it is handed to the UI thread at the
				// end.
				var results = new List<Datamodels.FretAnalysisResult>();

				window.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					window.progressbar.Maximum = UIGlobalData.UI.CurrentLoadedFretCollectionData.Count();
					window.progressbar.Value = 0;
					Mouse.OverrideCursor = Cursors.Wait;
				}));
				
				// The count starts at 1, so after the first data set the bar reads 1 of Count.
				int i = 1;
				foreach (UIFretDataSet uifretset in UIGlobalData.UI.CurrentLoadedFretCollectionData)
				{
					window.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
																							{
																								// Because Invoke blocks, the selection is in place
																								// before runSegmentationProcess is called.
																								UIGlobalData.UI.SelectedFretDataSet = uifretset;
																								window.inprogress.Content = "RUNNING SEGMENTATION PROCESS";
																								// The nested empty Render-priority Invoke makes the
																								// new label text draw before the long step starts.
																								window.inprogress.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
																							}));

					_mainControls.runSegmentationProcess();


					window.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
																							{
																								window.inprogress.Content = "RUNNING LIFETIME PROCESS";
																								window.inprogress.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
																							}));
					
					_mainControls.runLifetimeProcess();

					window.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
																							{
																								window.inprogress.Content = "RUNNING FRET ANALYSIS PROCESS";
																								window.inprogress.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
																							}));
					
					results.Add(_mainControls.runAnalysisProcess());

					window.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
																							{
																								// i is captured and incremented on the UI thread;
																								// each Invoke finishes before the next loop pass.
																								window.progressbar.Value = i++;
																								window.inprogress.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
																							}));
					
				}

				window.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					new FretAnalysisResultWindow(results).Show();
					Mouse.OverrideCursor = null;
					window.Close();
				}));
			});
			
			TheThread.Start();
		}
	}
}
