/*
 * TextBox base class that refuses clipboard transfers and filters typed input. Paste, copy and
 * setting data-object content are cancelled through DataObject handlers, and the context menu is
 * removed. After load, each text change is checked at its first added character. A leading space
 * trims leading whitespace, and a reserved character is deleted. On losing focus, trailing periods
 * and spaces are stripped.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NewUI.Controls
{
    public class PasteDisabledTextBox : TextBox
    {
        public PasteDisabledTextBox()
        {
            DataObject.AddPastingHandler(this, CustomPastingHandler);
            DataObject.AddCopyingHandler(this, CustomCopyingHandler);
            DataObject.AddSettingDataHandler(this, CustomSettingDataHandler);
            this.ContextMenu = null;
            TextChanged += HandleTextChanged;
            LostFocus += HandleLostFocus;
        }

        protected virtual void HandleTextChanged(Object sender, TextChangedEventArgs e)
        {
            // Nothing is filtered before the control is loaded, so text set during initialization
            // keeps reserved characters and leading spaces.
            if (this.IsLoaded && e != null)
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    foreach (TextChange item in e.Changes)
                    {
                        if (item.AddedLength > 0 && textBox.Text.Length > item.Offset)
                        {
                            // Only the character at the change offset is checked, so a change that
                            // adds several characters is filtered at its first one; example:
                            // typing ':' at offset 3 removes it and puts the caret back at 3.
                            char addedChar = textBox.Text[item.Offset];
                            if (addedChar == ' ' && item.Offset == 0)
                            {
                                textBox.Text = textBox.Text.TrimStart();
                                textBox.CaretIndex = item.Offset;
                            }

                            foreach (char reservedChar in m_reservedCharacters)
                            {
                                if (addedChar == reservedChar)
                                {
                                    textBox.Text = textBox.Text.Remove(item.Offset, 1);
                                    textBox.CaretIndex = item.Offset;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void HandleLostFocus(Object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Repeats until neither character ends the text; example: "name. ." becomes
                // "name", and empty text stops at once.
                while (textBox.Text.EndsWith(".") || textBox.Text.EndsWith(" "))
                {
                    textBox.Text = textBox.Text.Substring(0, textBox.Text.Length - 1);
                }
            }
        }

        private void CustomPastingHandler(Object sender, DataObjectPastingEventArgs e)
        {
            e.CancelCommand();
        }

        private void CustomCopyingHandler(Object sender, DataObjectCopyingEventArgs e)
        {
            e.CancelCommand();
        }

        private void CustomSettingDataHandler(Object sender, DataObjectSettingDataEventArgs e)
        {
            e.CancelCommand();
        }

        /// <summary>
        /// Exactly the nine characters that Windows forbids in file names.
        /// </summary>
        private readonly char[] m_reservedCharacters = { '<', '>', ':', '"', '\\', '/', '|', '?', '*' };
    }
}
