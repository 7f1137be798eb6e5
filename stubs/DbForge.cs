// Stand-in for dbForge Studio's API (the Devart.DbForge assemblies) and for an Oracle server: an
// SQLite file holds the catalog (catalog.sql), so the module's own SQL runs on it unchanged.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Devart.DbForge.Common.Schema;
using Devart.Shell;
using Devart.Shell.Common.Document;
using Mono.Data.Sqlite;

namespace Devart.DbForge
{
    public static class Constants
    {
        public static readonly Guid OracleProviderId = new Guid("8A1C3D52-63E5-4E0B-A4F7-0F4C7B6E9D31");
    }

    public enum OutputLevel { Normal, Detailed }

    public interface IDataConnection
    {
        string Name { get; }
        Guid CategoryId { get; }
        IDataConnectionSupport ConnectionSupport { get; }
    }

    public interface IServerInformation
    {
        object GetProperty(string name);
    }

    public interface IDataConnectionSupport
    {
        IDataConnection DataConnection { get; }
        string Database { get; }
        Guid Provider { get; }
        IServerInformation ServerInformation { get; }
    }

    public interface ISqlExecutor
    {
        string Name { get; set; }
        IDataConnectionSupport ConnectionSupport { get; set; }
        bool ShowErrorMessages { get; set; }
        OutputLevel OutputLevel { get; set; }
        string Moniker { get; set; }
        IErrorProvider ErrorProvider { get; set; }
        string Sql { get; set; }
        void Start(bool wait);
    }

    public interface IOpenSqlDocumentProvider
    {
        void OpenSqlDocument(string text, IDataConnectionSupport connectionSupport, string fileName);
    }

    /// <summary>
    /// An Oracle connection played by an SQLite file; the connected user's schema is its database.
    /// </summary>
    public class OracleDataConnection : IDataConnection, IDataConnectionSupport, IServerInformation
    {
        private readonly string _file;

        public OracleDataConnection(string name, string file, string user)
        {
            Name = name;
            _file = file;
            Database = user;
            CategoryId = Guid.NewGuid();
        }

        /// <summary>Creates the catalog in the file, then runs the given script on it.</summary>
        public static OracleDataConnection Create(string name, string file, string user, string script)
        {
            OracleDataConnection connection = new OracleDataConnection(name, file, user);
            using (Stream catalog = typeof(OracleDataConnection).Assembly.GetManifestResourceStream("catalog.sql"))
                connection.Execute(new StreamReader(catalog).ReadToEnd() + script);
            return connection;
        }

        public string Name { get; private set; }
        public Guid CategoryId { get; set; }
        public string Database { get; private set; }
        public IDataConnectionSupport ConnectionSupport { get { return this; } }
        public IDataConnection DataConnection { get { return this; } }
        public Guid Provider { get { return Constants.OracleProviderId; } }
        public IServerInformation ServerInformation { get { return this; } }

        public object GetProperty(string name)
        {
            if (name != "HasDbaPrivileges")
                throw new ArgumentException(name);
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SESSION_ROLES WHERE ROLE = 'DBA'")) > 0;
        }

