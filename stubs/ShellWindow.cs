// Stand-in for dbForge Studio's shell window: the Database menu built from the command bars, the
// database explorer, the document tabs and the error list. Only what the module needs to be used.
using System.Drawing;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.Common.Oracle;
using Devart.DbForge.Common.Schema;
using DocumentBase = Devart.Shell.Common.Document.Document;

namespace Devart.Shell
{
    public class ShellWindow : Form
    {
        private static readonly string[,] Folders =
        {
            { GlossaryRes.Functions, "Function" }, { GlossaryRes.Procedures, "Procedure" }, { GlossaryRes.Triggers, "Trigger" },
            { GlossaryRes.Packages, "Package" }, { GlossaryRes.PackageBodies, "PackageBody" }, { GlossaryRes.Types, "ObjectType" },
            { GlossaryRes.TypeBodies, "TypeBody" }
        };

        public readonly TabControl Tabs = new TabControl { Dock = DockStyle.Fill };
        public readonly ErrorList ErrorList = new ErrorList();
        public readonly TreeView Explorer = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ToolStripMenuItem _database = new ToolStripMenuItem("Database");

        public ShellWindow()
        {
            ServiceManager.Start(this);
            Text = "dbForge Studio for Oracle";
            ClientSize = new Size(1100, 700);
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Close", null, (s, e) => CloseActiveDocument());
            _database.DropDownItems.Add("(no commands)");
            _database.DropDownOpening += (s, e) => BuildDatabaseMenu();
            menu.Items.AddRange(new ToolStripItem[] { file, _database });
            SplitContainer main = new SplitContainer { Dock = DockStyle.Fill };
            SplitContainer documents = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            Load += (s, e) =>
            {
                main.SplitterDistance = 240;
                documents.SplitterDistance = 480;
            };
            main.Panel1.Controls.Add(Explorer);
            main.Panel2.Controls.Add(documents);
            documents.Panel1.Controls.Add(Tabs);
            documents.Panel2.Controls.Add(ErrorList.View);
            Controls.Add(main);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // Escape clears the explorer's selection, so a command gets no context.
            Explorer.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Explorer.SelectedNode = null; };
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F5) RefreshActiveDocument(); };
        }

        /// <summary>Opens a connection: its node, its schemas and their object folders in the explorer.</summary>
        public void AddConnection(OracleDataConnection connection)
        {
            ServiceManager.Connections.Add(connection);
            TreeNode node = Explorer.Nodes.Add(connection.Name);
            node.Tag = connection;
            QueryHelper.ExecuteReader(connection, "SELECT OWNER FROM ACCESSIBLE_SCHEMAS ORDER BY OWNER", reader =>
            {
                while (reader.Read())
                {
                    TreeNode schema = node.Nodes.Add(reader.GetString(0));
                    schema.Tag = new SchemaNode(connection, schema.Text);
                    for (int i = 0; i < Folders.GetLength(0); i++)
                        schema.Nodes.Add(Folders[i, 0]).Tag = new ObjectFolder((IDbObject)schema.Tag, Folders[i, 1]);
                }
            });
            node.Expand();
        }

        private void BuildDatabaseMenu()
        {
            _database.DropDownItems.Clear();
            foreach (Command command in ServiceManager.CommandBars.GetCommands("CRDatabaseMenu"))
            {
                Command item = command;
                _database.DropDownItems.Add(item.Text, null, (s, e) =>
                    ServiceManager.Commands.Invoke(item, Explorer.SelectedNode == null ? null : Explorer.SelectedNode.Tag));
            }
        }

        public void CloseActiveDocument()
        {
            DocumentBase document = ServiceManager.Documents.Active as DocumentBase;
            if (document != null)
                ServiceManager.Windows.CloseDocument(document);
        }

        /// <summary>F5: the Refresh command of the active document's shortcut context, through the document.</summary>
        public void RefreshActiveDocument()
        {
            ICommandTarget target = ServiceManager.Documents.Active as ICommandTarget;
            Command command = target == null ? null : ServiceManager.Commands.Find("Refresh", target.ShortcutContext);
            if (command != null)
                ServiceManager.Commands.Invoke(command, null, target);
        }
    }
}
