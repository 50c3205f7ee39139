/*
 * Passes native handles of real WinForms controls to Module's callback functions and checks what
 * each reports. Colours come back as COLORREF values with red in the low byte, fonts as LOGFONTW,
 * check states and alignments as small integers, images as drawing into a device context, and
 * scroll positions as values written back to the controls. Two last tests check that a label
 * removed from a decorated form leaves this thread's controls manager and that SkinFileNameEditor
 * asks for .skf files.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorbeRel;
using Xunit;

// The callbacks that the engine calls, run on real controls.
public unsafe class CallbackTests
{
    private static HWND__* Hwnd(Control control)
    {
        return (HWND__*)control.Handle.ToPointer();
    }

    [Fact]
    public void TreeItemInfoGivesColorRefsAndFont()
    {
        TreeView tree = new TreeView();
        TreeNode node = tree.Nodes.Add("node");
        node.BackColor = Color.Red;
        node.ForeColor = Color.Blue;
        node.NodeFont = new Font(FontFamily.GenericSansSerif, 10);
        uint back, fore;
        HFONT__* font;
        Assert.Equal(1, Module.MGetTreeItemInfo(Hwnd(tree), (_TREEITEM*)node.Handle.ToPointer(), &back, &fore, &font));
        // COLORREF keeps red in the low byte, so Color.Red becomes 0x0000FF and Color.Blue becomes
        // 0xFF0000.
        Assert.Equal(0x0000FFu, back);
        Assert.Equal(0xFF0000u, fore);
        Assert.True(font != null);
        // With a null tree the call returns 0, yet it still writes the background output and
        // clears the font.
        Assert.Equal(0, Module.MGetTreeItemInfo(null, (_TREEITEM*)node.Handle.ToPointer(), &back, &fore, &font));
        Assert.Equal(0xFF000000u, back);
        Assert.True(font == null);
    }

    [Fact]
    public void ListViewColorsFontAndSubitemStyle()
    {
        ListView list = new ListView();
        ListViewItem item = list.Items.Add("item");
        item.ForeColor = Color.FromArgb(0x11, 0x22, 0x33);
        item.SubItems.Add("sub").BackColor = Color.FromArgb(0x44, 0x55, 0x66);
        item.UseItemStyleForSubItems = false;
        item.Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);

        // The arguments are item, subitem and a flag, 1 for foreground and 0 for background. Item
        // 0's fore colour 0x11,0x22,0x33 reads back as 0x332211, and subitem 1's own back colour
        // counts because UseItemStyleForSubItems is false.
        Assert.Equal(0x332211u, Module.MGetLVItemColor(Hwnd(list), 0, 0, 1));
        Assert.Equal(0x665544u, Module.MGetLVItemColor(Hwnd(list), 0, 1, 0));
        // When out of range, a subitem is expected to give black for foreground and a missing item
        // white for background.
        Assert.Equal(0x000000u, Module.MGetLVItemColor(Hwnd(list), 0, 5, 1));
        Assert.Equal(0xFFFFFFu, Module.MGetLVItemColor(Hwnd(list), 3, 0, 0));
        Assert.Equal(0, Module.MLVUseItemStyleForSubitems(Hwnd(list), 0));
        // Item 0 uses its own subitem styles, so it gives 0; the missing item 3 is expected to
        // give 1.
        Assert.Equal(1, Module.MLVUseItemStyleForSubitems(Hwnd(list), 3));

        tagLOGFONTW logFont;
        Assert.Equal(1, Module.MGetLVItemLogFont(Hwnd(list), &logFont, 0));
        // A bold font is expected at weight 700. The face name comes back null-terminated in the
        // fixed UTF-16 buffer, which new string(char*) reads up to the terminator.
        Assert.Equal(700, logFont.lfWeight);
        Assert.Equal(item.Font.Name, new string((char*)logFont.lfFaceName));
        Assert.Equal(0, Module.MGetLVItemLogFont(Hwnd(list), &logFont, 3));
    }

    [Fact]
    public void CheckAndRadioButtonStatesAppearanceAndAlignment()
    {
        CheckBox check = new CheckBox();
        check.CheckState = CheckState.Indeterminate;
        check.CheckAlign = ContentAlignment.MiddleRight;
        check.Appearance = Appearance.Button;
        RadioButton radio = new RadioButton();
        radio.CheckAlign = ContentAlignment.TopLeft;

        // The expected values follow CheckState: Unchecked 0, Checked 1, Indeterminate 2. A null
        // handle gives 0.
        Assert.Equal(2, Module.MGetCheckBoxState(Hwnd(check)));
        check.CheckState = CheckState.Checked;
        Assert.Equal(1, Module.MGetCheckBoxState(Hwnd(check)));
        Assert.Equal(0, Module.MGetCheckBoxState(null));
        // The alignment comes back as the ContentAlignment value. The second argument is 1 for the
        // check box and 0 for the radio button.
        Assert.Equal((int)ContentAlignment.MiddleRight, Module.GetButtonCheckAlign(Hwnd(check), 1));
        Assert.Equal((int)ContentAlignment.TopLeft, Module.GetButtonCheckAlign(Hwnd(radio), 0));
        // A check box with Appearance.Button is expected to give 1, and a radio button left at the
        // default appearance 0.
        Assert.Equal(1, Module.MIsCheckButtonLike(Hwnd(check)));
        Assert.Equal(0, Module.MIsRadioButtonLike(Hwnd(radio)));
    }

    [Fact]
    public void CheckedListBoxItemStates()
    {
        CheckedListBox list = new CheckedListBox();
        list.Items.Add("a", CheckState.Unchecked);
        list.Items.Add("b", CheckState.Checked);
        list.Items.Add("c", CheckState.Indeterminate);
        Assert.Equal(0, Module.MGetCLBItemCheckState(Hwnd(list), 0));
        Assert.Equal(1, Module.MGetCLBItemCheckState(Hwnd(list), 1));
        Assert.Equal(2, Module.MGetCLBItemCheckState(Hwnd(list), 2));
    }

    private static Bitmap Filled(int width, int height, Color color)
    {
        Bitmap bitmap = new Bitmap(width, height);
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            graphics.Clear(color);
        }
        return bitmap;
    }

    /// <summary>
    /// The HDC is released before the Graphics is disposed and the bitmap read, because GDI+ cannot
    /// use a Graphics while its HDC is out.
    /// </summary>
    private static Bitmap Draw(Func<IntPtr, int> draw, int expected)
    {
        Bitmap target = Filled(100, 100, Color.White);
        using (Graphics graphics = Graphics.FromImage(target))
        {
            IntPtr hdc = graphics.GetHdc();
            Assert.Equal(expected, draw(hdc));
            graphics.ReleaseHdc(hdc);
        }
        return target;
    }

    [Fact]
    public void ImagesAreDrawnCenteredOrCroppedAtTheRect()
    {
        PictureBox picture = new PictureBox();
        picture.ClientSize = new Size(100, 100);
        picture.SizeMode = PictureBoxSizeMode.CenterImage;
        picture.Image = Filled(60, 60, Color.Red);
        Bitmap drawn = Draw(hdc => Module.MDrawPictureBoxImage(Hwnd(picture), (HDC__*)hdc.ToPointer()), 1);
        // CenterImage puts a 60-pixel image in a 100-pixel client at (100 - 60) / 2 = 20, so pixel
        // 20 is red and pixel 19 is still white.
        Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(20, 20).ToArgb());
        Assert.Equal(Color.White.ToArgb(), drawn.GetPixel(19, 19).ToArgb());

        Label label = new Label();
        label.Image = Filled(40, 40, Color.Blue);
        Button button = new Button();
        tagRECT* rect = (tagRECT*)System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(tagRECT));
        *rect = new tagRECT { left = 10, top = 10, right = 30, bottom = 30 };
        drawn = Draw(hdc => Module.MDrawLabelImage(Hwnd(label), (HDC__*)hdc.ToPointer(), rect), 1);
        // The 40-pixel image is cut to the 10..30 rect. Right and bottom are exclusive, so pixel
        // 29 is blue and pixel 30 white.
        Assert.Equal(Color.Blue.ToArgb(), drawn.GetPixel(29, 29).ToArgb());
        Assert.Equal(Color.White.ToArgb(), drawn.GetPixel(30, 30).ToArgb());
        Draw(hdc => Module.MDrawButtonImage(Hwnd(button), (HDC__*)hdc.ToPointer(), rect), 0);
    }

    [Fact]
    public void ScrollPositionsGoToTheScrollBarOrTheForm()
    {
        VScrollBar vertical = new VScrollBar();
        HScrollBar horizontal = new HScrollBar();
        // The scroll bar handle comes first and the form second; with only the bar given, the
        // bar's Value is set.
        Module.MSetVScrollBarPos(Hwnd(vertical), null, 30);
        Module.MSetHScrollBarPos(Hwnd(horizontal), null, 40);
        Assert.Equal(30, vertical.Value);
        Assert.Equal(40, horizontal.Value);

        using (Form form = new Form())
        {
            form.ClientSize = new Size(100, 100);
            form.AutoScroll = true;
            form.Controls.Add(new Panel { Bounds = new Rectangle(0, 0, 500, 500) });
            // Showing the form creates its window with a scroll range for the 500-pixel panel.
            // AutoScrollPosition reports the set offsets negated.
            form.Show();
            Module.MSetHScrollBarPos(null, Hwnd(form), 40);
            Module.MSetVScrollBarPos(null, Hwnd(form), 60);
            Assert.Equal(new Point(-40, -60), form.AutoScrollPosition);
        }
    }

    [Fact]
    public void MenuFrameStatusBarAndDotNetControlQueries()
    {
        Form form = new Form();
        form.Menu = new MainMenu(new MenuItem[] { new MenuItem("File"), new MenuItem("Edit") });
        form.Menu.RightToLeft = RightToLeft.Yes;
        Form plain = new Form();
        plain.FormBorderStyle = FormBorderStyle.None;
        int count = 0;

        // Returns 1 for the right-to-left menu and writes its item count, 2. A form with no menu
        // gives 0.
        Assert.Equal(1, Module.isMenuRightToLeft(Hwnd(form), &count));
        Assert.Equal(2, count);
        Assert.Equal(0, Module.isMenuRightToLeft(Hwnd(plain), &count));
        Assert.Equal(1, Module.MIsMenu(Hwnd(form)));
        Assert.Equal(0, Module.MIsMenu(Hwnd(plain)));
        Assert.Equal(1, Module.MIsWindowFrame(Hwnd(form)));
        Assert.Equal(0, Module.MIsWindowFrame(Hwnd(plain)));
        // A WinForms control's handle gives 1, and 12345 is expected to match no control.
        Assert.Equal(1, Module.MIsDotNetControl(Hwnd(plain)));
        Assert.Equal(0, Module.MIsDotNetControl((HWND__*)12345));

        StatusBar status = new StatusBar();
        status.Panels.Add("left");
        status.Panels.Add("center").Alignment = HorizontalAlignment.Center;
        status.Panels.Add("right").Alignment = HorizontalAlignment.Right;
        // With ShowPanels off, even the right-aligned panel gives 0. With it on, Left, Center and
        // Right give 0, 1 and 2.
        Assert.Equal(0u, Module.MGetStatusBarItemAlignment(Hwnd(status), 2));
        status.ShowPanels = true;
        Assert.Equal(0u, Module.MGetStatusBarItemAlignment(Hwnd(status), 0));
        Assert.Equal(1u, Module.MGetStatusBarItemAlignment(Hwnd(status), 1));
        Assert.Equal(2u, Module.MGetStatusBarItemAlignment(Hwnd(status), 2));
    }

    [Fact]
    public void ControlRemovedFromDecoratedFormLeavesTheControlManager()
    {
        SyraVia skin = new SyraVia();
        Form form = new Form();
        Label label = new Label();
        form.Controls.Add(label);
        int labelHandle = label.Handle.ToInt32();
        skin.InitDecoration(false);
        Assert.Equal(1, skin.DoDecorate(form.Handle.ToInt32()));
        Assert.Equal(1, skin.DoDecorate(labelHandle));

        form.Controls.Remove(label);
        // Fetches the controls manager for the current thread. Once the label has left the form,
        // removing it is expected to find nothing, while the form is still held.
        CSCControlsManager* manager = Module.GetControlsManager((CListOfCtrlManagers*)((byte*)Module.gl_SkfManager + 4), Module.GetCurrentThreadId());
        Assert.Equal(0, Module.RemoveControl(manager, labelHandle));
        Assert.Equal(1, Module.RemoveControl(manager, form.Handle.ToInt32()));
    }

    private class SkinFileDialogEditor : SkinFileNameEditor
    {
        public void Initialize(OpenFileDialog dialog)
        {
            InitializeDialog(dialog);
        }
    }

    [Fact]
    public void SkinFileNameEditorAsksForSkfFiles()
    {
        OpenFileDialog dialog = new OpenFileDialog();
        new SkinFileDialogEditor().Initialize(dialog);
        Assert.Equal("SyraVia file (*.skf)|*.skf||", dialog.Filter);
        Assert.Equal("Open SyraVia file", dialog.Title);
    }
}
