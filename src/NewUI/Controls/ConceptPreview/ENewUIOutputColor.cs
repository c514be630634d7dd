/// <summary>
/// This file provides definitions for use with the ConceptPreview library.
/// </summary>
namespace NewUI.Controls.ConceptPreview
{
        /// <summary>
        ///     Glossary definitions of various output color options that are available.
        /// </summary>
        public enum ENewUIOutputColor
        {
            /// <summary>
            /// Values follow declaration order (0, 1, 2); reordering changes the number behind each
            /// name.
            /// </summary>
            Color,          // Color printing
            Grayscale,      // Grayscale printing
            BlackAndWhite  // Black and White printing (without grayscale shading)
        };
}