        public SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + _file);
            connection.Open();
            return connection;
        }

        public void Execute(string sql, params object[] args)
        {
            using (SqliteConnection connection = Open())
                Command(connection, sql, args).ExecuteNonQuery();
        }

        public object Scalar(string sql, params object[] args)
        {
            using (SqliteConnection connection = Open())
                return Command(connection, sql, args).ExecuteScalar();
        }

        internal static SqliteCommand Command(SqliteConnection connection, string sql, object[] args)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
                command.Parameters.AddWithValue("@p" + i, args[i]);
            return command;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Runs SQL on the connection's file. ALTER ... COMPILE reports the object's rows of DBA_ERRORS
    /// and sets its STATUS to INVALID when there are any, else to VALID.
    /// </summary>
    public class SqlExecutor : ISqlExecutor
    {
        private static readonly Regex Compile = new Regex(@"^\s*ALTER\s+(\w+)\s+""([^""]+)""\.""([^""]+)""\s+COMPILE(\s+BODY)?\s*;?\s*$", RegexOptions.IgnoreCase);

        public string Name { get; set; }
        public IDataConnectionSupport ConnectionSupport { get; set; }
        public bool ShowErrorMessages { get; set; }
        public OutputLevel OutputLevel { get; set; }
        public string Moniker { get; set; }
        public IErrorProvider ErrorProvider { get; set; }
        public string Sql { get; set; }

        public void Start(bool wait)
        {
            OracleDataConnection connection = (OracleDataConnection)ConnectionSupport;
            try
            {
                Match match = Compile.Match(Sql);
                if (!match.Success)
                {
                    connection.Execute(Sql);
                    return;
                }
                string type = match.Groups[1].Value.ToUpperInvariant() + (match.Groups[4].Success ? " BODY" : string.Empty);
                object[] key = { match.Groups[2].Value, match.Groups[3].Value, type };
                const string Where = " WHERE OWNER = @p0 AND {0} = @p1 AND {1} = @p2";
                if (Convert.ToInt32(connection.Scalar("SELECT COUNT(*) FROM DBA_OBJECTS" + string.Format(Where, "OBJECT_NAME", "OBJECT_TYPE"), key)) == 0)
                {
                    ErrorProvider.AddError(ErrorCategory.Error, string.Format("ORA-04043: object {0}.{1} does not exist", key), null, null);
                    return;
                }
                // Unlike Oracle, which recompiles the object's source and records new errors, this
                // stub compiles nothing. It reports the DBA_ERRORS rows already stored for the
                // object and sets STATUS from their count.
                int errors = 0;
                using (SqliteConnection db = connection.Open())
                using (SqliteCommand command = OracleDataConnection.Command(db, "SELECT LINE, POSITION, TEXT FROM DBA_ERRORS" + string.Format(Where, "NAME", "TYPE") + " ORDER BY LINE, POSITION", key))
                using (IDataReader reader = command.ExecuteReader())
                    for (; reader.Read(); errors++)
                        ErrorProvider.AddError(ErrorCategory.Error, string.Format("{0} {1}.{2} ({3}:{4}): {5}", type, key[0], key[1], reader.GetInt32(0), reader.GetInt32(1), reader.GetString(2)), null, null);
                connection.Execute("UPDATE DBA_OBJECTS SET STATUS = @p3" + string.Format(Where, "OBJECT_NAME", "OBJECT_TYPE"), key[0], key[1], key[2], errors > 0 ? "INVALID" : "VALID");
            }
            catch (DbException ex)
            {
                ErrorProvider.AddError(ErrorCategory.Error, ex.Message, null, null);
            }
        }
    }

    /// <summary>Opens a script in a new read-only SQL document of the shell window.</summary>
    public class SqlDocumentProvider : IOpenSqlDocumentProvider
    {
        private static int _count;

        public void OpenSqlDocument(string text, IDataConnectionSupport connectionSupport, string fileName)
        {
            ServiceManager.Windows.CreateDocumentWindow(new SqlDocument(fileName ?? string.Format("SQL{0}.sql", ++_count), text));
        }

        private class SqlDocument : Document
        {
            public SqlDocument(string name, string text)
                : base(null, name, new DocumentView[0])
            {
                Name = name;
                DocumentView view = new DocumentView("Text", name, string.Empty, string.Empty, -1);
                view.Control = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Text = text, Font = new Font(FontFamily.GenericMonospace, 9) };
                RegisterView(view);
                initialView = view.Name;
            }
        }
    }

    public static class DbForgeUtils
    {
        private static readonly Dictionary<string, Image> Images = new Dictionary<string, Image>();

        /// <summary>An image of the object type; the stand-in draws the type's initial.</summary>
        public static Image GetImageByType(string type)
        {
            Image image;
            if (!Images.TryGetValue(type, out image))
            {
                image = new Bitmap(16, 16);
                using (Graphics graphics = Graphics.FromImage(image))
                    graphics.DrawString(type.Substring(0, 1), SystemFonts.DefaultFont, Brushes.SteelBlue, 2, 1);
                Images[type] = image;
            }
            return image;
        }

        public static string GenerateScriptHeader(IDataConnectionSupport connectionSupport, bool withDate)
        {
            StringBuilder header = new StringBuilder();
            header.AppendFormat("-- Connection: {0}", connectionSupport.DataConnection.Name).AppendLine();
            header.AppendFormat("-- Schema: {0}", connectionSupport.Database);
            if (withDate)
                header.AppendLine().AppendFormat("-- Date: {0:yyyy-MM-dd HH:mm}", DateTime.Now);
            return header.ToString();
        }
    }

    /// <summary>Tells a document the category of the connection it follows.</summary>
    public class ConnectionTracker : IDisposable
    {
        public ConnectionTracker(IDocument document)
        {
        }

        public event EventHandler<EventArgs<Guid>> CategoryChanged;

        public void SetDefaultCategory()
        {
            OnCategoryChanged(Guid.Empty);
        }

        public void UpdateCategory(IDataConnection connection)
        {
            OnCategoryChanged(connection.CategoryId);
        }

        private void OnCategoryChanged(Guid category)
        {
            if (CategoryChanged != null)
                CategoryChanged(this, new EventArgs<Guid>(category));
        }

        public void Dispose()
        {
            CategoryChanged = null;
        }
    }
}

