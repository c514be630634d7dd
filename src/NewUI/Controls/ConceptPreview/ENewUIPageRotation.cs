/// <summary>
/// This file provides definitions for use with the ConceptPreview library.
/// </summary>
namespace NewUI.Controls.ConceptPreview
{
        /// <summary>
        ///     Glossary definitions of various rotation options that are available.
        /// </summary>
        public enum ENewUIPageRotation
        {
            ERotateNone,            // no rotation
            ERotate90,               // 90 degrees
            ERotate180,              // 180 degrees
            ERotate270,             // 270 degrees
            /// <summary>
            /// Distinct value 4 from ERotateNone (0) although both mean no rotation, so equality
            /// checks must accept either.
            /// </summary>
            ERotate0                // 0 degrees (same as none)
        };
}
