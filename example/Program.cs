/*
 * Runs the SyraVia skinning engine over a small WinForms form and prints the return of each engine
 * call. The static Init comes first and the static Terminate last, after Application.Run returns.
 * Between them a component gets a skin file and licence details, and the form's Shown handler
 * drives the licence, load, decorate, update and skin-change calls, removes a control and exits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorbeRel;

// A form skinned by SyraVia, as a program that drops the component on its form does it.
// Each call's return is printed: 1 is the engine's success code, 0 its error code.
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Console.WriteLine("SyraVia.Init() = " + SyraVia.Init());

        Form form = new Form();
        form.Text = "SyraVia example";
        // The main menu, the coloured list item, the tree, the checked box and the label image
        // give the skinned form a menu and controls with states of the kinds the callback tests
        // query.
        form.Menu = new MainMenu(new MenuItem[] { new MenuItem("&File") });
        ListView list = new ListView();
        list.View = View.Details;
        list.Columns.Add("Name");
        list.Items.Add("first").ForeColor = Color.Red;
        list.Items.Add("second");
        list.Bounds = new Rectangle(10, 10, 200, 80);
        TreeView tree = new TreeView();
        tree.Nodes.Add("root").Nodes.Add("child");
        tree.Bounds = new Rectangle(10, 100, 200, 80);
        CheckBox check = new CheckBox();
        check.Text = "Check";
        check.Checked = true;
        check.Bounds = new Rectangle(220, 10, 100, 24);
        Label label = new Label();
        label.Image = new Bitmap(16, 16);
        label.Bounds = new Rectangle(220, 40, 100, 24);
        form.Controls.AddRange(new Control[] { list, tree, check, label });

        SyraVia skin = new SyraVia();
        skin.SkinFile = "Example.skf";
        skin.RegName = "Example user";
        skin.Company = "Example company";
        skin.Email = "user@example.org";
        skin.LicenKey = "no-such-key";
        Application.ApplicationExit += delegate
        {
            // OnApplicationExit has deinitialised the decoration before this handler runs.
            Console.WriteLine("ApplicationExit: DeInitDecoration() again = " + skin.DeInitDecoration());
        };

        // Shown fires once the form is first displayed, when the form and its children already
        // have window handles to pass to the engine.
        form.Shown += delegate
        {
            Console.WriteLine("InitLicenKeys() = " + skin.InitLicenKeys(skin.RegName, skin.Company, skin.Email, skin.LicenKey) + " (licence refused)");
            skin.InitSCComponent();
            Console.WriteLine("InitSCComponent(): skin " + skin.SkinFile + " loaded and applied, UpdateControl(1) = " + skin.UpdateControl(1));
            Console.WriteLine("DoDecorate(form) = " + skin.DoDecorate(form.Handle.ToInt32()));
            Console.WriteLine("UpdateWindow(label) = " + skin.UpdateWindow(label.Handle.ToInt32()));
            Console.WriteLine("ChengeSkinForComponent() = " + skin.ChengeSkinForComponent(skin.SkinFile));
            Console.WriteLine("removing the label from the form");
            // The form held four controls, so the next line prints 3.
            form.Controls.Remove(label);
            Console.WriteLine("controls left on the form: " + form.Controls.Count);
            // Exit closes the form so Run returns, raising ApplicationExit on the way, and
            // Terminate runs only after that.
            Application.Exit();
        };
        Application.Run(form);

        Console.WriteLine("SyraVia.Terminate() = " + SyraVia.Terminate());
    }
}
