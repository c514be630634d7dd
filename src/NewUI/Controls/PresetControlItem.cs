/*
 * Holds one preset entry, made of an ID, display Text and IsSelected, as a UserControl.
 * PresetControl reads the Text and IsSelected of its child items when it fills its combo box.
 */
using System.Windows;
using System.Windows.Controls;

namespace NewUI.Controls
{
    public class PresetControlItem : UserControl
    {
        /// <summary>
        /// Defaults are a null ID and Text and a false IsSelected. Each property has a change
        /// callback below.
        /// </summary>
        public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(string), typeof(PresetControlItem), new PropertyMetadata(null, OnSetID));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PresetControlItem), new PropertyMetadata(null, OnSetText));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(PresetControlItem), new PropertyMetadata(false, OnSetIsSelected));

        // SetCurrentValue: the callbacks below set these properties again, and must not replace a binding.
        public string ID
        {
            get { return (string)GetValue(IDProperty); }
            set { SetCurrentValue(IDProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetCurrentValue(TextProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetCurrentValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Each callback writes the new value back through the SetCurrentValue wrapper. Because the
        /// value is unchanged, WPF raises no second change, so the callback doesn't recurse.
        /// </summary>
        private static void OnSetID(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PresetControlItem).ID = e.NewValue as string;
        }

        private static void OnSetText(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PresetControlItem).Text = e.NewValue as string;
        }

        /// <summary>
        /// Only a non-null bool is written back, with the same no-recursion behaviour as the
        /// callbacks above.
        /// </summary>
        private static void OnSetIsSelected(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PresetControlItem control = d as PresetControlItem;
            bool? value = e.NewValue as bool?;
            if (value != null)
            {
                control.IsSelected = (bool)value;
            }
        }
    }
}
