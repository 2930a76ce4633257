/*
 * Declares a combo box button state enum and a struct that holds a combo box's item and button
 * rectangles, its button state, and the window handles of the combo box and its edit and list
 * parts.
 */
using System;
using System.Drawing;

namespace Seagull.Librarian
{
    public enum ComboBoxButtonState
    {
        STATE_SYSTEM_NONE = 0,
        STATE_SYSTEM_INVISIBLE = 0x00008000,
        STATE_SYSTEM_PRESSED = 8,
    }

    public struct COMBOBOXINFO
    {
        public int cbSize;

        public Rectangle rcItem;

        public Rectangle rcButton;

        public ComboBoxButtonState buttonState;

        public IntPtr hwndCombo; // window around combo box

        public IntPtr hwndEdit; // combo box text edit control

        public IntPtr hwndList;
    }
}
