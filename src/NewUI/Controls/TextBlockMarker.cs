/*
 * Shows a TextBlock's text with the first match of TextToMark in extra-bold, by rebuilding its
 * Inlines. The rebuild runs from the TargetUpdated event, which WPF raises only for bindings on
 * this element that set NotifyOnTargetUpdated. Setting TextToMark or IsCaseSensitive directly
 * therefore doesn't refresh the marking.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace NewUI.Controls
{
    public class TextBlockMarker
        : TextBlock
	{
        /// <summary>
        /// Null by default. A null or empty value marks nothing.
        /// </summary>
        public static readonly DependencyProperty TextToMarkProperty =
            DependencyProperty.Register("TextToMark", typeof(string), typeof(TextBlockMarker));
        public static readonly DependencyProperty IsCaseSensitiveProperty =
            DependencyProperty.Register("IsCaseSensitive", typeof(bool), typeof(TextBlockMarker), new PropertyMetadata(false));

        /// <summary>
        /// Constructor.
        /// </summary>
        public TextBlockMarker()
        {
            this.TargetUpdated += this.OnTargetUpdated;
        }
        /// <summary>
        /// Destructor.
        /// </summary>
        ~TextBlockMarker()
        {
            this.TargetUpdated -= this.OnTargetUpdated;
        }

        /// <summary>
        /// Text to find.
        /// </summary>
        public string TextToMark
        {
            get { return (string)this.GetValue(TextToMarkProperty); }
            set { this.SetValue(TextToMarkProperty, value); }
        }
        /// <summary>
        /// If the search is case sensitive.
        /// </summary>
        public bool IsCaseSensitive
        {
            get { return (bool)this.GetValue(IsCaseSensitiveProperty); }
            set { this.SetValue(IsCaseSensitiveProperty, value); }
        }

        /// <summary>
        /// Search in the Text of the text block for TextToMark and make it bold.
        /// </summary>
        protected void UpdateText()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                // The text is read into a local before Inlines.Clear, because clearing the Inlines
                // empties the TextBlock's Text.
                string text = Text;
                StringComparison comparisonRule = (IsCaseSensitive) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                Inlines.Clear();
                if (!string.IsNullOrEmpty(TextToMark))
                {
                    int positionFirstOccurence = text.IndexOf(TextToMark, comparisonRule);
                    if (positionFirstOccurence > -1)
                    {
                        // Example: with Text "Preset Alpha" and TextToMark "alp" searched
                        // case-insensitively, the match starts at 7. The runs are "Preset ", a
                        // bold "Alp" and "ha", and the bold run keeps the text's own casing.
                        Run beforeSelectedSubWord = new Run(text.Substring(0, positionFirstOccurence));
                        Run selectedSubWord = new Run(text.Substring(positionFirstOccurence, TextToMark.Length)){ FontWeight = FontWeights.ExtraBold };
                        Run afterSelectedSubWord = new Run(text.Substring(positionFirstOccurence + TextToMark.Length));
                        this.Inlines.Add(beforeSelectedSubWord);
                        this.Inlines.Add(selectedSubWord);
                        this.Inlines.Add(afterSelectedSubWord);
                    }
                }
                // When there is nothing to mark or no match, Inlines stays empty, so the saved
                // text is put back. SetCurrentValue keeps any binding on Text in place.
                if (Inlines.Count == 0)
                {
                    SetCurrentValue(TextProperty, text);
                }
            }
        }

        /// <summary>
        /// Update the text of the text block when the source has been updated.
        /// </summary>
        private void OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            this.UpdateText();
        }
    }
}
