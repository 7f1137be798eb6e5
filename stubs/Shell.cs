// Stand-in for dbForge Studio's API (the Devart.Shell assembly): the host program is not rebuilt,
// this only lets the module run. Commands, documents, errors, services and small utilities.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.Common.Oracle;
using Devart.Shell.Common;
using DocumentBase = Devart.Shell.Common.Document.Document;

namespace Devart
{
    public static class Guard
    {
        public static void ArgumentNotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void CheckObjectType<T>(object value)
        {
            if (!(value is T))
                throw new ArgumentException(string.Format("{0} is not a {1}", value, typeof(T).Name));
        }
    }

    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) { Value = value; }

        public T Value { get; private set; }
    }

    public static class ObjectExtensions
    {
        public static void TryDispose(this object value)
        {
            IDisposable disposable = value as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }
    }
}

namespace Devart.Shell
{
    public enum IdeType { DbForgeStudio }
    public enum CommandStatus { NotSupported, Supported }
    public enum CommandBehaviour { Default }
    public enum ErrorCategory { Error, Warning, Message }

    public delegate void CommandHandler(ICommand command, ref CommandStatus status, object instance);

    public interface ICommand
    {
        string Name { get; }
        string Group { get; }
        bool Visible { get; set; }
        bool Enabled { get; set; }
    }

