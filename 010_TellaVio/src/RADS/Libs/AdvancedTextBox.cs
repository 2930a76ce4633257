/*
 * A text box that still runs its own mouse-down and text-input handling, then clears Handled so
 * both routed events keep bubbling to parent elements.
 */
namespace TellaVio.RADS.Libs
{
    using System.Windows.Controls;
    using System.Windows.Input;

    public class AdvancedTextBox : TextBox
    {
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            e.Handled = false;
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            e.Handled = false;
        }
    }
}
