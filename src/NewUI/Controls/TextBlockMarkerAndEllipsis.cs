/*
 * Extends the marker so that text wider than VisualSizeInPixels is shortened in the middle with
 * "..." while the full string is kept in ToolTip. On a binding update, ChangeStringWithEllipsis
 * measures and shortens Text. MarkEllipsisText then finds the match in the full tooltip text and
 * bolds it across the visible head, the ellipsis and the visible tail. ToolTip is the shared
 * state: it is written when shortening, read back to restore the full text before shortening
 * again, and used as the reference text when marking.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace NewUI.Controls
{
    public class TextBlockMarkerAndEllipsis
        : TextBlockMarker
    {
        private const string Ellipsis = "...";
        /// <summary>
        /// Becomes true once a non-empty Text has been shortened. After that, only an update of
        /// VisualSizeInPixels shortens the text again.
        /// </summary>
        private bool ellipsedTested;

        /// <summary>
        /// Defaults to 410 pixels.
        /// </summary>
        public static readonly DependencyProperty VisualSizeInPixelsProperty =
            DependencyProperty.Register("VisualSizeInPixels", typeof(int), typeof(TextBlockMarkerAndEllipsis), new UIPropertyMetadata(410));
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public TextBlockMarkerAndEllipsis() 
            : base()
        {
            // The base constructor has already attached its own handler, so every update also runs
            // the base UpdateText in addition to this handler.
            this.TargetUpdated += this.OnTargetUpdated;
        }
        /// <summary>
        /// Destructor.
        /// </summary>
        ~TextBlockMarkerAndEllipsis()
        {
            this.TargetUpdated -= this.OnTargetUpdated;
        }

        /// <summary>
        /// Bold space in the letter.
        /// </summary>
        public int BoldSpace
        {
            // Uses integer division, for example 410 / 12 = 34. ChangeStringWithEllipsis subtracts
            // this as a margin, which gives a 376-pixel limit by default.
            get { return VisualSizeInPixels/12; }
        }
        /// <summary>
        /// Visual size of the text block in pixels.
        /// </summary>
        public int VisualSizeInPixels
        {
            get { return (int)this.GetValue(VisualSizeInPixelsProperty); }
            set { this.SetValue(VisualSizeInPixelsProperty, value); }
        }

        /// <summary>
        /// Calculate the size of the string.
        /// </summary>
        private static SizeF CalculateStringSizeInPixels(string item)
        {
            // Measures with GDI+ and the System.Drawing default font on a throwaway 1x1 bitmap,
            // not with this TextBlock's own font, so the result can differ from the width WPF
            // renders.
            using (Bitmap bitmap = new Bitmap(1, 1))
            {
                using (Graphics graphic = Graphics.FromImage(bitmap))
                {
                    return graphic.MeasureString(item, System.Drawing.SystemFonts.DefaultFont);
                }
            }
        }

        /// <summary>
        /// Update the text of the text block when the source has been updated.
        /// </summary>
        private void OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // e.Property is the target property of the binding that updated. The first condition
            // keeps the shortening running until a non-empty Text has been handled.
            if (!this.ellipsedTested || e.Property.Name == "VisualSizeInPixels")
            {
                // A non-empty ToolTip holds the full string from an earlier shortening. Text is
                // reset to it so the shortening starts again from the whole string.
                if (!string.IsNullOrEmpty(ToolTip?.ToString()))
                {
                    Text = ToolTip.ToString(); // Utilize the information from the tooltip in case they have changed it before modifying the text.
                }
                this.ChangeStringWithEllipsis();
                this.ellipsedTested = !string.IsNullOrEmpty(Text);
            }

            // Any Text containing "..." goes to the ellipsis marking, which reads the full text
            // from ToolTip. Other text is marked by the base UpdateText.
            if(!string.IsNullOrEmpty(Text) && Text.Contains(Ellipsis))
            {
                this.MarkEllipsisText();
            }
            else
            {
                this.UpdateText();
            }
        }
        /// <summary>
        /// Search in Text and in tooltip for textToMark and make it in bold.
        /// Case the text has just been cut add a bold ellipse where it was cut.
        /// </summary>
        private void MarkEllipsisText()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                // cuttedText is fulltext's head, then "...", then its tail, so positions before
                // the ellipsis are the same in both strings.
                string fulltext = ToolTip.ToString();
                string cuttedText = Text;
                StringComparison comparisonRule = (IsCaseSensitive) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                Inlines.Clear();
                if (!string.IsNullOrEmpty(TextToMark))
                {
                    int fullPositionFirstOccurence = fulltext.IndexOf(TextToMark, comparisonRule);
                    if (fullPositionFirstOccurence > -1)
                    {
                        // Worked example: full text "ABCDEFGHIJK", cut text "ABCDE...GHIJK" and
                        // TextToMark "DEFG". The match is at 3, the ellipsis starts at 5 and it
                        // ends at 8.
                        int cuttedPositionFirstOccurence = cuttedText.IndexOf(Ellipsis);
                        int cuttedPositionEndOfEllipsis = cuttedPositionFirstOccurence + Ellipsis.Length;
                        // Statements for common part.
                        if (fullPositionFirstOccurence < cuttedPositionFirstOccurence)
                        {
                            // A match that starts in the visible head is bolded only up to the
                            // ellipsis. In the example this gives a plain "ABC", then min(5 - 3,
                            // 4) = 2 bold characters "DE", then an empty remainder.
                            Run firstPart = new Run(cuttedText.Substring(0, fullPositionFirstOccurence));
                            int sizeSelectedSubWord = Math.Min(cuttedPositionFirstOccurence - fullPositionFirstOccurence, TextToMark.Length);
                            Run selectedSubWord = new Run(cuttedText.Substring(fullPositionFirstOccurence, sizeSelectedSubWord)) { FontWeight = FontWeights.ExtraBold };
                            Run remainingCuttedText = new Run(cuttedText.Substring(fullPositionFirstOccurence + sizeSelectedSubWord, cuttedPositionFirstOccurence - sizeSelectedSubWord - fullPositionFirstOccurence));
                            this.Inlines.Add(firstPart);
                            this.Inlines.Add(selectedSubWord);
                            this.Inlines.Add(remainingCuttedText);
                        }
                        else
                        {
                            Run unselectedPart = new Run(cuttedText.Substring(0, cuttedPositionFirstOccurence));
                            this.Inlines.Add(unselectedPart);
                        }
                        // Searching for the tail from the end of the full text gives the position
                        // where the visible tail starts there, which is 6 in the example.
                        int fullPositionLastOccurence = fulltext.LastIndexOf(cuttedText.Substring(cuttedPositionEndOfEllipsis), comparisonRule);
                        // Statements for the ellipse.
                        if ((fullPositionFirstOccurence >= cuttedPositionFirstOccurence && fullPositionFirstOccurence < fullPositionLastOccurence) || (fullPositionFirstOccurence < cuttedPositionFirstOccurence && fullPositionFirstOccurence + TextToMark.Length > cuttedPositionFirstOccurence))
                        {
                            // The ellipsis is bold when the match starts in the hidden middle, or
                            // when it starts in the head and runs past the ellipsis. The example's
                            // match ends at 7, which is past 5, so the ellipsis is bold.
                            Run selectedEllipse = new Run(cuttedText.Substring(cuttedPositionFirstOccurence, Ellipsis.Length)) { FontWeight = FontWeights.ExtraBold };
                            this.Inlines.Add(selectedEllipse);
                        }
                        else
                        {
                            Run unselectedEllipse = new Run(cuttedText.Substring(cuttedPositionFirstOccurence, Ellipsis.Length));
                            this.Inlines.Add(unselectedEllipse);
                        }
                        // Statements for the second part of the cut text.
                        if (fullPositionFirstOccurence + TextToMark.Length < fullPositionLastOccurence)
                        {
                            // A match that ends before the tail's start leaves the whole tail
                            // plain.
                            Run lastPart = new Run(cuttedText.Substring(cuttedPositionEndOfEllipsis));
                            this.Inlines.Add(lastPart);
                        }
                        else if (fullPositionFirstOccurence < fullPositionLastOccurence)
                        {
                            // A match that runs into the tail bolds only the overlap. In the
                            // example that is 3 + 4 - 6 = 1 character, "G", followed by a plain
                            // "HIJK".
                            int sizeSelectedSubWord = (fullPositionFirstOccurence + TextToMark.Length) - fullPositionLastOccurence;
                            Run selectedSubWord = new Run(cuttedText.Substring(cuttedPositionEndOfEllipsis, sizeSelectedSubWord)) { FontWeight = FontWeights.ExtraBold };
                            Run remainingCuttedText = new Run(cuttedText.Substring(cuttedPositionEndOfEllipsis + sizeSelectedSubWord));
                            this.Inlines.Add(selectedSubWord);
                            this.Inlines.Add(remainingCuttedText);
                        }
                        else
                        {
                            // A match that starts inside the tail is searched for again in the cut
                            // text and bolded there.
                            int startSubString = cuttedText.IndexOf(TextToMark, comparisonRule);
                            Run beforeSelectedSubWord = new Run(cuttedText.Substring(cuttedPositionEndOfEllipsis, startSubString - cuttedPositionEndOfEllipsis));
                            Run selectedSubWord = new Run(cuttedText.Substring(startSubString, TextToMark.Length)) { FontWeight = FontWeights.ExtraBold };
                            Run afterSelectedSubWord = new Run(cuttedText.Substring(startSubString + TextToMark.Length));
                            this.Inlines.Add(beforeSelectedSubWord);
                            this.Inlines.Add(selectedSubWord);
                            this.Inlines.Add(afterSelectedSubWord);
                        }
                    }
                }
                if (Inlines.Count == 0)
                {
                    // When the full text has no match, or there is nothing to mark, Inlines stays
                    // empty, so the shortened text is put back.
                    SetCurrentValue(TextProperty, cuttedText);
                }
            }
        }
        /// <summary>
        /// Change the text with ellipsis in Text and add text to the tooltip if the string is bigger than the visual size.
        /// </summary>
        private void ChangeStringWithEllipsis()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                string originalString = Text;
                // The full string goes into ToolTip before any shortening, so both the marking and
                // the next shortening can read it.
                ToolTip = originalString;
                int nmCharWithoutEllipsis = originalString.Length;
                int tries = 0;
                SizeF size_of_string = CalculateStringSizeInPixels(originalString);
                // Each pass keeps half of the character count from each end, with "..." between
                // them. For an 11-character string the first pass keeps 5 + 5, giving
                // "ABCDE...GHIJK". Each later pass lowers the count by 2, one character per side,
                // until the measured width fits the limit.
                while (size_of_string.Width > VisualSizeInPixels - BoldSpace)
                {
                    if (tries > 0)
                    {
                        nmCharWithoutEllipsis = nmCharWithoutEllipsis - 2;
                    }
                    string newstr = originalString.Substring(0, nmCharWithoutEllipsis / 2) + Ellipsis + originalString.Substring(originalString.Length - nmCharWithoutEllipsis / 2);
                    // Each attempt is assigned to Text at once, so the last attempt written is the
                    // text that remains.
                    Text = newstr;
                    size_of_string = CalculateStringSizeInPixels(newstr); 
                    tries++;
                }
            }
        }
    }
}
