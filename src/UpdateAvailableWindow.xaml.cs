/*
 * Modal prompt that shows two versions side by side and reports the user's choice through
 * DialogResult: true for Install Update, false for Remind Me Tomorrow. The version properties
 * store their values only as TextBlock text and parse that text back on read. EnableCancelButton
 * lets the caller turn off the Remind Me Tomorrow button.
 */
using System;
using System.Windows;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    /// <summary>
    /// Interaction logic for UpdateAvailableWindow.xaml
    /// </summary>
    public partial class UpdateAvailableWindow : Window
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateAvailableWindow"/> class.
        /// </summary>
        public UpdateAvailableWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message
        {
            get
            {
                return introTextBlock.Text;
            }
            set
            {
                introTextBlock.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the new version.
        /// </summary>
        /// <value>
        /// The new version.
        /// </value>
        public Version NewVersion
        {
            get
            {
                // Parses the displayed text back into a Version; if the property was never set,
                // the text is empty and the Version constructor throws.
                return new Version(newVersionTextBlock.Text);
            }
            set
            {
                // value.ToString() throws on a null Version, so callers must pass a real version.
                newVersionTextBlock.Text = value.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the current version.
        /// </summary>
        /// <value>
        /// The current version.
        /// </value>
        public Version CurrentVersion
        {
            get
            {
                return new Version(currentVersionTextBlock.Text);
            }
            set
            {
                currentVersionTextBlock.Text = value.ToString();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable cancel button].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable cancel button]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableCancelButton
        {
            get
            {
                // Reads the state of the Remind Me Tomorrow button, which is named cancelButton in
                // XAML.
                return cancelButton.IsEnabled;
            }
            set
            {
                // With false, Install Update is the only button that can set a result; closing the
                // window from its title bar still makes ShowDialog return false.
                cancelButton.IsEnabled = value;
            }
        }

        /// <summary>
        /// Handles the Click event of the installUpdateButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void installUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult works only when the window was opened with ShowDialog, which
            // then returns true; on a window opened with Show it throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Handles the Click event of the remindMeTomorrowButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void remindMeTomorrowButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns false, the same result the caller gets when the window is closed
            // from its title bar.
            DialogResult = false;
            Close();
        }
    }
}
