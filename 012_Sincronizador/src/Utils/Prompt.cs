using System.Drawing;
using System.Windows.Forms;

namespace Sincronizador.Utils
{
    /// <summary>
    /// A small modal box that asks for one hidden value, such as a password.
    /// </summary>
    public static class Prompt
    {
        /// <summary>
        /// Returns what was typed, or "" when the box is closed without OK.
        /// </summary>
        public static string ShowDialog(string text, string caption)
        {
            using (var form = new Form())
            {
                form.Text = caption;
                form.ClientSize = new Size(300, 110);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;

                var label = new Label { Left = 12, Top = 12, Width = 276, Text = text };
                var textBox = new TextBox { Left = 12, Top = 36, Width = 276, UseSystemPasswordChar = true };
                var ok = new Button { Text = "OK", Left = 213, Top = 72, Width = 75, DialogResult = DialogResult.OK };
                form.Controls.AddRange(new Control[] { label, textBox, ok });
                form.AcceptButton = ok;

                return form.ShowDialog() == DialogResult.OK ? textBox.Text : "";
            }
        }
    }
}