    public interface ICommandTarget
    {
        string ShortcutContext { get; }
        void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update);
        CommandStatus UpdateCommand(ICommand command, object instance);
        CommandStatus InvokeCommand(ICommand command, object instance);
    }

    public interface IModule
    {
        void Attach();
        void SetupUI();
    }

    public interface IToolWindowControl { }

    public interface ICommandService
    {
        void RegisterCommandGroup(string group, Guid targetId);
        ICommand AddCommand(string name, string group, string category, string text, string description, int imageIndex, CommandBehaviour behaviour);
    }

    public interface IDocument
    {
        string Name { get; }
        string Moniker { get; }
    }

    public interface IDocumentViewControl
    {
        IDocument Document { get; set; }
    }

    public interface IError
    {
        IErrorProvider Provider { get; }
        string Text { get; }
    }

    public interface IErrorProvider
    {
        IError AddError(ErrorCategory category, string description, string uniqueErrorId, object userData);
        bool CanNavigate(IError error);
        void NavigateToError(IError error);
        void OnRemoveError(IError error);
    }

    public interface IErrorReportService
    {
        bool IsMessageException(object sender, Exception exception);
    }

    public interface ILaysenseInfo
    {
        void ValidateLaysense(int feature);
    }

    public struct TextSpan
    {
        public static readonly TextSpan Empty = new TextSpan();
    }

    /// <summary>An error meant for the user: its message is shown as it is.</summary>
    public class MessageException : Exception
    {
        public MessageException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute
    {
        public MaxLengthAttribute(int length) { Length = length; }

        public int Length { get; private set; }
    }

    /// <summary>Names a static string property of a resource type.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StringResourceAttribute : Attribute
    {
        private readonly Type _resourceType;
        private readonly string _name;

        public StringResourceAttribute(Type resourceType, string name)
        {
            _resourceType = resourceType;
            _name = name;
        }

        public string GetValue()
        {
            PropertyInfo property = _resourceType.GetProperty(_name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return (string)property.GetValue(null, null);
        }
    }

    public static class GlossaryRes
    {
        public const string Functions = "Functions";
        public const string Procedures = "Procedures";
        public const string Triggers = "Triggers";
        public const string Packages = "Packages";
        public const string PackageBodies = "Package Bodies";
        public const string Types = "Types";
        public const string TypeBodies = "Type Bodies";
        public const string CsvFileFilter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
    }

    /// <summary>The product: no licence can be had here, so every feature check is refused.</summary>
    public class ProductInfo : ILaysenseInfo
    {
        public void ValidateLaysense(int feature)
        {
            throw new MessageException(string.Format("Feature {0} needs a valid licence of dbForge Studio for Oracle; none was found.", feature));
        }
    }

    public class ShellInfo
    {
        public IdeType IdeType { get { return IdeType.DbForgeStudio; } }

        public object ProductInfo { get { return new ProductInfo(); } }
    }

    public class Command : ICommand
    {
        public Command(string name, string group, string text)
        {
            Name = name;
            Group = group;
            Text = text;
        }

        public string Name { get; private set; }
        public string Group { get; private set; }
        public string Text { get; private set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>Commands by name and group; a group's commands go to the module that owns it.</summary>
    public class CommandService : ICommandService
    {
        private readonly Dictionary<string, Guid> _groups = new Dictionary<string, Guid>();
        private readonly List<Command> _commands = new List<Command>();

        public void RegisterCommandGroup(string group, Guid targetId)
        {
            _groups[group] = targetId;
        }

        public ICommand AddCommand(string name, string group, string category, string text, string description, int imageIndex, CommandBehaviour behaviour)
        {
            Command command = new Command(name, group, text);
            _commands.Add(command);
            return command;
        }

        public Command Find(string name, string group)
        {
            return _commands.FirstOrDefault(c => c.Name == name && c.Group == group);
        }

        /// <summary>Updates the command on its target, given the context, and invokes it when enabled.</summary>
        public CommandStatus Invoke(ICommand command, object context, ICommandTarget target = null)
        {
            target = target ?? (ICommandTarget)ServiceManager.Modules[_groups[command.Group]];
            command.Enabled = false;
            if (target.UpdateCommand(command, context) == CommandStatus.Supported && command.Enabled)
                return target.InvokeCommand(command, context);
            return CommandStatus.NotSupported;
        }
    }

    public enum CommandBarControlType { Button }

    [Flags]
    public enum CommandBarItemFlags { None = 0 }

    public class CommandBars
    {
        private readonly List<Tuple<string, string, string, int>> _controls = new List<Tuple<string, string, string, int>>();

        public void AddBarControl(CommandBarControlType type, string commandName, string group, string barName, int position, CommandBarItemFlags flags)
        {
            _controls.Add(Tuple.Create(barName, commandName, group, position));
        }

        /// <summary>The commands placed on a bar, in their order.</summary>
        public IEnumerable<Command> GetCommands(string barName)
        {
            return _controls.Where(c => c.Item1 == barName).OrderBy(c => c.Item4)
                .Select(c => ServiceManager.Commands.Find(c.Item2, c.Item3));
        }
    }

    /// <summary>A document's tab in the shell window.</summary>
    public class DocumentWindow
    {
        private readonly DocumentBase _document;
        private readonly TabPage _tab;

        public DocumentWindow(DocumentBase document, TabPage tab)
        {
            _document = document;
            _tab = tab;
        }

        public string Caption
        {
            get { return _tab.Text; }
            set { _tab.Text = value; }
        }

        public void Activate()
        {
            ((TabControl)_tab.Parent).SelectedTab = _tab;
        }

        public void OnDocumentStateChanged()
        {
            _tab.ToolTipText = _document.Moniker;
        }
    }

    public class DocumentManager : List<IDocument>
    {
        public IDocument FindDocument(string name)
        {
            return Find(d => d.Name == name);
        }

        public IDocument Active
        {
            get
            {
                TabPage tab = ServiceManager.MainWindow.Tabs.SelectedTab;
                return tab == null ? null : (IDocument)tab.Tag;
            }
        }
    }

    public class WindowManager
    {
        /// <summary>Shows the document's initial view as a tab of the shell window.</summary>
        public void CreateDocumentWindow(DocumentBase document)
        {
            TabPage tab = new TabPage(document.Name);
            tab.Tag = document;
            Control view = document.InitialView.Control;
            view.Dock = DockStyle.Fill;
            tab.Controls.Add(view);
            ServiceManager.MainWindow.Tabs.TabPages.Add(tab);
            ServiceManager.Documents.Add(document);
            document.Window = new DocumentWindow(document, tab);
            document.Window.Activate();
        }

        public void CloseDocument(DocumentBase document)
        {
            document.OnClose();
            ServiceManager.Documents.Remove(document);
            TabControl tabs = ServiceManager.MainWindow.Tabs;
            tabs.TabPages.Remove(tabs.TabPages.Cast<TabPage>().First(t => t.Tag == document));
            document.Dispose();
        }
    }

    /// <summary>The error list: entries from any thread, shown in the shell window.</summary>
    public class ErrorList
    {
        public readonly ListView View = new ListView { View = System.Windows.Forms.View.Details, FullRowSelect = true, Dock = DockStyle.Fill };

        public ErrorList()
        {
            View.Columns.Add("Description", 600);
            View.Columns.Add("File", 200);
            View.DoubleClick += (s, e) => { if (View.SelectedItems.Count > 0) Navigate((IError)View.SelectedItems[0].Tag); };
        }

        public List<IError> Errors
        {
            get { return View.Items.Cast<ListViewItem>().Select(i => (IError)i.Tag).ToList(); }
        }

        public ErrorList Window { get { return this; } }

        public void Activate()
        {
            View.Focus();
        }

        public void Add(IError error)
        {
            if (View.InvokeRequired)
            {
                View.Invoke((MethodInvoker)(() => Add(error)));
                return;
            }
            Error entry = error as Error;
            View.Items.Add(new ListViewItem(new[] { error.Text, entry == null ? string.Empty : entry.FileName }) { Tag = error });
        }

        public void RemoveErrors(IErrorProvider provider)
        {
            foreach (ListViewItem item in View.Items.Cast<ListViewItem>().Where(i => ((IError)i.Tag).Provider == provider).ToList())
            {
                View.Items.Remove(item);
                provider.OnRemoveError((IError)item.Tag);
            }
        }

        public void Navigate(IError error)
        {
            if (error.Provider.CanNavigate(error))
                error.Provider.NavigateToError(error);
        }
    }

    public class ImageService
    {
        private readonly ImageList _images = new ImageList();

        public int GetImageIndex(Image image, int overlayIndex)
        {
            int index = _images.Images.IndexOf(image);
            if (index < 0)
            {
                _images.Images.Add(image);
                index = _images.Images.Count - 1;
            }
            return index;
        }
    }

    public class ErrorReportService : IErrorReportService
    {
        public bool IsMessageException(object sender, Exception exception)
        {
            return exception is MessageException || exception is DbException;
        }
    }

    /// <summary>Creates services by type, handing on the caller's arguments.</summary>
    public class IocContainer
    {
        private readonly Dictionary<Type, Func<object[], object>> _factories = new Dictionary<Type, Func<object[], object>>();

        public void Register<T>(Func<object[], object> factory)
        {
            _factories[typeof(T)] = factory;
        }

        public T Resolve<T>(object[] args)
        {
            return (T)_factories[typeof(T)](args);
        }
    }

    public static class IocContainerExtentions
    {
        public static T Resolve<T>(this IocContainer container)
        {
            return container.Resolve<T>(new object[0]);
        }
    }

    /// <summary>
    /// The host's services. A new shell window starts them anew, so each window is one run of the host.
    /// </summary>
    public static class ServiceManager
    {
        public static ShellWindow MainWindow { get; private set; }
        public static ISynchronizeInvoke SyncInvoke { get { return MainWindow; } }
        public static ErrorList ErrorList { get; private set; }
        public static ShellInfo Shell { get; private set; }
        public static CommandService Commands { get; private set; }
        public static CommandBars CommandBars { get; private set; }
        public static DocumentManager Documents { get; private set; }
        public static WindowManager Windows { get; private set; }
        public static ImageService Images { get; private set; }
        public static List<IDataConnection> Connections { get; private set; }
        public static Dictionary<Guid, IocContainer> Container { get; private set; }
        public static Dictionary<Guid, IModule> Modules { get; private set; }
        private static Dictionary<Type, object> _services;

        internal static void Start(ShellWindow window)
        {
            MainWindow = window;
            ErrorList = window.ErrorList;
            Shell = new ShellInfo();
            Commands = new CommandService();
            CommandBars = new CommandBars();
            Documents = new DocumentManager();
            Windows = new WindowManager();
            Images = new ImageService();
            Connections = new List<IDataConnection>();
            Modules = new Dictionary<Guid, IModule>();
            _services = new Dictionary<Type, object> { { typeof(IErrorReportService), new ErrorReportService() } };
            IocContainer oracle = new IocContainer();
            oracle.Register<ISchemaObjectNameConverter>(args => new OracleNameConverter());
            oracle.Register<ISqlExecutor>(args => new SqlExecutor());
            oracle.Register<IOpenSqlDocumentProvider>(args => new SqlDocumentProvider());
            Container = new Dictionary<Guid, IocContainer> { { Constants.OracleProviderId, oracle } };
        }

        public static IocContainer GetContainer(Guid providerId)
        {
            return Container[providerId];
        }

        public static T GetService<T>()
        {
            return (T)_services[typeof(T)];
        }

        /// <summary>Loads a module as the host does: every IModule type is created, attached and set up.</summary>
        public static void LoadModules(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract))
            {
                IModule module = (IModule)Activator.CreateInstance(type, true);
                Modules[type.GUID] = module;
                module.Attach();
                module.SetupUI();
            }
        }

        public static void HandleExceptionThreadSafe(object sender, Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }
}

namespace Devart.Shell.Common
{
    public class Error : IError
    {
        public Error(IErrorProvider provider, ErrorCategory category, string text, string fileName, TextSpan span)
        {
            Provider = provider;
            Category = category;
            Text = text;
            FileName = fileName;
        }

        public IErrorProvider Provider { get; private set; }
        public ErrorCategory Category { get; private set; }
        public string Text { get; private set; }
        public string FileName { get; private set; }
    }

    /// <summary>Command handlers by name and group.</summary>
    public class CommandTargetHelper
    {
        private readonly Dictionary<string, CommandHandler[]> _handlers = new Dictionary<string, CommandHandler[]>();

        public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update)
        {
            _handlers[commandGroup + "." + commandName] = new[] { invoke, update };
        }

        public CommandStatus InvokeCommand(ICommand command, object instance)
        {
            return Call(command, instance, 0);
        }

        public CommandStatus UpdateCommand(ICommand command, object instance)
        {
            return Call(command, instance, 1);
        }

        private CommandStatus Call(ICommand command, object instance, int which)
        {
            CommandHandler[] handlers;
            if (!_handlers.TryGetValue(command.Group + "." + command.Name, out handlers))
                return CommandStatus.NotSupported;
            CommandStatus status = CommandStatus.Supported;
            handlers[which](command, ref status, instance);
            return status;
        }
    }
}

namespace Devart.Shell.Common.Document
{
    public class DocumentView
    {
        public DocumentView(string name, string caption, string description, string helpKeyword, int imageIndex)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public Control Control { get; set; }
    }

    public class Document : IDocument, IDisposable
    {
        protected string initialView;
        private readonly List<DocumentView> _views;

        protected Document(object owner, string fileName, DocumentView[] views)
        {
            _views = new List<DocumentView>(views);
        }

        public string Name { get; set; }
        public virtual string Moniker { get { return Name; } }
        public Guid CategoryId { get; set; }
        public int ImageId { get; set; }
        public DocumentWindow Window { get; internal set; }

        public DocumentView InitialView
        {
            get { return _views.First(v => v.Name == initialView); }
        }

        protected void RegisterView(DocumentView view)
        {
            _views.Add(view);
        }

        public virtual void OnClose()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                foreach (DocumentView view in _views)
                    view.Control.Dispose();
        }
    }
}

namespace Devart.Shell.Common.Utils
{
    public static class MiscUtils
    {
        public static void SetDataToClipboard(object data, string format)
        {
            Clipboard.SetData(format, data);
        }
    }

    public static class RegUtils
    {
        public static string GetDocumentDirectoryFromRegistry()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
    }

    public static class FileUtils
    {
        public static string ValidateDocumentName(string name)
        {
            return string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }
    }
}

namespace Devart.Shell.Controls
{
    public class ToolWindowControl : UserControl, IToolWindowControl
    {
        public virtual string ShortcutContext { get { return string.Empty; } }
    }
}
