/*
 * Draws a schematic preview of a job laid on a roll by moving and resizing named parts taken from
 * its control template. Property-changed callbacks and SizeChanged fan out to a shared set of
 * private Update methods, and each method recomputes one aspect: the cutter lines, the long-plot
 * flag, the corner markers and line items, the margin clipping rectangle, or the 180-degree
 * rotation. Each method that touches a template part either checks it for null or runs only after
 * such a check, so properties can change before OnApplyTemplate has run. Wherever both are called,
 * UpdateIsLongPlot runs before PositionElementsInCanvas because the latter branches on IsLongPlot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NewUI.Controls.ConceptPreview
{
    /// <summary>
    /// Shows a preview of how a job is laid out on the roll.
    /// </summary>
    [TemplatePart(Name = HorizontalLinesItemsControlPart, Type = typeof(ItemsControl))]
    [TemplatePart(Name = BottomRightViewboxPart, Type = typeof(Control))]
    [TemplatePart(Name = TopLeftViewboxPart, Type = typeof(Control))]
    [TemplatePart(Name = ClippingGridPart, Type = typeof(Grid))]
    [TemplatePart(Name = CutterLinePart, Type = typeof(Line))]
    [TemplatePart(Name = LeftVerticalCutterLinePart, Type = typeof(Line))]
    [TemplatePart(Name = RightVerticalCutterLinePart, Type = typeof(Line))]
    [TemplatePart(Name = TopClippingLinePart, Type = typeof(Line))]
    [TemplatePart(Name = MarginClippingAreaPart, Type = typeof(Rectangle))]
    public class ConceptPreviewControl : Control
    {
        #region Constants
        /// <summary>
        /// Names the template must give its parts. OnApplyTemplate fetches each with
        /// GetTemplateChild and a direct cast, so a part of the wrong type throws
        /// InvalidCastException, while a missing part leaves its field null.
        /// </summary>
        private const string BottomRightViewboxPart = "PART_BottomRightViewbox";
        private const string TopLeftViewboxPart = "PART_TopLeftViewbox";
        private const string HorizontalLinesItemsControlPart = "PART_HorizontalLinesItemsControl";
        private const string ClippingGridPart = "PART_ClippingGrid";
        private const string CutterLinePart = "PART_CutterLine";
        private const string LeftVerticalCutterLinePart = "PART_LeftVerticalCutterLine";
        private const string RightVerticalCutterLinePart = "PART_RightVerticalCutterLine";
        private const string TopClippingLinePart = "PART_TopClippingLine";
        private const string MarginClippingAreaPart = "PART_MarginClippingArea";
        private const double ConceptPreviewRollCircleWidth = 17d;
        #endregion

        #region Fields
        /// <summary>
        /// Template parts cached by OnApplyTemplate; each stays null until then, or for good if the
        /// template lacks that part.
        /// </summary>
        private Control m_bottomRightViewbox;
        private ItemsControl m_horizontalLinesItemsControl;
        private Line m_cutterLine;
        private Line m_topClippingLine;
        /// <summary>
        /// A struct held in a field rather than a property, so the assignments to LeftLine and
        /// RightLine write into this field itself and not into a copy.
        /// </summary>
        private VerticalCutterLine m_verticalCutterLine;
        private Rectangle m_clipContentsByMarginsClippingArea;
        private Control m_topLeftViewbox;
        #endregion

        #region Constructors

        public ConceptPreviewControl()
        {
            // Makes WPF look up the default style keyed by this type, which supplies the template
            // holding the PART_ elements.
            DefaultStyleKey = typeof(ConceptPreviewControl);
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// PageWidth and PageHeight share this callback, so a change to either one reruns marker
        /// and line placement and then the margin clip.
        /// </summary>
        public static readonly DependencyProperty PageWidthProperty =
            DependencyProperty.Register("PageWidth", typeof(double), typeof(ConceptPreviewControl),
                new PropertyMetadata(0d, OnPageWidthPropertyChanged));

        /// <summary>
        /// PageHeight also sets how many horizontal line items exist, one per 3 units of height.
        /// </summary>
        public static readonly DependencyProperty PageHeightProperty =
            DependencyProperty.Register("PageHeight", typeof(double), typeof(ConceptPreviewControl),
                new PropertyMetadata(0d, OnPageWidthPropertyChanged));

        /// <summary>
        /// Drives the cutter line heights, the long-plot test when the input is a roll, the shift
        /// of the corner markers in a long plot, and the clip rectangle height.
        /// </summary>
        public static readonly DependencyProperty FinalPageHeightProperty =
            DependencyProperty.Register("FinalPageHeight", typeof(double), typeof(ConceptPreviewControl),
                new PropertyMetadata(0d, OnFinalPageHeightChanged));

        /// <summary>
        /// Compared with RollWidth to decide whether the vertical cutter lines sit at the roll
        /// edges or at the page edges, and used as the clip width when it is the narrower of the
        /// two.
        /// </summary>
        public static readonly DependencyProperty FinalPageWidthProperty =
            DependencyProperty.Register("FinalPageWidth", typeof(double), typeof(ConceptPreviewControl),
                new PropertyMetadata(0d, OnFinalPageWidthChanged));

        public static readonly DependencyProperty IsRightLineEnabledProperty =
            DependencyProperty.Register("IsRightLineEnabled", typeof(double), typeof(ConceptPreviewControl),
                new PropertyMetadata(0d, OnIsRightLineEnabledChanged));

        public static readonly DependencyProperty IsLeftLineEnabledProperty =
            DependencyProperty.Register("IsLeftLineEnabled", typeof(double), typeof(ConceptPreviewControl),
                new PropertyMetadata(0d, OnIsLeftLineEnabledChanged));

        /// <summary>
        /// The horizontal cutter line shows only when both this and IsAnyOrRollInput are true;
        /// otherwise it is Hidden, which keeps its space in the layout.
        /// </summary>
        public static readonly DependencyProperty CutterOnProperty =
            DependencyProperty.Register("CutterOn", typeof(bool), typeof(ConceptPreviewControl),
                new PropertyMetadata(false, OnCutterOnChanged));

        /// <summary>
        /// Together with IsAnyOrRollInput this gates both vertical lines' visibility; while it is
        /// false, UpdateVerticalCutterWidth returns early and the lines keep their last X
        /// positions.
        /// </summary>
        public static readonly DependencyProperty VerticalCutterOnProperty =
            DependencyProperty.Register("VerticalCutterOn", typeof(bool), typeof(ConceptPreviewControl),
                new PropertyMetadata(false, OnVerticalCutterOnChanged));

        /// <summary>
        /// Switches several calculations between the final page size and the page size: the
        /// long-plot test, the clip rectangle size, whether the top clipping line moves, and the
        /// visibility of both cutters.
        /// </summary>
        public static readonly DependencyProperty IsAnyOrRollInputProperty =
            DependencyProperty.Register("IsAnyOrRollInput", typeof(bool), typeof(ConceptPreviewControl),
                new PropertyMetadata(false, OnIsAnyOrRollInputChanged));

        /// <summary>
        /// When true, the whole control renders turned 180 degrees about its centre; see
        /// SetRotateMatrix.
        /// </summary>
        public static readonly DependencyProperty IsConceptPreviewRotatedProperty =
            DependencyProperty.Register("IsConceptPreviewRotated", typeof(bool), typeof(ConceptPreviewControl),
                new PropertyMetadata(false, OnIsConceptPreviewRotatedChanged));

        /// <summary>
        /// RollWidth and RollHeight share OnRollWidthChanged, which recomputes the mirrored roll
        /// width, the vertical cutter positions, the top clipping line and the margin clip.
        /// </summary>
        public static readonly DependencyProperty RollWidthProperty =
            DependencyProperty.Register("RollWidth", typeof(double), typeof(ConceptPreviewControl),
                new PropertyMetadata(0d, OnRollWidthChanged));

        /// <summary>
        /// Kept equal to RollWidth by UpdateCompleteConceptPreviewRollWidth, so a value set from
        /// outside is overwritten on the next roll size change or template apply.
        /// </summary>
        public static readonly DependencyProperty CompleteConceptPreviewRollWidthProperty =
            DependencyProperty.Register("CompleteConceptPreviewRollWidth", typeof(double), typeof(ConceptPreviewControl),
                new PropertyMetadata(0d, OnCompleteConceptPreviewRollWidthChanged));

        /// <summary>
        /// Read only by UpdateClippingLinesPosition, as the Y of the top clipping line when the
        /// input is not a roll.
        /// </summary>
        public static readonly DependencyProperty RollHeightProperty =
            DependencyProperty.Register("RollHeight", typeof(double), typeof(ConceptPreviewControl),
                new PropertyMetadata(0d, OnRollWidthChanged));

        /// <summary>
        /// Computed by UpdateIsLongPlot rather than supplied; it has no change callback, so setting
        /// it triggers no layout by itself.
        /// </summary>
        public static readonly DependencyProperty IsLongPlotProperty =
            DependencyProperty.Register("IsLongPlot", typeof(bool), typeof(ConceptPreviewControl),
                new PropertyMetadata(false, null));

        /// <summary>
        /// Selects which page side the final height is scaled against and the direction in which
        /// the corner markers shift for a long plot.
        /// </summary>
        public static readonly DependencyProperty PageRotationProperty =
            DependencyProperty.Register("PageRotation", typeof(ENewUIPageRotation), typeof(ConceptPreviewControl),
                new PropertyMetadata(ENewUIPageRotation.ERotate0, OnPageRotationChanged));

        /// <summary>
        /// Only EMarginsClipContents shows the clipping rectangle; any other value collapses it.
        /// </summary>
        public static readonly DependencyProperty JobMarginsLayoutOptionsProperty =
            DependencyProperty.Register("JobMarginsLayoutOptions", typeof(ENewUIMarginsLayoutOptions), typeof(ConceptPreviewControl),
                new PropertyMetadata(ENewUIMarginsLayoutOptions.EMarginsStandard, OnMarginsLayoutChanged));

        /// <summary>
        /// Read only by UpdateVerticalCutterWidth and registered without a callback, so a new value
        /// takes effect the next time that method runs for some other reason.
        /// </summary>
        public static readonly DependencyProperty JobAlignmentProperty =
            DependencyProperty.Register("JobAlignment", typeof(HorizontalAlignment), typeof(ConceptPreviewControl),
                new PropertyMetadata(HorizontalAlignment.Left, null));

        #endregion

        #region Properties

        public double PageWidth
        {
            get { return (double)GetValue(PageWidthProperty); }
            set { SetValue(PageWidthProperty, value); }
        }

        public bool CutterOn
        {
            get { return (bool)GetValue(CutterOnProperty); }
            set { SetValue(CutterOnProperty, value); }
        }

        public bool VerticalCutterOn
        {
            get { return (bool)GetValue(VerticalCutterOnProperty); }
            set { SetValue(VerticalCutterOnProperty, value); }
        }

        public bool IsAnyOrRollInput
        {
            get { return (bool)GetValue(IsAnyOrRollInputProperty); }
            set { SetValue(IsAnyOrRollInputProperty, value); }
        }

        public bool IsConceptPreviewRotated
        {
            get { return (bool)GetValue(IsConceptPreviewRotatedProperty); }
            set { SetValue(IsConceptPreviewRotatedProperty, value); }
        }

        public double PageHeight
        {
            get { return (double)GetValue(PageHeightProperty); }
            set { SetValue(PageHeightProperty, value); }
        }

        public double FinalPageHeight
        {
            get { return (double)GetValue(FinalPageHeightProperty); }
            set { SetValue(FinalPageHeightProperty, value); }
        }

        public double FinalPageWidth
        {
            get { return (double)GetValue(FinalPageWidthProperty); }
            set { SetValue(FinalPageWidthProperty, value); }
        }

        public double IsRightLineEnabled
        {
            get { return (double)GetValue(IsRightLineEnabledProperty); }
            set { SetValue(IsRightLineEnabledProperty, value); }
        }

        public double IsLeftLineEnabled
        {
            get { return (double)GetValue(IsLeftLineEnabledProperty); }
            set { SetValue(IsLeftLineEnabledProperty, value); }
        }

        public double RollWidth
        {
            get { return (double)GetValue(RollWidthProperty); }
            set { SetValue(RollWidthProperty, value); }
        }

        public double CompleteConceptPreviewRollWidth
        {
            get { return (double)GetValue(CompleteConceptPreviewRollWidthProperty); }
            set { SetValue(CompleteConceptPreviewRollWidthProperty, value); }
        }

        public double RollHeight
        {
            get { return (double)GetValue(RollHeightProperty); }
            set { SetValue(RollHeightProperty, value); }
        }

        public ENewUIPageRotation PageRotation
        {
            get { return (ENewUIPageRotation)GetValue(PageRotationProperty); }
            set { SetValue(PageRotationProperty, value); }
        }

        public bool IsLongPlot
        {
            get { return (bool)GetValue(IsLongPlotProperty); }
            set { SetValue(IsLongPlotProperty, value); }
        }

        public ENewUIMarginsLayoutOptions JobMarginsLayoutOptions
        {
            get { return (ENewUIMarginsLayoutOptions)GetValue(JobMarginsLayoutOptionsProperty); }
            set { SetValue(JobMarginsLayoutOptionsProperty, value); }
        }

        public HorizontalAlignment JobAlignment
        {
            get { return (HorizontalAlignment)GetValue(JobAlignmentProperty); }
            set { SetValue(JobAlignmentProperty, value); }
        }

        #endregion

        #region Override

        /// <summary>Called when the template's tree is generated.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_topLeftViewbox = (Control)GetTemplateChild(TopLeftViewboxPart);
            m_bottomRightViewbox = (Control)GetTemplateChild(BottomRightViewboxPart);
            m_horizontalLinesItemsControl = (ItemsControl)GetTemplateChild(HorizontalLinesItemsControlPart);
            m_cutterLine = (Line)GetTemplateChild(CutterLinePart);
            // Assigned in place on the struct field. The height and width updates act only when
            // both lines are present; the visibility update handles each line on its own.
            m_verticalCutterLine.LeftLine = (Line)GetTemplateChild(LeftVerticalCutterLinePart);
            m_verticalCutterLine.RightLine = (Line)GetTemplateChild(RightVerticalCutterLinePart);
            m_topClippingLine = (Line)GetTemplateChild(TopClippingLinePart);
            m_clipContentsByMarginsClippingArea = (Rectangle)GetTemplateChild(MarginClippingAreaPart);

            // Size changes rerun the size-dependent updates, because the cutter heights, the
            // rotation centre and the long-plot offset all read ActualWidth or ActualHeight.
            SizeChanged += OnSizeChanged;

            // Callbacks that fired before the template existed found null parts, so the
            // part-dependent updates run once here; the rotation is not set here but by its own
            // callback and by SizeChanged.
            UpdateIsLongPlot();
            PositionElementsInCanvas();
            UpdateCutterHeight();
            UpdateCutterVisibility();
            UpdateVerticalCutterWidth();
            UpdateVerticalCutterHeight();
            UpdateVerticalCutterVisibility();
            UpdateCompleteConceptPreviewRollWidth();
            UpdateClippingLinesPosition();
            UpdateMarginsLayout();
        }

        #endregion

        #region Property changed callbacks

        private static void OnCutterOnChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((ConceptPreviewControl)dependencyObject).UpdateCutterVisibility();
        }

        private static void OnIsAnyOrRollInputChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // This flag feeds the cutter visibility, the long-plot test, the marker layout, the
            // top clipping line and the clip rectangle size, so each of them is redone.
            var control = (ConceptPreviewControl)dependencyObject;
            control.UpdateCutterVisibility();
            control.UpdateVerticalCutterVisibility();
            control.UpdateIsLongPlot();
            control.PositionElementsInCanvas();
            control.UpdateClippingLinesPosition();
            control.UpdateMarginsLayout();
        }

        private static void OnVerticalCutterOnChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((ConceptPreviewControl)dependencyObject).UpdateVerticalCutterVisibility();
        }

        private static void OnRollWidthChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Also fires for RollHeight; every roll-dependent piece is recomputed no matter which
            // of the two properties changed.
            var control = (ConceptPreviewControl)dependencyObject;
            control.UpdateCompleteConceptPreviewRollWidth();
            control.UpdateVerticalCutterWidth();
            control.UpdateClippingLinesPosition();
            control.UpdateMarginsLayout();
        }

        private static void OnCompleteConceptPreviewRollWidthChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnFinalPageHeightChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The cutter Y positions, the long-plot state, the marker offsets and the clip height
            // all derive from FinalPageHeight.
            var control = (ConceptPreviewControl)dependencyObject;
            control.UpdateCutterHeight();
            control.UpdateVerticalCutterHeight();
            control.UpdateIsLongPlot();
            control.PositionElementsInCanvas();
            control.UpdateMarginsLayout();
        }

        private static void OnPageRotationChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Rotation changes which page side the scale uses and the direction of the marker
            // shift; it does not touch the 180-degree render rotation, which
            // IsConceptPreviewRotated controls.
            var control = (ConceptPreviewControl)dependencyObject;
            control.UpdateIsLongPlot();
            control.PositionElementsInCanvas();
            control.UpdateMarginsLayout();
        }

        private static void OnMarginsLayoutChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((ConceptPreviewControl)dependencyObject).UpdateMarginsLayout();
        }

        private static void OnFinalPageWidthChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var control = (ConceptPreviewControl)dependencyObject;
            control.UpdateVerticalCutterWidth();
            control.UpdateMarginsLayout();
        }

        private static void OnIsLeftLineEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((ConceptPreviewControl)dependencyObject).UpdateVerticalCutterWidth();
        }

        private static void OnIsRightLineEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((ConceptPreviewControl)dependencyObject).UpdateVerticalCutterWidth();
        }

        private static void OnPageWidthPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((ConceptPreviewControl)dependencyObject).UpdatePageWidth();
        }

        private static void OnIsConceptPreviewRotatedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((ConceptPreviewControl)dependencyObject).SetRotateMatrix();
        }

        #endregion

        #region Layout

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCutterHeight();
            UpdateVerticalCutterHeight();
            UpdateVerticalCutterWidth();
            // The rotation is rebuilt here because its pivot is half the current ActualWidth and
            // ActualHeight; an old pivot would turn the preview about the wrong point.
            SetRotateMatrix();
            UpdateIsLongPlot();
            UpdateClippingLinesPosition();
            PositionElementsInCanvas();
            UpdateMarginsLayout();
        }

        /// <summary>
        /// Places the horizontal cutter 1 unit above the lower of the page bottom and the control
        /// bottom; e.g. FinalPageHeight 500 with ActualHeight 300 gives Y1 = Y2 = 299. Before the
        /// first layout ActualHeight is 0, giving -1 until SizeChanged recomputes it.
        /// </summary>
        private void UpdateCutterHeight()
        {
            if (m_cutterLine != null)
            {
                m_cutterLine.Y1 = Math.Min(FinalPageHeight, ActualHeight) - 1d;
                m_cutterLine.Y2 = m_cutterLine.Y1;
            }
        }

        private void UpdateVerticalCutterHeight()
        {
            if (m_verticalCutterLine.LeftLine != null && m_verticalCutterLine.RightLine != null)
            {
                double bottomOffset = 3d;
                m_verticalCutterLine.RightLine.Y2 = Math.Min(FinalPageHeight, ActualHeight - bottomOffset) + 4d;
                m_verticalCutterLine.LeftLine.Y2 = m_verticalCutterLine.RightLine.Y2;
            }
        }

        private void UpdateVerticalCutterWidth()
        {
            if (!VerticalCutterOn || m_verticalCutterLine.RightLine == null || m_verticalCutterLine.LeftLine == null)
            {
                return;
            }

            // A page at least as wide as the roll puts the lines just inside the roll edges, at 1
            // and RollWidth - 3; otherwise their X follows JobAlignment.
            if (FinalPageWidth >= RollWidth)
            {
                m_verticalCutterLine.RightLine.X1 = RollWidth - 3d;
                m_verticalCutterLine.RightLine.X2 = m_verticalCutterLine.RightLine.X1;
                m_verticalCutterLine.LeftLine.X1 = 1d;
                m_verticalCutterLine.LeftLine.X2 = m_verticalCutterLine.LeftLine.X1;
                return;
            }

            switch (JobAlignment)
            {
                case HorizontalAlignment.Center:
                    // Centre: the page edges around RollWidth / 2, each pulled in by 2 units;
                    // RollWidth 400 with FinalPageWidth 200 gives Left 102 and Right 298.
                    m_verticalCutterLine.LeftLine.X1 = RollWidth / 2d - FinalPageWidth / 2d + 2d;
                    m_verticalCutterLine.LeftLine.X2 = m_verticalCutterLine.LeftLine.X1;
                    m_verticalCutterLine.RightLine.X1 = RollWidth / 2d + FinalPageWidth / 2d - 2d;
                    m_verticalCutterLine.RightLine.X2 = m_verticalCutterLine.RightLine.X1;
                    break;

                case HorizontalAlignment.Right:
                    m_verticalCutterLine.LeftLine.X1 = RollWidth - FinalPageWidth;
                    m_verticalCutterLine.LeftLine.X2 = m_verticalCutterLine.LeftLine.X1;
                    m_verticalCutterLine.RightLine.X1 = RollWidth - 2d;
                    m_verticalCutterLine.RightLine.X2 = m_verticalCutterLine.RightLine.X1;
                    break;

                // Left, Stretch and any other value: the lines sit at 1 and at FinalPageWidth.
                default:
                    m_verticalCutterLine.LeftLine.X1 = 1d;
                    m_verticalCutterLine.LeftLine.X2 = m_verticalCutterLine.LeftLine.X1;
                    m_verticalCutterLine.RightLine.X1 = FinalPageWidth;
                    m_verticalCutterLine.RightLine.X2 = m_verticalCutterLine.RightLine.X1;
                    break;
            }
        }

        private void UpdateCutterVisibility()
        {
            if (m_cutterLine != null)
            {
                m_cutterLine.Visibility = CutterOn && IsAnyOrRollInput ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Visibility is set per line, but the height and width updates that follow need both
        /// lines. VerticalCutterOn also gates the width update, so switching it on is what moves
        /// the lines into place.
        /// </summary>
        private void UpdateVerticalCutterVisibility()
        {
            if (m_verticalCutterLine.LeftLine != null)
            {
                m_verticalCutterLine.LeftLine.Visibility = VerticalCutterOn && IsAnyOrRollInput ? Visibility.Visible : Visibility.Hidden;
            }

            if (m_verticalCutterLine.RightLine != null)
            {
                m_verticalCutterLine.RightLine.Visibility = VerticalCutterOn && IsAnyOrRollInput ? Visibility.Visible : Visibility.Hidden;
            }

            UpdateVerticalCutterHeight();
            UpdateVerticalCutterWidth();
        }

        /// <summary>
        /// The clip rectangle is sized only while visible; once collapsed it keeps its last Width
        /// and Height.
        /// </summary>
        private void UpdateMarginsLayout()
        {
            if (m_clipContentsByMarginsClippingArea == null)
            {
                return;
            }

            if (JobMarginsLayoutOptions == ENewUIMarginsLayoutOptions.EMarginsClipContents)
            {
                m_clipContentsByMarginsClippingArea.Visibility = Visibility.Visible;
                UpdateClipContentsByMargins();
            }
            else
            {
                m_clipContentsByMarginsClippingArea.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// MaxHeight defaults to positive infinity in WPF, so the result stays false unless a
        /// finite MaxHeight is set. With roll input FinalPageHeight is tested, otherwise
        /// PageHeight; e.g. MaxHeight 400 with FinalPageHeight 600 gives true.
        /// </summary>
        private void UpdateIsLongPlot()
        {
            IsLongPlot = IsAnyOrRollInput ? FinalPageHeight > MaxHeight : PageHeight > MaxHeight;
        }

        private void UpdateClippingLinesPosition()
        {
            // The top clipping line moves only when the input is not a roll; with roll input it
            // keeps its last Y.
            if (m_topClippingLine != null && !IsAnyOrRollInput)
            {
                m_topClippingLine.Y1 = RollHeight;
                m_topClippingLine.Y2 = m_topClippingLine.Y1;
            }
        }

        /// <summary>
        /// Reached only after UpdateMarginsLayout has checked that the rectangle exists. With roll
        /// input the width is RollWidth less half the stroke when the page covers the roll, else
        /// FinalPageWidth, and the height is capped at MaxHeight; e.g. RollWidth 400,
        /// StrokeThickness 2 and FinalPageWidth 450 give width 399. Without roll input the final
        /// page size is used with no cap.
        /// </summary>
        private void UpdateClipContentsByMargins()
        {
            if (IsAnyOrRollInput)
            {
                if (FinalPageWidth >= RollWidth)
                {
                    m_clipContentsByMarginsClippingArea.Width = RollWidth - m_clipContentsByMarginsClippingArea.StrokeThickness / 2d;
                }
                else
                {
                    m_clipContentsByMarginsClippingArea.Width = FinalPageWidth;
                }

                m_clipContentsByMarginsClippingArea.Height = FinalPageHeight > MaxHeight ? MaxHeight : FinalPageHeight;
                return;
            }

            m_clipContentsByMarginsClippingArea.Height = FinalPageHeight;
            m_clipContentsByMarginsClippingArea.Width = FinalPageWidth;
        }

        private void UpdatePageWidth()
        {
            // Marker and line placement reads PageWidth and PageHeight; the margin clip is then
            // refreshed.
            PositionElementsInCanvas();
            UpdateMarginsLayout();
        }

        /// <summary>
        /// Rotates 180 degrees about the current centre, so ActualWidth 200 with ActualHeight 100
        /// gives a pivot of (100, 50). Transform.Identity removes any earlier rotation.
        /// </summary>
        private void SetRotateMatrix()
        {
            if (IsConceptPreviewRotated)
            {
                RenderTransform = new RotateTransform(180d, ActualWidth / 2d, ActualHeight / 2d);
            }
            else
            {
                RenderTransform = Transform.Identity;
            }
        }

        /// <summary>
        /// Matches the item count of the lines control to PageHeight, sizes the two square corner
        /// markers to a third of the shorter page side, then pins the markers to the corners or,
        /// for a long plot, shifts them by the part of the final page that overflows the control.
        /// </summary>
        private void PositionElementsInCanvas()
        {
            if (m_horizontalLinesItemsControl == null || m_topLeftViewbox == null || m_bottomRightViewbox == null)
            {
                return;
            }

            double shortestSide = Math.Min(PageWidth, PageHeight);

            // One item per 3 units of page height, truncated: PageHeight 100 gives 100 / 3 = 33
            // items. Each item is a bare object, so what is drawn for it comes from the
            // ItemsControl's templates.
            int lineSpacing = 3;
            int lineCount = (int)PageHeight / lineSpacing;
            var items = m_horizontalLinesItemsControl.Items;
            // Trims from the end or appends until the count matches, so existing items are kept
            // rather than the collection being rebuilt. Editing Items directly throws
            // InvalidOperationException if ItemsSource is in use.
            if (items.Count > lineCount)
            {
                int itemsToRemove = items.Count - lineCount;
                for (int i = 0; i < itemsToRemove; i++)
                {
                    items.RemoveAt(items.Count - 1);
                }
            }
            else
            {
                int itemsToAdd = lineCount - items.Count;
                for (int i = 0; i < itemsToAdd; i++)
                {
                    items.Add(new object());
                }
            }

            // Truncated to whole units: PageWidth 200 with PageHeight 100 gives (int)(100 / 3) =
            // 33 for both markers' width and height.
            m_topLeftViewbox.Width = (int)(shortestSide / 3d);
            m_topLeftViewbox.Height = m_topLeftViewbox.Width;
            m_bottomRightViewbox.Width = (int)(shortestSide / 3d);
            m_bottomRightViewbox.Height = m_bottomRightViewbox.Width;

            // Not a long plot: the markers are pinned to the canvas's top-left and bottom-right
            // corners with no shift.
            if (!IsLongPlot)
            {
                Canvas.SetTop(m_topLeftViewbox, 0d);
                Canvas.SetLeft(m_topLeftViewbox, 0d);
                Canvas.SetBottom(m_bottomRightViewbox, 0d);
                Canvas.SetRight(m_bottomRightViewbox, 0d);
                return;
            }

            // The scale maps page units to final page units along the side that becomes the final
            // height, which is PageWidth when the rotation is 90 or 270. A zero page side makes
            // the scale infinite and so the offset 0.
            double scale;
            if (PageRotation == ENewUIPageRotation.ERotate90 || PageRotation == ENewUIPageRotation.ERotate270)
            {
                scale = FinalPageHeight / PageWidth;
            }
            else
            {
                scale = FinalPageHeight / PageHeight;
            }

            // How far the final page exceeds the control, converted back to page units;
            // FinalPageHeight 1200, ActualHeight 400 and PageHeight 600 give scale 2 and offset
            // 400.
            double offset = (FinalPageHeight - ActualHeight) / scale;

            // Both markers shift by the offset in the same direction: up for 0 and unlisted
            // values, down for 180, left for 90 and right for 270.
            switch (PageRotation)
            {
                case ENewUIPageRotation.ERotate90:
                    Canvas.SetTop(m_topLeftViewbox, 0d);
                    Canvas.SetLeft(m_topLeftViewbox, -offset);
                    Canvas.SetBottom(m_bottomRightViewbox, 0d);
                    Canvas.SetRight(m_bottomRightViewbox, offset);
                    break;

                case ENewUIPageRotation.ERotate180:
                    Canvas.SetTop(m_topLeftViewbox, offset);
                    Canvas.SetLeft(m_topLeftViewbox, 0d);
                    Canvas.SetBottom(m_bottomRightViewbox, -offset);
                    Canvas.SetRight(m_bottomRightViewbox, 0d);
                    break;

                case ENewUIPageRotation.ERotate270:
                    Canvas.SetTop(m_topLeftViewbox, 0d);
                    Canvas.SetLeft(m_topLeftViewbox, offset);
                    Canvas.SetBottom(m_bottomRightViewbox, 0d);
                    Canvas.SetRight(m_bottomRightViewbox, -offset);
                    break;

                default:
                    Canvas.SetTop(m_topLeftViewbox, -offset);
                    Canvas.SetLeft(m_topLeftViewbox, 0d);
                    Canvas.SetBottom(m_bottomRightViewbox, offset);
                    Canvas.SetRight(m_bottomRightViewbox, 0d);
                    break;
            }
        }

        /// <summary>
        /// Copies RollWidth; this runs on roll size changes and when the template is applied.
        /// </summary>
        private void UpdateCompleteConceptPreviewRollWidth()
        {
            CompleteConceptPreviewRollWidth = RollWidth;
        }

        #endregion

        /// <summary>
        /// Pairs the two vertical cutter lines so that their visibility, height and X positions are
        /// handled together; as a value type it must be changed through the m_verticalCutterLine
        /// field, never through a copy.
        /// </summary>
        private struct VerticalCutterLine
        {
            public Line LeftLine;
            public Line RightLine;
        }
    }
}
