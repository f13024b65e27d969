/*
 * Shows a progress bar and task label that worker code can update from any thread, and keeps the
 * window open until the work is done. UpdateStatusText and Close(bool) move themselves onto the UI
 * thread with Dispatcher.Invoke, then change the controls and briefly pump the dispatcher so the
 * changes paint at once. The closeRequested flag is set only by the Close button or by
 * Close(true), and it is the only thing that lets Window_Closing allow a close. Every other close
 * attempt is cancelled. The Close button becomes usable only when progress reaches exactly 100.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// Stays false until the Close button is clicked or Close(true) runs, so the title-bar
        /// close and a plain Close() are cancelled until then.
        /// </summary>
        private bool closeRequested;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressWindow"/> class.
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the current task.
        /// </summary>
        public string CurrentTask
        {
            get
            {
                return (string)taskLabel.Content;
            }
            set
            {
                taskLabel.Content = value;
            }
        }

        /// <summary>
        /// Updates the status text.
        /// </summary>
        /// <param name="percentComplete">The percent complete.</param>
        /// <param name="currentTaskStatus">The current task status.</param>
        public void UpdateStatusText(int percentComplete, string currentTaskStatus)
        {
            // CheckAccess is false when the caller is on a worker thread; Invoke then re-runs this
            // same method synchronously on the UI thread with the same arguments, blocking the
            // caller until the controls are updated.
            if (!Dispatcher.CheckAccess())
            {
                UpdateStatusTextDelegate updatestatus = UpdateStatusText;
                Dispatcher.Invoke(updatestatus, new object[] { percentComplete, currentTaskStatus });
            }
            else
            {
                taskLabel.Content = currentTaskStatus;
                progressBar.Value = percentComplete;
                
                // Only an exact 100 enables the button; 99 or 101 leave it disabled.
                if (percentComplete == 100)
                    closeButton.IsEnabled = true;

                // Lets the label and bar repaint now, even if the UI thread goes straight back to
                // the work that reported this progress.
                DoEvents();
            }
        }

        /// <summary>
        /// Processes the pending dispatcher events.
        /// </summary>
        private static void DoEvents()
        {
            // Pushes a nested message loop and queues ExitFrame at Background priority, so
            // higher-priority pending work such as layout and rendering runs first; ExitFrame then
            // sets Continue to false, which ends PushFrame.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Exits the frame.
        /// </summary>
        /// <param name="frame">The frame to exit.</param>
        /// <returns></returns>
        private static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;

            return null;
        }

        #region Overrides of Window

        /// <summary>
        /// Close the window, optionally forcing the close besides.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        public void Close(bool force)
        {
            // Same thread handoff as in UpdateStatusText: from another thread the call is re-run
            // synchronously on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                CloseDelegate closeDelegate = Close;

                Dispatcher.Invoke(closeDelegate, new object[] { force });
            }
            else
            {
                // Without force, closeRequested keeps its current value, so Window_Closing cancels
                // this close unless the Close button was already clicked.
                if (force)
                {
                    closeRequested = true;
                }
                // Binds to the parameterless Window.Close, which raises Closing and so goes
                // through Window_Closing.
                Close();
            }
        }

        #endregion

        /// <summary>
        /// Handles the Closing event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling here keeps the window open for every close that did not set
            // closeRequested first.
            if (!closeRequested)
                e.Cancel = true;
        }

        /// <summary>
        /// Handles the Click event of the closeButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Must be set before Close so that Window_Closing lets this close through.
            closeRequested = true;
            Close();
        }

        /// <summary>
        /// Update the progress
        /// </summary>
        /// <param name="percentComplete">the current percentage complete</param>
        /// <param name="currentTaskStatus">the current task and status</param>
        private delegate void UpdateStatusTextDelegate(int percentComplete, string currentTaskStatus);
   
        /// <summary>
        /// Close the window, with force an option
        /// </summary>
        /// <param name="force">force the close</param>
        private delegate void CloseDelegate(bool force);
    }
}
