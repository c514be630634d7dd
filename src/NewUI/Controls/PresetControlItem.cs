using System.Windows;
using System.Windows.Controls;

namespace NewUI.Controls
{
    public class PresetControlItem : UserControl
    {
        public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(string), typeof(PresetControlItem), new PropertyMetadata(null, OnSetID));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PresetControlItem), new PropertyMetadata(null, OnSetText));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(PresetControlItem), new PropertyMetadata(false, OnSetIsSelected));

        public string ID { get; set; }

        public string Text { get; set; }

        public bool IsSelected { get; set; }

        private static void OnSetID(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PresetControlItem).ID = e.NewValue as string;
        }

        private static void OnSetText(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PresetControlItem).Text = e.NewValue as string;
        }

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
