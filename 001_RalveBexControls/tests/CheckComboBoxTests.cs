/*
 * Tests CheckComboBox through its public methods and events, helped by three reflection helpers.
 * Summary renders the control and reads its private toolTip field to get the text it shows. Call
 * invokes a non-public handler such as OnKeyDown or OnClick. MenuBox finds a check box in the
 * drop-down list, which the control adds to the form as a UserControl while open. Most tests put
 * the box on a Form so the list has a parent, and the expected summaries are "No Selection",
 * "Editing", "N Selected" and "N Selected (shortcut name)".
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalveBex.Controls;
using Xunit;

public class CheckComboBoxTests
{
    static readonly object[] Fruits = { "Apple", "Banana", "Cherry" };

    static CheckComboBox NewBox(Form form)
    {
        CheckComboBox box = new CheckComboBox();
        form.Controls.Add(box);
        box.AddRange(Fruits);
        return box;
    }

    // The text that the control paints and sets as its tooltip.
    static string Summary(CheckComboBox box)
    {
        // The bitmap is drawn only to make the control paint before its tooltip is read, and its
        // pixels are never looked at.
        using (Bitmap bitmap = new Bitmap(box.Width, box.Height))
            box.DrawToBitmap(bitmap, new Rectangle(0, 0, box.Width, box.Height));
        // If the private field is renamed, GetField returns null and this line throws
        // NullReferenceException, failing every test that reads a summary.
        ToolTip toolTip = (ToolTip)typeof(CheckComboBox).GetField("toolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        return toolTip.GetToolTip(box);
    }

    static void Call(CheckComboBox box, string handler, EventArgs e)
    {
        // Invoke wraps anything the handler throws in TargetInvocationException, and a renamed
        // handler makes GetMethod return null so this line throws.
        typeof(CheckComboBox).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { e });
    }

    static CheckBox MenuBox(Form form, string text)
    {
        // Walks from the form's single UserControl down two levels of first children to the
        // container holding the item boxes, then picks the box with the given text; Single throws
        // if the list is not open or if no box or two boxes have that text.
        return form.Controls.OfType<UserControl>().Single().Controls[0].Controls[0].Controls.OfType<CheckBox>().Single(c => c.Text == text);
    }

    [Fact]
    public void AddItemAndAddRangeFillTheListAndFireOnlyForRealItems()
    {
        CheckComboBox box = new CheckComboBox();
        List<object> fired = new List<object>();
        box.ItemAdded += item => fired.Add(item);
        box.ItemsAdded += items => fired.Add(items);

        box.AddItem("Apple");
        box.AddRange(new object[] { "Banana", null, "Cherry" });
        box.AddItem(null);
        box.AddRange(new object[0]);
        box.AddRange(null);

        // The null inside the range is dropped, not stored as an item.
        Assert.Equal(new object[] { "Apple", "Banana", "Cherry" }, box.Items);
        // The test expects exactly one event after Apple's, from the first range, so AddRange
        // raises a single event rather than one per item, while the null item, the empty range and
        // the null range raise none.
        Assert.Equal(2, fired.Count);
        Assert.Equal("Apple", fired[0]);
    }

    [Fact]
    public void KeysOpenTheListAndClosingWithAnotherSetFiresSelectionChanged()
    {
        using (Form form = new Form())
        {
            CheckComboBox box = NewBox(form);
            int changes = 0;
            box.SelectionChanged += () => changes++;

            // Return opens the list and Space closes it, and the summary reads "Editing" while it
            // is open.
            Call(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Assert.Equal("Editing", Summary(box));
            MenuBox(form, "Apple").Checked = true;
            MenuBox(form, "Cherry").Checked = true;
            Call(box, "OnKeyDown", new KeyEventArgs(Keys.Space));

            Assert.Equal("2 Selected", Summary(box));
            Assert.Equal(new object[] { "Apple", "Cherry" }, box.SelectedItems);
            // Two boxes were ticked, yet closing with a set different from the one at opening
            // fires SelectionChanged only once.
            Assert.Equal(1, changes);
        }
    }

    [Fact]
    public void ClickOpensAndClosesWithoutEventWhenNothingChanged()
    {
        using (Form form = new Form())
        {
            CheckComboBox box = NewBox(form);
            box.ForeColor = Color.Red;
            // Banana is ticked before the handler is attached, so that tick is not counted.
            box.SelectItem(1, true);
            int changes = 0;
            box.SelectionChanged += () => changes++;
            // The click goes straight to OnClick with the left button at (5,5), inside the box.
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);

            Call(box, "OnClick", click);
            Assert.Equal("Editing", Summary(box));
            Call(box, "OnClick", click);

            Assert.Equal("1 Selected", Summary(box));
            // The ticked set is the same at closing as at opening, so no event fires, and the
            // list's UserControl is taken off the form again.
            Assert.Equal(0, changes);
            Assert.DoesNotContain(form.Controls.Cast<Control>(), c => c is UserControl);
        }
    }

    [Fact]
    public void SelectItemAndGetItemStateByObjectAndIndex()
    {
        using (Form form = new Form())
        {
            CheckComboBox box = NewBox(form);

            // Items can be addressed by object or by index; unticking Apple leaves only Cherry,
            // which sits at index 2.
            box.SelectItem(Fruits[0], true);
            box.SelectItem(2, true);
            box.SelectItem(Fruits[0], false);

            Assert.False(box.GetItemState(Fruits[0]));
            Assert.True(box.GetItemState(2));
            Assert.Equal(new object[] { "Cherry" }, box.SelectedItems);
            Assert.Equal("1 Selected", Summary(box));
        }
    }

    [Fact]
    public void GetItemStateOfAnItemNotInTheListThrowsItemNotFound()
    {
        CheckComboBox box = new CheckComboBox();
        box.AddRange(Fruits);

        Exception byObject = Assert.ThrowsAny<Exception>(() => box.GetItemState("Lemon"));
        // Index 3 is one past the last of the three fruits, and the message writes the index after
        // "N°".
        Exception byIndex = Assert.ThrowsAny<Exception>(() => box.GetItemState(3));

        Assert.Equal("ItemNotFoundException", byObject.GetType().Name);
        Assert.Equal("Lemon not found.", byObject.Message);
        Assert.Equal("ItemNotFoundException", byIndex.GetType().Name);
        Assert.Equal("Item N°3 not found.", byIndex.Message);
    }

    [Fact]
    public void RemoveItemByObjectAndIndexFiresItemRemoved()
    {
        using (Form form = new Form())
        {
            CheckComboBox box = NewBox(form);
            List<object> removed = new List<object>();
            box.ItemRemoved += item => removed.Add(item);

            box.RemoveItem(Fruits[1]);
            box.RemoveItem(0);
            // After the two removals only Cherry is left, so index 5 is out of range: the call
            // throws nothing and fires no ItemRemoved.
            box.RemoveItem(5);

            Assert.Equal(new object[] { "Banana", "Apple" }, removed);
            Assert.Equal(new object[] { "Cherry" }, box.Items);
        }
    }

    [Fact]
    public void RemovedItemTakesItsShortcutsWithIt()
    {
        using (Form form = new Form())
        {
            CheckComboBox box = NewBox(form);
            box.AddShortcut("Red", new List<object> { Fruits[0], Fruits[2] });
            box.AddShortcut("Last", new List<object> { Fruits[2] });

            // Removing Apple and Cherry empties both shortcuts, so selecting them afterwards ticks
            // nothing and does not throw, and only Banana ends up ticked.
            box.RemoveItem(0);
            box.RemoveItem(Fruits[2]);
            box.SelectShortcut("Red", true);
            box.SelectShortcut("Last", true);
            box.SelectItem(Fruits[1], true);

            Assert.Equal(new object[] { "Banana" }, box.SelectedItems);
            Assert.Equal("1 Selected", Summary(box));
        }
    }

    [Fact]
    public void ClearItemsEmptiesItemsAndShortcutsAndClosesTheList()
    {
        using (Form form = new Form())
        {
            CheckComboBox box = NewBox(form);
            box.AddShortcut("All", new List<object>(Fruits));
            bool cleared = false;
            box.ItemsCleared += () => cleared = true;
            // The list is opened first so that ClearItems can be seen closing it.
            Call(box, "OnKeyDown", new KeyEventArgs(Keys.Return));

            box.ClearItems();
            // Re-adding the same fruits does not revive the "All" shortcut, which was cleared, so
            // selecting it ticks nothing.
            box.AddRange(Fruits);
            box.SelectShortcut("All", true);

            Assert.True(cleared);
            Assert.Empty(box.SelectedItems);
            Assert.Equal("No Selection", Summary(box));
            Assert.DoesNotContain(form.Controls.Cast<Control>(), c => c is UserControl);
        }
    }

    [Fact]
    public void ShortcutsTickTheirItemsMatchingNamesWithoutCase()
    {
        using (Form form = new Form())
        {
            CheckComboBox box = NewBox(form);
            box.AddShortcut("Red", new List<object> { Fruits[0], Fruits[2] });

            // Shortcut names match regardless of case, and while the ticked set equals the
            // shortcut's items the summary names it as it was added; ticking Banana too drops the
            // name.
            box.SelectShortcut("RED", true);
            Assert.Equal(new object[] { "Apple", "Cherry" }, box.SelectedItems);
            Assert.Equal("2 Selected (Red)", Summary(box));

            box.SelectItem(1, true);
            Assert.Equal("3 Selected", Summary(box));

            // Unticking the shortcut unticks only its own items and leaves Banana ticked.
            box.SelectShortcut("red", false);
            Assert.Equal(new object[] { "Banana" }, box.SelectedItems);

            // Once the shortcut is removed, selecting its name does nothing and does not throw.
            box.RemoveShortcut("rEd");
            box.SelectShortcut("Red", true);
            Assert.Equal(new object[] { "Banana" }, box.SelectedItems);
        }
    }
}
