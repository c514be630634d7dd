using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NewUI.Controls
{
    /// <summary>
    /// Link button Print Preview.
    /// </summary>
    public class ButtonLinkPrintPreview : Button
    {
        /// <summary>
        /// ClickCommand
        /// </summary>
        private static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.RegisterAttached
            (
                nameof(ClickCommand),
                typeof(ICommand),
                typeof(ButtonLinkPrintPreview),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// UrlString
        /// </summary>
        private static readonly DependencyProperty UrlStringProperty =
            DependencyProperty.RegisterAttached
            (
                nameof(UrlString),
                typeof(string),
                typeof(ButtonLinkPrintPreview),
                new PropertyMetadata(string.Empty)
             );

        /// <summary>
        /// Initializes a new instance of the ButtonLinkPrintPreview class
        /// </summary>
        public ButtonLinkPrintPreview()
        {
            // The handler is attached once, for the control's whole lifetime.
            Click += OnClickLinkButton;
        }

        /// <summary>
        /// Gets or sets ClickCommand
        /// </summary>
        public ICommand ClickCommand
        {
            get => (ICommand)GetValue(ClickCommandProperty);
            set => SetValue(ClickCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets UrlString
        /// </summary>
        public string UrlString
        {
            get => (string)GetValue(UrlStringProperty);
            set => SetValue(UrlStringProperty, value);
        }

        private void OnClickLinkButton(object sender, RoutedEventArgs e)
        {
            // Navigation and the command are independent: either, both or neither may run, and the
            // URL opens first.
            if (!string.IsNullOrEmpty(UrlString))
            {
                Hyperlink_RequestNavigate_with_parameter(UrlString);
            }

            // Both CanExecute and Execute receive null, so a command needing a parameter gets
            // none.
            if (ClickCommand != null && ClickCommand.CanExecute(null))
            {
                ClickCommand.Execute(null);
            }
        }

        /// <summary>
        /// Click on hyperlink event.
        /// </summary>
        /// <param name="navigateUrl">Url to where we want to go.</param>
        private void Hyperlink_RequestNavigate_with_parameter(string navigateUrl)
        {
            // The URL is handed to the system through ProcessStartInfo.
            Process.Start(new ProcessStartInfo(navigateUrl));
        }
    }
}
