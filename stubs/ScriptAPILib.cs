// ScriptAPILib stands in for the vendor's script library.
// - CoScriptUtilities.ShowCheckList is a replacement: a real modal check list of the given names
//   (a value column beside them when the widths give two columns), the given indexes ticked;
//   OK returns the ticked names joined by '|', Cancel returns "".
// - IScriptHost is the script host's interface; the stand-in host (CarAPILib.cs) evaluates
//   nothing, since the scripts the program carries are hidden.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ScriptAPILib
{
    public interface IScriptHost
    {
        object Evaluate(string expression, double timeout);
    }

    public interface IScriptUtilities
    {
        object ShowCheckList(string title, string caption, object columnWidths, object items, object checkedIndexes, bool multiSelect, string buttonText);
    }

    public class CoScriptUtilities : IScriptUtilities
    {
        /// <summary>
        /// items holds name/value pairs; checkedIndexes counts pairs; columnWidths are percentages
        /// of the list's width, one per column.
        /// </summary>
        public object ShowCheckList(string title, string caption, object columnWidths, object items, object checkedIndexes, bool multiSelect, string buttonText)
        {
            uint[] widths = (uint[])columnWidths;
            string[] pairs = (string[])items;
            uint[] ticked = (uint[])checkedIndexes ?? new uint[0];
            using (var form = new Form { Text = title, ClientSize = new Size(380, 300), FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent })
            {
                var label = new Label { Text = caption, Location = new Point(10, 10), Size = new Size(360, 20) };
                var list = new ListView { View = View.Details, CheckBoxes = true, Location = new Point(10, 35), Size = new Size(360, 220), HeaderStyle = ColumnHeaderStyle.None };
                foreach (uint width in widths)
                {
                    list.Columns.Add("", (int)(list.ClientSize.Width * width / 100) - 4);
                }
                for (int index = 0; index + 1 < pairs.Length; index += 2)
                {
                    var item = new ListViewItem(pairs[index]) { Checked = ticked.Contains((uint)(index / 2)) };
                    if (widths.Length > 1)
                    {
                        item.SubItems.Add(pairs[index + 1]);
                    }
                    list.Items.Add(item);
                }
                var ok = new Button { Text = buttonText, DialogResult = DialogResult.OK, Location = new Point(210, 265), Size = new Size(75, 25) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(295, 265), Size = new Size(75, 25) };
                form.Controls.AddRange(new Control[] { label, list, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return "";
                }
                var names = new List<string>();
                foreach (ListViewItem item in list.Items)
                {
                    if (item.Checked)
                    {
                        names.Add(item.Text);
                    }
                }
                return string.Join("|", names);
            }
        }
    }

    public class CoScriptUtilitiesClass : CoScriptUtilities
    {
    }
}
