// Stands in for MMC (mmc.exe), which this machine lacks: it does MMC's part for a snap-in. It
// loads the snap-in assembly named on the command line, creates the SnapIn subclass whose
// SnapInSettings Guid is given (or the only one there), initializes it, shows its scope tree in a
// plain window with the selected node's actions beside it, and triggers the action picked
// (double-click or Enter). F5 shows the tree again; closing the window shuts the snap-in down.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("Usage: mmc <snap-in assembly> [snap-in guid]");
            return 1;
        }
        string path = Path.GetFullPath(args[0]);
        if (AppDomain.CurrentDomain.IsDefaultAppDomain())
        {
            // Each snap-in runs in an application domain of its own, based in its folder and
            // configured by its assembly's .config file when it has one.
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(path) };
            if (File.Exists(path + ".config"))
                setup.ConfigurationFile = path + ".config";
            return AppDomain.CreateDomain("snap-in", null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, args);
        }
        Assembly assembly = Assembly.LoadFrom(path);
        Type type = assembly.GetExportedTypes().Single(t => t.IsSubclassOf(typeof(SnapIn)) && !t.IsAbstract
            && (args.Length < 2 || t.GetCustomAttribute<SnapInSettingsAttribute>().Guid == new Guid(args[1])));
        SnapInSettingsAttribute settings = type.GetCustomAttribute<SnapInSettingsAttribute>();

        SnapIn snapIn = (SnapIn)Activator.CreateInstance(type);
        snapIn.Initialize();

        Form window = new Form { Text = settings.DisplayName, Width = 900, Height = 600, KeyPreview = true };
        ListBox actions = new ListBox { Dock = DockStyle.Fill, DisplayMember = "DisplayName" };
        TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 520, HideSelection = false };
        window.Controls.Add(actions);
        window.Controls.Add(tree);

        tree.AfterSelect += (sender, e) =>
        {
            actions.Items.Clear();
            actions.Items.AddRange(((ScopeNode)e.Node.Tag).ActionsPaneItems.OfType<Microsoft.ManagementConsole.Action>().ToArray());
        };
        EventHandler trigger = (sender, e) =>
        {
            var action = actions.SelectedItem as Microsoft.ManagementConsole.Action;
            if (action != null && tree.SelectedNode != null)
                ((ScopeNode)tree.SelectedNode.Tag).DoAction(action);
        };
        actions.DoubleClick += trigger;
        actions.KeyDown += (sender, e) => { if (e.KeyCode == Keys.Enter) trigger(sender, e); };
        window.KeyDown += (sender, e) => { if (e.KeyCode == Keys.F5) Show(tree, snapIn.RootNode); };
        window.FormClosed += (sender, e) => snapIn.Shutdown();

        Show(tree, snapIn.RootNode);
        Application.Run(window);
        return 0;
    }

    static void Show(TreeView tree, ScopeNode root)
    {
        tree.Nodes.Clear();
        tree.Nodes.Add(Add(root));
        tree.ExpandAll();
    }

    static TreeNode Add(ScopeNode node)
    {
        TreeNode shown = new TreeNode(node.DisplayName) { Tag = node };
        foreach (ScopeNode child in node.Children)
            shown.Nodes.Add(Add(child));
        return shown;
    }
}