namespace Devart.DbForge.Common.Schema
{
    public interface IDbObject
    {
        IDataConnectionSupport ConnectionSupport { get; }
        string Name { get; }
    }

    public interface IDatabase : IDbObject { }

    public interface IDbObjectCollection
    {
        IDataConnectionSupport ConnectionSupport { get; }
        IDbObject OwnerObject { get; }
        string ItemType { get; }
    }

    /// <summary>A schema node of the database explorer.</summary>
    public class SchemaNode : IDatabase
    {
        public SchemaNode(IDataConnectionSupport connectionSupport, string name)
        {
            ConnectionSupport = connectionSupport;
            Name = name;
        }

        public IDataConnectionSupport ConnectionSupport { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>An object folder of a schema node, such as Procedures (item type Procedure).</summary>
    public class ObjectFolder : IDbObjectCollection
    {
        public ObjectFolder(IDbObject owner, string itemType)
        {
            OwnerObject = owner;
            ItemType = itemType;
        }

        public IDataConnectionSupport ConnectionSupport { get { return OwnerObject.ConnectionSupport; } }
        public IDbObject OwnerObject { get; private set; }
        public string ItemType { get; private set; }
    }
}

namespace Devart.DbForge.Common.Oracle
{
    public interface ISchemaObjectNameConverter
    {
        string DoubleStringQuote(string value);
    }

    public class OracleNameConverter : ISchemaObjectNameConverter
    {
        public string DoubleStringQuote(string value)
        {
            return value.Replace("'", "''");
        }
    }

    public static class QueryHelper
    {
        public static void ExecuteReader(IDataConnectionSupport connectionSupport, string sql, Action<IDataReader> read)
        {
            using (SqliteConnection connection = ((OracleDataConnection)connectionSupport).Open())
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            using (IDataReader reader = command.ExecuteReader())
                read(reader);
        }
    }
}

namespace Devart.DbForge.Utils
{
    public static class PopupProviderUtils
    {
        public static IDbObject GetDbObject(object node)
        {
            return node as IDbObject;
        }

        /// <summary>The node as an object folder, of the given item type when one is given.</summary>
        public static IDbObjectCollection GetDbCollection(object node, string itemType)
        {
            IDbObjectCollection collection = node as IDbObjectCollection;
            return collection != null && (itemType == null || collection.ItemType == itemType) ? collection : null;
        }
    }
}
