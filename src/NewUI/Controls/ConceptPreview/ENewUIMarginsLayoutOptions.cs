/// <summary>
/// This file provides definitions for use with the ConceptPreview library.
/// </summary>
namespace NewUI.Controls.ConceptPreview
{
        /// <summary>
        ///     Glossary definitions of various options that are available
        ///     for controlling margin look and feel.
        /// </summary>
        public enum ENewUIMarginsLayoutOptions
        {
            /// <summary>
            /// Values are implicit, 0 to 4, so reordering the members changes their numeric values.
            /// ConceptPreviewControl only treats EMarginsClipContents specially.
            /// </summary>
            EMarginsStandard,       // standard margin adjustment display
            EMarginsClipContents,   // margin display that clips to output area
            EMarginsOversize,       // margin display for oversized content (regular margins)
            EMarginsManualBorderless,   // margin display for borderless content with oversized margins
            EMarginsAutoBorderless      // margin display for borderless content with contents-based margins
        };
}
