/*
 * Adds an Oracle command for compiling invalid objects, opens one compile manager document per
 * connection name, and loads the objects that document lists. SetupUI registers the command group,
 * the ShowCompileManager and Refresh commands and, in dbForge Studio, a menu button. Attach then
 * routes the ShowCompileManager handlers through a CommandTargetHelper. On invoke, the selected
 * item (a database object, an object collection or a connection) becomes an
 * OracleConnectionProvider with schema and object-type filters. ObjectListLoader turns those
 * filters into a dictionary query and splits the rows in the shared CompileContext selection into
 * objects to compile and objects left out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using System.Threading;
using Devart;
using Devart.DbForge;
using Devart.DbForge.Oracle;
using Devart.DbForge.Common.Oracle;
using Devart.DbForge.Common.Schema;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Controls;
using Devart.DbForge.Utils;
using CompileContexts;
using CompileManagerDocuments;
using CompileManagerUi;
using ConnectionProviders;
using DbObjects;

namespace Devart.DbForge.CompileManager
{
    [Guid("03D3FA8A-6F39-4D21-8A2A-7EC723B5DFB2")]
    internal class OracleCompileManagerModule : IModule, ICommandTarget
    {
        /// <summary>
        /// Created only in Attach. RegisterCommandHandlers, InvokeCommand and UpdateCommand all
        /// dereference it, so calling them before Attach throws NullReferenceException.
        /// </summary>
        private CommandTargetHelper commandTargetHelper;

        Guid provider = Constants.OracleProviderId;

        #region IModule Members

        public string ShortcutContext
        {
            get { return string.Empty; }
        }

        public void Attach()
        {
            commandTargetHelper = new CommandTargetHelper();
            // The command and group names must match those passed to AddCommand in SetupUI, or the
            // shell's command would not reach these handlers.
            RegisterCommandHandlers("ShowCompileManager", "CompileManager", ShowCompileManager_Invoke, ShowCompileManager_Update);
        }

        public IToolWindowControl CreateToolWindowControl(Guid windowId)
        {
            throw new NotImplementedException();
        }

        public void Detach()
        {
        }

        public object GetService(Guid serviceId)
        {
            throw new NotImplementedException();
        }

        public void SetupUI()
        {
            ICommandService commands = ServiceManager.Commands;
            // The group is keyed by the value of this class's Guid attribute.
            commands.RegisterCommandGroup("CompileManager", typeof(OracleCompileManagerModule).GUID);

            // Image index 1356 is the same value given to ImageId on new documents in
            // ShowCompileManager_Invoke.
            commands.AddCommand("ShowCompileManager", "CompileManager",
                "Database", OracleCompileManagerSR.CompileInvalidObjectsText, OracleCompileManagerSR.CompileInvalidObjectsDescription,
                1356, CommandBehaviour.Default);

            commands.AddCommand("Refresh", "CompileManager", "CompileManager",
                string.Empty, string.Empty, -1, CommandBehaviour.Default);

            // The menu button is added only for the DbForgeStudio IDE type. Other IDE types get
            // the command but no bar control from this method.
            if (ServiceManager.Shell.IdeType == IdeType.DbForgeStudio)
            {
                ServiceManager.CommandBars.AddBarControl(CommandBarControlType.Button, "ShowCompileManager", "CompileManager",
                    "CRDatabaseMenu", 410, CommandBarItemFlags.None);
            }
        }

        #endregion

        #region ICommandTarget Members

        public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update)
        {
            commandTargetHelper.RegisterCommandHandlers(commandName, commandGroup, invoke, update);
        }

        public CommandStatus InvokeCommand(ICommand command, object instance)
        {
            return commandTargetHelper.InvokeCommand(command, instance);
        }

        public CommandStatus UpdateCommand(ICommand command, object instance)
        {
            return commandTargetHelper.UpdateCommand(command, instance);
        }

        private void ShowCompileManager_Update(ICommand command, ref CommandStatus status, object instance)
        {
            // The command is always shown and enabled, whatever is selected. When CreateLink finds
            // nothing usable, invoking it opens a document without a link.
            command.Visible = command.Enabled = true;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Maps collection item type names to Oracle OBJECT_TYPE values for the loader's IN list.
        /// For example, "ArrayType", "TableType" and "ObjectType" all give "TYPE". An unknown name
        /// throws ArgumentException, which leaves the invoke handler uncaught here.
        /// </summary>
        private static string GetCompileObjectType(string dbObjectType)
        {
            switch (dbObjectType)
            {
                case "Trigger": return "TRIGGER";
                case "Procedure": return "PROCEDURE";
                case "Function": return "FUNCTION";
                case "Package": return "PACKAGE";
                case "ArrayType":
                case "TableType":
                case "ObjectType": return "TYPE";
                case "PackageBody": return "PACKAGE BODY";
                case "TypeBody": return "TYPE BODY";
                default: throw new ArgumentException(dbObjectType);
            }
        }
        private void ShowCompileManager_Invoke(ICommand command, ref CommandStatus status, object instance)
        {
            OracleConnectionProvider link = CreateLink(instance);

            // The name is built from the connection name, or from null when there is no link.
            // Invoking again for the same connection finds the existing document and only
            // activates its window, so that document's filters stay as first applied, even if the
            // new selection would give different ones.
            string documentName = CompileManagerDocument.BuildDocumentName(link != null ? link.ConnectionSupport.DataConnection.Name : null);
            var document = ServiceManager.Documents.FindDocument(documentName) as CompileManagerDocument;
            if (document == null)
            {
                document = new CompileManagerDocument(documentName);
                document.ImageId = 1356;
                // ApplyLink runs only for a newly created document and only when a link was found.
                if (link != null)
                    document.ApplyLink(link);
                ServiceManager.Windows.CreateDocumentWindow(document);
            }
            else
            {
                document.Window.Activate();
            }
        }

        /// <summary>
        /// Checks the argument as a database object first, then as an object collection, then as a
        /// data connection. The first match decides the filters, and null is returned when none
        /// match.
        /// </summary>
        private static OracleConnectionProvider CreateLink(object @object)
        {
            IDbObject dbObject = PopupProviderUtils.GetDbObject(@object);
            if (dbObject != null)
                return CreateLink(dbObject);

            IDbObjectCollection dbCollection = PopupProviderUtils.GetDbCollection(@object, null);
            if (dbCollection != null)
                return CreateLink(dbCollection);

            IDataConnection dataConnection = @object as IDataConnection;
            if (dataConnection != null)
                return CreateLink(dataConnection);

            return null;
        }

        private static OracleConnectionProvider CreateLink(IDbObject dbObject)
        {
            // After the IDatabase check, the object's Name is the only owner filter. Every name in
            // CompileManagerPresenter.ObjectTypeNames is copied as an object filter.
            Guard.CheckObjectType<IDatabase>(dbObject);
            IDataConnectionSupport ds = dbObject.ConnectionSupport;
            OracleConnectionProvider link = new OracleConnectionProvider();
            link.ConnectionSupport = ds;
            link.SchemaFilters = new List<string> { dbObject.Name };
            link.ObjectFilters = new List<string>(CompileManagerPresenter.ObjectTypeNames);
            return link;
        }

        private static OracleConnectionProvider CreateLink(IDbObjectCollection dbObjectCollection)
        {
            IDataConnectionSupport ds = dbObjectCollection.ConnectionSupport;
            OracleConnectionProvider link = new OracleConnectionProvider();
            link.ConnectionSupport = ds;
            // A collection narrows the query to its owner's schema and a single type. For example,
            // "PackageBody" items owned by schema S give SchemaFilters {S} and ObjectFilters
            // {"PACKAGE BODY"}.
            link.SchemaFilters = new List<string> { dbObjectCollection.OwnerObject.Name };
            link.ObjectFilters = new List<string> { GetCompileObjectType(dbObjectCollection.ItemType) };
            return link;
        }
        internal static OracleConnectionProvider CreateLink(IDataConnection dataConnection)
        {
            IDataConnectionSupport dcs = dataConnection.ConnectionSupport;
            OracleConnectionProvider link = new OracleConnectionProvider();
            link.ConnectionSupport = dcs;
            // For a whole connection, the value of dcs.Database is used as the owner filter, with
            // all type names.
            link.SchemaFilters = new List<string> { dcs.Database };
            link.ObjectFilters = new List<string>(CompileManagerPresenter.ObjectTypeNames);
            return link;
        }
        #endregion
    }
}

namespace ObjectLoading
{
    internal class ObjectListLoader : ObjectLoadOperation
    {
        public ObjectListLoader(CompileContext context)
            : base(context)
        {
        }

        protected override void Execute(CancellationToken token)
        {
            // The unboxing cast throws if the property is not a boxed bool. DBA_OBJECTS covers
            // every schema, while ALL_OBJECTS lists only objects the current user can access.
            bool hasDbaPrivileges = (bool)Context.Provider.ConnectionSupport.ServerInformation.GetProperty("HasDbaPrivileges");
            string objectView = hasDbaPrivileges ? "DBA_OBJECTS" : "ALL_OBJECTS";
            ISchemaObjectNameConverter nameConverter = ServiceManager.GetContainer(Context.Provider.ConnectionSupport.Provider).Resolve<ISchemaObjectNameConverter>();
            // ObjectFilters are joined as quoted literals for the OBJECT_TYPE IN list, e.g.
            // "PROCEDURE" and "PACKAGE BODY" give 'PROCEDURE', 'PACKAGE BODY'. An empty list
            // yields IN(), which the server rejects as a syntax error.
            string objectTypes = Context.Provider.ObjectFilters.Aggregate(new StringBuilder(), 
                (a, b) => a.AppendFormat("{0}'{1}'",
                a.Length > 0 ? ", " : null, b)).ToString();
            // Owners pass through the name converter's DoubleStringQuote before being wrapped in
            // quotes, whereas object types are inserted as given. An empty SchemaFilters list
            // likewise produces IN().
            string owners = Context.Provider.SchemaFilters.Aggregate(new StringBuilder(), 
                (a, b) => a.AppendFormat("{0}'{1}'", 
                a.Length > 0 ? ", " : null, nameConverter.DoubleStringQuote(b))).ToString();
            // The ORDER BY sets the order in which nodes are appended to the two selection lists:
            // by owner, then type, then name.
            string sql = string.Format(@"SELECT OWNER, OBJECT_NAME, OBJECT_TYPE, STATUS FROM {0}
WHERE OBJECT_TYPE IN({1}) AND OWNER IN({2})
ORDER BY OWNER, OBJECT_TYPE, OBJECT_NAME", objectView, objectTypes, owners);

            QueryHelper.ExecuteReader(Context.Provider.ConnectionSupport, sql, delegate(IDataReader reader)
            {
                // Both lists are emptied before filling, so a reload replaces earlier results
                // instead of appending to them.
                Context.Selection.SelectedObjects.Clear();
                Context.Selection.ExcludedObjects.Clear();

                while (reader.Read())
                {
                    // Cancellation is checked once per row. Cancelling mid-read throws
                    // OperationCanceledException and leaves the lists holding only the rows read
                    // so far.
                    token.ThrowIfCancellationRequested();
                    var node = new DbObjectInfo();
                    node.Name = reader.GetString(reader.GetOrdinal("OBJECT_NAME"));
                    node.Type = reader.GetString(reader.GetOrdinal("OBJECT_TYPE"));
                    node.Schema = reader.GetString(reader.GetOrdinal("OWNER"));
                    node.Status = reader.GetString(reader.GetOrdinal("STATUS"));
                    // The status is compared case-insensitively. VALID objects are unchecked and
                    // excluded; any other status, such as INVALID, is checked and selected for
                    // compiling.
                    if (string.Compare(node.Status, "VALID", true) == 0)
                    {
                        node.Kind = ObjectType.Unchecked;
                        Context.Selection.ExcludedObjects.Add(node);
                    }
                    else
                    {
                        node.Kind = ObjectType.Checked;
                        Context.Selection.SelectedObjects.Add(node);
                    }
                }
            });
        }
    }
}
