/*
 * Sizes itself to RollWidth and switches its template between the BluePrintPaper and PlainPaper
 * visual states according to a bool. Each property callback calls one private update, and
 * OnApplyTemplate runs both once so that values set before the template existed are applied.
 */
using System.Windows;
using System.Windows.Controls;

namespace NewUI.Controls.ConceptPreview
{
    /// <summary>
    /// Roll drawn in the concept preview.
    /// </summary>
    public class ConceptPreviewRoll : Control
    {
        public static readonly DependencyProperty RollWidthProperty =
            DependencyProperty.Register("RollWidth", typeof(double), typeof(ConceptPreviewRoll),
                new PropertyMetadata(0d, OnRollWidthChanged));

        /// <summary>
        /// Registered under the name BluePrintPaper, which matches the CLR property used by XAML
        /// and bindings, even though the field is called BluePrintProperty.
        /// </summary>
        public static readonly DependencyProperty BluePrintProperty =
            DependencyProperty.Register("BluePrintPaper", typeof(bool), typeof(ConceptPreviewRoll),
                new PropertyMetadata(false, OnChangePaperBluePrint));

        public ConceptPreviewRoll()
        {
            DefaultStyleKey = typeof(ConceptPreviewRoll);
        }

        public double RollWidth
        {
            get { return (double)GetValue(RollWidthProperty); }
            set { SetValue(RollWidthProperty, value); }
        }

        public bool BluePrintPaper
        {
            get { return (bool)GetValue(BluePrintProperty); }
            set { SetValue(BluePrintProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after the base call so that the new template's visual states exist when
            // GoToState is called.
            UpdateRollWidth();
            MoveToVisualState();
        }

        private static void OnRollWidthChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((ConceptPreviewRoll)dependencyObject).UpdateRollWidth();
        }

        private static void OnChangePaperBluePrint(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((ConceptPreviewRoll)dependencyObject).MoveToVisualState();
        }

        private void UpdateRollWidth()
        {
            // Sets a local Width, replacing any Width given to the control; RollWidth 0 gives
            // Width 0.
            Width = RollWidth;
        }

        private void MoveToVisualState()
        {
            // With useTransitions false the control jumps straight to the state. Both state names
            // must exist in the template's VisualStateGroups; otherwise GoToState returns false
            // and nothing changes.
            VisualStateManager.GoToState(this, BluePrintPaper ? "BluePrintPaper" : "PlainPaper", false);
        }
    }
}
