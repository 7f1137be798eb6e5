/*
 * Document that hosts the invalid-object manager view and acts as error provider for its compile
 * runs. The constructor builds the view control, registers it as the document's view and
 * subscribes to connection and category changes. When the view reports a new connection, the
 * document renames itself to a unique title and takes the connection's category. Commands are
 * passed on to the view. Compile errors go to the shared error list tagged with their object, so
 * navigating an error focuses that object in the view.
 */
using System;
using System.ComponentModel;
using CompileManagerViews;
using ConnectionMetadata;
using DbObjects;
using Devart;
using Devart.DbForge;
using Devart.Shell;
using Devart.Shell.Common.Document;
using Startup.Guard;

namespace CompileManagerDocuments
{
    class CompileManagerDocument : Document, ICommandTarget, IErrorProvider
    {
        private string _moniker;
        private CompileManagerViewControl _design;
        private ConnectionTracker _connectionTracker;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CompileManagerDocument(string caption)
            : base(null, null, new DocumentView[0])
        {
            StartupGuard.EnsureWorkerStarted();
            this.Name = _moniker = caption;

            _design = new CompileManagerViewControl();
            _design.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            _design.Document = this;
            _design.CompileManagerView.ConnectionsChanged += OnConnectionsChanged;

            DocumentView designView = new DocumentView("Design", String.Empty, String.Empty, String.Empty, -1);
            designView.Control = _design;

            this.RegisterView(designView);
            // The registered view is also the initial one, so the document opens on it.
            this.initialView = designView.Name;

            _connectionTracker = new ConnectionTracker(this);
            _connectionTracker.CategoryChanged += OnCategoryChanged;
        }

        public override string Moniker
        {
            get
            {
                return _moniker;
            }
        }

        public override void OnClose()
        {
            base.OnClose();
            // Errors this document added to the shared list are removed after the base close
            // handling.
            ServiceManager.ErrorList.RemoveErrors(this);
        }

        public static string BuildDocumentName(string connectionName)
        {
            return GetDocumentTitle("Invalid Object Manager", connectionName);
        }

        private static string GetDocumentTitle(string baseTitle, string connectionName)
        {
            // Example: connection "Prod" gives "Invalid Object Manager (Prod)"; a null or empty
            // name gives the base title alone.
            return baseTitle + (!String.IsNullOrEmpty(connectionName) ? String.Format(" ({0})", connectionName) : String.Empty);
        }

        public void ApplyLink(IConnectionInfo link)
        {
            _design.CompileManagerView.SetDocument(this);
            _design.CompileManagerView.ShowCompileManagerTab(link);
        }

        protected override void Dispose(bool disposing)
        {
            // The tracker is disposed before base disposal, whatever the value of disposing.
            _connectionTracker.Dispose();
            base.Dispose(disposing);
        }

        private void OnCategoryChanged(object sender, EventArgs<Guid> e)
        {
            this.CategoryId = e.Value;
        }

        private void OnConnectionsChanged(object sender, IConnectionInfo link)
        {
            Guard.ArgumentNotNull(link, "link");

            _design.CompileManagerView.SetDocument(this);

            IDataConnection dataConnection = link.ConnectionSupport == null ? null : link.ConnectionSupport.DataConnection;

            int counter = 0;
            // Tries numbered titles until no open document has that caption. With connection
            // "Prod" it tries "Invalid Object Manager (Prod)" first, then "Invalid Object Manager
            // 1 (Prod)", and so on.
            while (true)
            {
                string captionBase = "Invalid Object Manager" + (counter == 0 ? String.Empty : " " + counter);
                string caption = GetDocumentTitle(captionBase, dataConnection == null ? String.Empty : link.ConnectionSupport.DataConnection.Name);

                IDocument document = ServiceManager.Documents.FindDocument(caption);

                if (document == null)
                {
                    this.Name = caption;
                    this._moniker = caption;
                    break;
                }
                counter += 1;
            }
            // Without a data connection the tracker falls back to its default category and the
            // document's category is cleared to Guid.Empty.
            if (dataConnection == null)
            {
                _connectionTracker.SetDefaultCategory();
                this.CategoryId = Guid.Empty;
            }
            else
            {
                _connectionTracker.UpdateCategory(dataConnection);
                this.CategoryId = dataConnection.CategoryId;
            }
            // Only when a window is attached is it notified and its caption set to the new name.
            if (this.Window != null)
            {
                this.Window.OnDocumentStateChanged();
                this.Window.Caption = this.Name;
            }
        }

        public string ShortcutContext
        {
            get
            {
                return _design.CompileManagerView.ShortcutContext;
            }
        }

        /// <summary>
        /// Handlers cannot be registered here; commands are routed through the view instead.
        /// </summary>
        public void RegisterCommandHandlers(string commandName, string commandGroup, CommandHandler invoke, CommandHandler update)
        {
            throw new NotSupportedException();
        }

        public CommandStatus UpdateCommand(ICommand command, object arg)
        {
            return _design.CompileManagerView.UpdateCommand(command, arg);
        }

        public CommandStatus InvokeCommand(ICommand command, object arg)
        {
            return _design.CompileManagerView.InvokeCommand(command, arg);
        }

        public IError AddError(ErrorCategory category, string description, string uniqueErrorId, object userData)
        {
            // userData must be a DbObjectInfo or null, otherwise the cast throws; the moniker
            // serves as the error's file name.
            CompileError error = new CompileError(this, category, description, Moniker, (DbObjectInfo)userData);
            ServiceManager.ErrorList.Add(error);
            ISynchronizeInvoke syncInvoke = ServiceManager.SyncInvoke;
            Action activate = () => ServiceManager.ErrorList.Window.Activate();
            // Window activation runs on the synchronizing thread. When called from another thread,
            // this call waits for it to finish through EndInvoke.
            if (syncInvoke.InvokeRequired)
                syncInvoke.EndInvoke(syncInvoke.BeginInvoke(activate, null));
            else
                activate();

            return error;
        }

        public void NavigateToError(IError error)
        {
            // Only CompileError instances can be navigated; any other error makes the cast throw.
            _design.CompileManagerView.GetPresenter().FocusItem(((CompileError)error).GetSourceObject());
        }

        /// <summary>
        /// No state is kept per error here, so removal needs no action.
        /// </summary>
        public void OnRemoveError(IError error)
        {
        }

        /// <summary>
        /// Every error is reported as navigable.
        /// </summary>
        public bool CanNavigate(IError error)
        {
            return true;
        }
    }
}
