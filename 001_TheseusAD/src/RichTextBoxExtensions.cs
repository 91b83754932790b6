/*
 * Appends coloured text to the end of a RichTextBox. Moving the caret to the end with an empty
 * selection makes the colour and the shared log font apply only to the appended text. The bold
 * overload picks the bold log font.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TheseusAD {
    public static class RichTextBoxExtensions {
        static public void AppendText(this RichTextBox box, string text, Color color)
        {
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;

            box.SelectionColor = color;
            box.SelectionFont = TheseusAD.FontLog;
            box.AppendText(text);
        }

        static public void AppendText(this RichTextBox box, string text, Color color, bool isBold)
        {
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;

            box.SelectionColor = color;
            box.SelectionFont = isBold ? TheseusAD.FontLogBold : TheseusAD.FontLog;
            box.AppendText(text);
        }
    }
}
