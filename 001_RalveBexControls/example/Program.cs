/*
 * Shows a CheckComboBox on a form filled with four fruits, adds a "Red" shortcut over Apple and
 * Cherry, and prints the selected items to the console whenever the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalveBex.Controls;

static class Program
{
    [STAThread]
    static void Main()
    {
        Form form = new Form { Text = "CheckComboBox" };
        CheckComboBox box = new CheckComboBox { Left = 10, Top = 10 };
        form.Controls.Add(box);

        object[] fruits = { "Apple", "Banana", "Cherry", "Grape" };
        box.AddRange(fruits);
        box.AddShortcut("Red", new List<object> { fruits[0], fruits[2] });
        box.SelectionChanged += () => Console.WriteLine("Selected: " + string.Join(", ", box.SelectedItems));

        Application.Run(form);
    }
}
