using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NewUI.Controls
{
    /// <summary>
    /// A ComboBox that executes a command when its enabled state changes.
    /// </summary>
    public class UserMarginCombobox
        : ComboBox
    {
        public static readonly DependencyProperty ChangeListProperty =
            DependencyProperty.Register("ChangeList", typeof(ICommand), typeof(UserMarginCombobox), new PropertyMetadata(null));

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, and this flag keeps a
        /// single IsEnabledChanged subscription.
        /// </summary>
        private bool m_handlerAdded;

        public UserMarginCombobox()
        {
            Loaded += OnLoaded;
        }

        public ICommand ChangeList
        {
            get { return (ICommand)GetValue(ChangeListProperty); }
            set { SetValue(ChangeListProperty, value); }
        }

        /// <summary>
        /// OnLoaded event handler
        /// </summary>
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!m_handlerAdded)
            {
                IsEnabledChanged += this.ChangeEnabledEvent;
                m_handlerAdded = true;
            }
        }

        /// <summary>
        /// Executes the ChangeList command when the enabled state changes.
        /// </summary>
        private void ChangeEnabledEvent(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The command runs with a null parameter on both enabling and disabling, so it can't
            // tell which one happened.
            if (ChangeList != null && ChangeList.CanExecute(null))
            {
                ChangeList.Execute(null);
            }
        }
    }
}
