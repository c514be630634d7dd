/*
 * Control that only exposes OutputColor, registered with no change callback and read by none of
 * its own code; whatever it displays comes from the default style found through DefaultStyleKey,
 * and OnApplyTemplate adds nothing to the base.
 */
using System.Windows;
using System.Windows.Controls;

namespace NewUI.Controls.ConceptPreview
{
    /// <summary>
    /// Graph shown inside the concept preview, depending on the output color.
    /// </summary>
    public class ConceptPreviewGraph : Control
    {
        public static readonly DependencyProperty OutputColorProperty =
            DependencyProperty.Register("OutputColor", typeof(ENewUIOutputColor), typeof(ConceptPreviewGraph),
                new PropertyMetadata(ENewUIOutputColor.Color, null));

        public ConceptPreviewGraph()
        {
            DefaultStyleKey = typeof(ConceptPreviewGraph);
        }

        public ENewUIOutputColor OutputColor
        {
            get { return (ENewUIOutputColor)GetValue(OutputColorProperty); }
            set { SetValue(OutputColorProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
