using System.Windows.Controls;

namespace NewUI.Controls
{
    /// <summary>
    /// Should act as a ComboBox with separator line and IsEnabled property in items.
    /// </summary>
    public class CategorizedComboBox : ComboBox
    {
        /// <summary>
        /// Executes when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Only the base template handling runs here.
            base.OnApplyTemplate();
        }
    }
}
