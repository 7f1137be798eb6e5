/*
 * Drives the compile manager view. It owns two DataTables handed to the view: one for objects
 * selected for compilation and one for excluded objects. Refresh, compile, script and CSV export
 * run through a CompileRunner on a background task. ProcessTask allows one task at a time, gives
 * each a fresh cancellation source that the work reads, and posts success, error and finish
 * callbacks back to the calling synchronization context. Connect must come before any operation,
 * because every runner access goes through GetExecutor. Apply, the IChangeApplier entry point,
 * updates a matching row's Result on the UI thread.
 */
using Devart;
using Devart.DbForge;
using Devart.DbForge.Oracle;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ChangeHandling;
using CompileJobs;
using ConnectionMetadata;
using DbObjects;
using OperationStates;

namespace CompileManagerUi
{
    internal class CompileManagerPresenter : IChangeApplier
    {
        /// <summary>
        /// The seven Oracle object type names that GetObjectImageIndex and GetObjectTypeTitle
        /// accept; any other string makes both throw ArgumentException.
        /// </summary>
        public static string[] ObjectTypeNames = new[] { "FUNCTION", "PROCEDURE", "TRIGGER", "PACKAGE", "PACKAGE BODY", "TYPE", "TYPE BODY" };

        /// <summary>
        /// The current background operation; it is null before the first one, and IsBusy treats a
        /// completed task as idle.
        /// </summary>
        private Task _task;
        /// <summary>
        /// ProcessTask creates a fresh source for each operation, and the work delegates read their
        /// token from it; Action_TaskFinish disposes and clears it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Rows for the runner's SelectedObjects, holding the checkbox, result, exception and the
        /// DbObjectInfo itself; a row's index here is what ShowMarker and FocusActionRequiredRow
        /// receive.
        /// </summary>
        private readonly DataTable _dtActionRequired = new DataTable("dtActionRequired");
        /// <summary>
        /// Rows for ExcludedObjects; this table has no Checked, Result or Exception columns, so
        /// FillData skips those fields for it.
        /// </summary>
        private readonly DataTable _dtNoActionRequired = new DataTable("dtNoActionRequired");
        /// <summary>
        /// Header captions passed to the view, keyed by column name; the Exception and
        /// CompileObjectInstance columns have no entry.
        /// </summary>
        private readonly Dictionary<string, string> _columnHeaders = new Dictionary<string, string>() 
            {
                {"Checked", OracleCompileManagerSR.ColumnChecked},
                {"Type", OracleCompileManagerSR.ColumnType},
                {"Name", OracleCompileManagerSR.ColumnName},
                {"Owner", OracleCompileManagerSR.ColumnOwner},
                {"Status", OracleCompileManagerSR.ColumnCompiled},
                {"Result", OracleCompileManagerSR.ColumnResult}
            };

        /// <summary>
        /// Set by Connect and replaced on every reconnect; all reads go through GetExecutor.
        /// </summary>
        private CompileRunner _objectExecutor;
        private CompileManagerControl _view;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompileManagerPresenter(CompileManagerControl view)
        {
            Guard.ArgumentNotNull(view, "view");

            _view = view;
            // The tables are built and handed to the view here, before any runner exists; data
            // arrives only after Connect and Refresh.
            InitDataSources();
        }

        #region Properties

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsBusy()
        {
            // Turns false as soon as the work itself ends, while its continuations may still be
            // queued on the UI thread.
            return _task != null && !_task.IsCompleted;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ActionRequiredCount()
        {
            return _dtActionRequired.Rows.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int NoActionRequiredCount()
        {
            return _dtNoActionRequired.Rows.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CheckedCount()
        {
            // Walks every action-required row, so the cost grows with the row count.
            return GetCheckedObjects().Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IConnectionInfo GetActiveConnection()
        {
            // Throws through GetExecutor if Connect has not been called yet.
            return GetExecutor().Provider;
        }

        #endregion

        #region Public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Connect(IConnectionInfo link, IErrorProvider errorProvider)
        {
            Guard.ArgumentNotNull(link, "link");

            // Cancellation is only signalled, not awaited, before the runner is replaced.
            CancelOperation();
            if (_objectExecutor != null)
            {
                // Errors are cleared while the old runner is still installed, because ClearErrors
                // finds the error provider through the current runner.
                ClearErrors();
                _objectExecutor.TryDispose();
            }

            _objectExecutor = new CompileRunner(link);
            _objectExecutor.Observer = this;
            _objectExecutor.ErrorProvider = errorProvider;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FocusItem(DbObjectInfo objInstance)
        {
            if (_view == null || _view.IsDisposed)
                return;
            // Matches by reference on the stored DbObjectInfo; if no row holds that instance, the
            // view is left unchanged.
            for (int index = 0; index < _dtActionRequired.Rows.Count; index++)
            {
                if (_dtActionRequired.Rows[index]["CompileObjectInstance"] == objInstance)
                {
                    _view.FocusActionRequiredRow(index);
                    return;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
            // ClearErrors goes through GetExecutor, so Refresh throws before Connect.
            ClearErrors();
            // The runner works in the background. On success both tables are refilled on the UI
            // thread. The counts are shown after any outcome, including cancel or failure.
            ProcessTask(
                RefreshAction,
                RefreshSuccess, RefreshFinish);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckAll(bool check)
        {
            // Only the action-required table has a Checked column.
            foreach (DataRow item in this._dtActionRequired.Rows)
                item["Checked"] = check;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ExportCsv()
        {
            // Runs on the calling thread before any task starts; if the user dismisses the dialog,
            // it throws OperationCanceledException and no task is started.
            string fileName = PromptCsvFileName();
            ProcessTask(() => ExportToCsvAction(fileName), null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CompileChecked()
        {
            // The checked set is captured before the task starts, so ticking or unticking rows
            // afterwards does not change what gets compiled.
            IList<DbObjectInfo> itemsToFix = this.GetCheckedObjects();

            ClearErrors();

            // Every row is reset first: checked rows become Pending, the rest NotStarted, and old
            // exceptions are dropped, so Apply's updates start from a clean state. Contains uses
            // the default equality of DbObjectInfo.
            foreach (DataRow row in this._dtActionRequired.Rows)
            {
                row["Result"] = itemsToFix.Contains(row["CompileObjectInstance"])
                    ? OperationStatus.Pending
                    : OperationStatus.NotStarted;

                row["Exception"] = null;
            }

            // There is no success step; FixCheckedFinish shows the result whether the compile
            // completed, failed or was cancelled.
            ProcessTask(() => FixCheckedAction(itemsToFix), null, FixCheckedFinish);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ScriptSelected()
        {
            IList<DbObjectInfo> itemsToScript = this.GetCheckedObjects();
            string script = String.Empty;

            // The script is built on the background thread into the captured local. The success
            // continuation reads it on the UI thread and opens it as a new SQL document through
            // the provider's IOpenSqlDocumentProvider. A failed or cancelled build opens nothing.
            ProcessTask(
                () => script = ScriptSelectedAction(itemsToScript),
                t => ServiceManager.Container[GetExecutor().Provider.ProviderId].Resolve<IOpenSqlDocumentProvider>(new object[0]).OpenSqlDocument(script, GetExecutor().Provider.ConnectionSupport, null));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyScriptToClipboard()
        {
            IList<DbObjectInfo> itemsToScript = this.GetCheckedObjects();
            string script = String.Empty;

            // Builds the script in the background the same way as ScriptSelected, but on success
            // puts the text on the clipboard as plain text.
            ProcessTask(
                () => script = ScriptSelectedAction(itemsToScript),
                t => MiscUtils.SetDataToClipboard(script, DataFormats.Text));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelOperation()
        {
            // The IsBusy check means the source exists here. The success and error continuations
            // take this same token, so cancelling before the work ends skips them and only the
            // finish callbacks run.
            if (IsBusy())
                _cancellationTokenSource.Cancel();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetData()
        {
            // Removes rows only; the column schema from InitDataSources stays.
            _dtActionRequired.Clear();
            _dtNoActionRequired.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetObjectImageIndex(string type, bool imagesSorted)
        {
            string imageByType = string.Empty;

            // Keys must match ObjectTypeNames exactly, including case and the space in the body
            // types; for example "PACKAGE BODY" maps to the PackageBody image.
            switch (type)
            {
                case "FUNCTION":
                    imageByType = "Function";
                    break;

                case "PROCEDURE":
                    imageByType = "Procedure";
                    break;

                case "TRIGGER":
                    imageByType = "Trigger";
                    break;

                case "PACKAGE":
                    imageByType = "Package";
                    break;

                case "PACKAGE BODY":
                    imageByType = "PackageBody";
                    break;

                case "TYPE":
                    imageByType = "ObjectType";
                    break;

                case "TYPE BODY":
                    imageByType = "TypeBody";
                    break;

                default:
                    throw new ArgumentException(type);
            }

            return ServiceManager.Images.GetImageIndex(DbForgeUtils.GetImageByType(imageByType),
                imagesSorted ? 57 : -1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetObjectTypeTitle(string t)
        {
            string title = string.Empty;

            // Accepts the same seven keys as GetObjectImageIndex and maps each to a plural
            // glossary title.
            switch (t)
            {
                case "FUNCTION":
                    title = GlossaryRes.Functions;
                    break;

                case "PROCEDURE":
                    title = GlossaryRes.Procedures;
                    break;

                case "TRIGGER":
                    title = GlossaryRes.Triggers;
                    break;

                case "PACKAGE":
                    title = GlossaryRes.Packages;
                    break;

                case "PACKAGE BODY":
                    title = GlossaryRes.PackageBodies;
                    break;

                case "TYPE":
                    title = GlossaryRes.Types;
                    break;

                case "TYPE BODY":
                    title = GlossaryRes.TypeBodies;
                    break;

                default:
                    throw new ArgumentException(t);
            }

            return title;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Apply(CompileTask taskInfo)
        {
            // Compares by reference against the instance the task carries, and stops at the first
            // matching row.
            for (int i = 0; i < _dtActionRequired.Rows.Count; i++)
            {
                DataRow row = _dtActionRequired.Rows[i];
                if (row["CompileObjectInstance"] == taskInfo.CompileObjectInstance())
                {
                    OperationStatus? status = null;

                    // Only Completed, Failed and Started change the row; any other state leaves it
                    // untouched and ends the search through the break below.
                    switch (taskInfo.Status())
                    {
                        case OperationState.Completed:
                            status = OperationStatus.Completed;
                            break;
                        case OperationState.Failed:
                            status = OperationStatus.Failed;
                            break;
                        case OperationState.Started:
                            status = OperationStatus.Started;
                            break;
                    }

                    if (status.HasValue)
                    {
                        // Row and error-list updates are marshalled to the UI thread because the
                        // table feeds the view. The captured i is the matched row's index, since
                        // the method returns straight after.
                        ServiceManager.SyncInvoke.Invoke((MethodInvoker)(() =>
                        {
                            row["Result"] = status.Value;

                            if (status.Value == OperationStatus.Failed)
                            {
                                    // The exception is always stored on the row. It goes to the
                                    // error list only when an error provider exists and the error
                                    // report service classes it as a message exception.
                                    row["Exception"] = taskInfo.Exception();

                                    if (this.GetExecutor().ErrorProvider != null &&
                                        ServiceManager.GetService<IErrorReportService>()
                                            .IsMessageException(this, taskInfo.Exception()))
                                    {
                                        this.GetExecutor().ErrorProvider.AddError(
                                            ErrorCategory.Error, taskInfo.Exception().Message, null,
                                            taskInfo.CompileObjectInstance());
                                    }
                            }

                            // Only a completed object gets a marker at its row index.
                            if (taskInfo.Status() == OperationState.Completed)
                            {
                                ShowMarker(i);
                            }
                        }), null);
                        return;
                    }
                    break;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Used as the work delegate when ProcessTask receives none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Action_None()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Action_TaskError(Task t)
        {
            // Handle marks every inner exception as handled, so the faulted task's exception
            // counts as observed.
            t.Exception.Handle(ex =>
            {
                HandleException(ex);
                return true;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Action_RefreshSuccess()
        {
            if (_view == null || _view.IsDisposed)
                return;

            _view.ShowObjectCounts();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Action_TaskFinish(Task t)
        {
            // A finish that runs after the next task has started leaves that task's token source.
            if (_cancellationTokenSource != null && t == _task)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleException(Exception e)
        {
            // AggregateExceptions are unwrapped recursively, so each leaf exception is reported on
            // its own.
            AggregateException ae = e as AggregateException;
            if (ae == null)
            {
                // Message exceptions go to the error list when a provider exists, marshalled to
                // the UI thread if needed. Everything else goes to the shell's thread-safe
                // exception handler.
                if (this.GetExecutor().ErrorProvider != null && ServiceManager.GetService<IErrorReportService>().IsMessageException(this, e))
                {
                    Action action = () => this.GetExecutor().ErrorProvider.AddError(
                        ErrorCategory.Error, e.Message, null, null);

                    if (ServiceManager.SyncInvoke.InvokeRequired)
                        ServiceManager.SyncInvoke.Invoke(action, null);
                    else
                        GetExecutor().ErrorProvider.AddError(ErrorCategory.Error, e.Message, null, null);
                }
                else
                {
                    ServiceManager.HandleExceptionThreadSafe(this, e);
                }
            }
            else
                foreach (Exception e1 in ae.InnerExceptions)
                    HandleException(e1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillData(DataTable dataTable, IEnumerable<DbObjectInfo> items)
        {
            // Existing rows are dropped, so each refresh replaces the table contents rather than
            // appending.
            dataTable.Clear();
            foreach (DbObjectInfo item in items)
            {
                DataRow dr = dataTable.NewRow();
                // Each field is written only when the target table has that column, so one method
                // fills both schemas.
                if (dataTable.Columns.Contains("Checked"))
                    dr["Checked"] = item.Kind == ObjectType.Checked;
                dr["Type"] = item.Type;
                dr["Name"] = item.Name;
                dr["Owner"] = item.Schema;
                dr["Status"] = item.Status;
                if (dataTable.Columns.Contains("Result"))
                    dr["Result"] = OperationStatus.NotStarted;
                if (dataTable.Columns.Contains("CompileObjectInstance"))
                    dr["CompileObjectInstance"] = item;
                dataTable.Rows.Add(dr);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitDataSources()
        {
            // These column names are the keys used by FillData, Apply, GetCheckedObjects and
            // _columnHeaders; renaming one means changing all of them.
            _dtActionRequired.Columns.Add(new DataColumn("Checked", typeof(bool)));
            _dtActionRequired.Columns.Add(new DataColumn("Type", typeof(string)));
            _dtActionRequired.Columns.Add(new DataColumn("Name", typeof(string)));
            _dtActionRequired.Columns.Add(new DataColumn("Owner", typeof(string)));
            _dtActionRequired.Columns.Add(new DataColumn("Status", typeof(string)));
            _dtActionRequired.Columns.Add(new DataColumn("Result", typeof(OperationStatus)));
            _dtActionRequired.Columns.Add(new DataColumn("Exception", typeof(Exception)));
            _dtActionRequired.Columns.Add(new DataColumn("CompileObjectInstance", typeof(DbObjectInfo)));

            _dtNoActionRequired.Columns.Add(new DataColumn("Type", typeof(string)));
            _dtNoActionRequired.Columns.Add(new DataColumn("Name", typeof(string)));
            _dtNoActionRequired.Columns.Add(new DataColumn("Owner", typeof(string)));
            _dtNoActionRequired.Columns.Add(new DataColumn("Status", typeof(string)));
            _dtNoActionRequired.Columns.Add(new DataColumn("CompileObjectInstance", typeof(DbObjectInfo)));

            this._view.InitDataSource(_dtActionRequired, _dtNoActionRequired);
            this._view.InitColumnMetadata(this._columnHeaders);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Action_CompileFinish()
        {
            if (_view == null || _view.IsDisposed)
                return;
            _view.ShowCompileResult();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowMarker(int index)
        {
            if (_view == null || _view.IsDisposed)
                return;

            _view.ShowMarker(index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string PromptCsvFileName()
        {
            string initialDirectory = RegUtils.GetDocumentDirectoryFromRegistry();
            // The default name is "Compile", a space, and the current local time as yyyyMMdd HHmm,
            // passed through ValidateDocumentName with ".csv" appended.
            string fileNamePart = string.Format(CultureInfo.InvariantCulture,
                    "{0} {1}", "Compile", DateTime.Now.ToString("yyyyMMdd' 'HHmm", CultureInfo.InvariantCulture));
            string fileName = FileUtils.ValidateDocumentName(fileNamePart) + ".csv";
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.InitialDirectory = initialDirectory;
                dlg.FileName = fileName;
                dlg.Filter = GlossaryRes.CsvFileFilter;
                dlg.FilterIndex = 0;
                dlg.OverwritePrompt = true;
                // Any result other than OK throws OperationCanceledException to the caller of
                // ExportCsv.
                if (dlg.ShowDialog(this._view) == DialogResult.OK)
                    return dlg.FileName;
                else
                    throw new OperationCanceledException();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateLaysense()
        {
            ILaysenseInfo laysenseInfo = ServiceManager.Shell.ProductInfo as ILaysenseInfo;
            // Runs only when the product info implements ILaysenseInfo; compile, script and export
            // each call this first, on the background thread.
            if (laysenseInfo != null)
                laysenseInfo.ValidateLaysense(10);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportToCsvAction(string fileName)
        {
            ValidateLaysense();
            // Reads the token of the source ProcessTask created just before starting this work.
            this.GetExecutor().ExportCsv(fileName, _cancellationTokenSource.Token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearErrors()
        {
            // Removes only the errors registered under the current runner's provider.
            if (this.GetExecutor().ErrorProvider != null)
                ServiceManager.ErrorList.RemoveErrors(this.GetExecutor().ErrorProvider);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CompileRunner GetExecutor()
        {
            // Throws when Connect has not yet been called.
            Guard.ArgumentNotNull(_objectExecutor, "manager");
            return _objectExecutor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IList<DbObjectInfo> GetCheckedObjects()
        {
            List<DbObjectInfo> idList = new List<DbObjectInfo>();
            foreach (DataRow dr in _dtActionRequired.Rows)
            {
                // The cast needs Checked to be set; FillData always sets it for this table.
                if ((bool)dr["Checked"])
                    idList.Add((DbObjectInfo)dr["CompileObjectInstance"]);
            }
            return idList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessTask(Action proc = null, Action<Task> successAction = null, Action<Task> finishAction = null)
        {
            // Only one operation runs at a time; callers check IsBusy first to avoid this
            // exception.
            if (IsBusy())
                throw new InvalidOperationException("Is busy");

            this._cancellationTokenSource = new CancellationTokenSource();
            // The task is created unstarted so that all continuations are attached before it can
            // finish; once started it runs on the default scheduler.
            _task = new Task(proc ?? Action_None);

            // Success and error continuations take the token, so a cancel before the work ends
            // skips them. Every continuation runs on the calling thread's synchronization context,
            // so ProcessTask is called from the UI thread.
            if (successAction != null)
                _task.ContinueWith(
                    successAction,
                    _cancellationTokenSource.Token,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext());

            _task.ContinueWith(
                Action_TaskError,
                _cancellationTokenSource.Token,
                TaskContinuationOptions.OnlyOnFaulted,
                TaskScheduler.FromCurrentSynchronizationContext());

            // Finish continuations take no token and run after any outcome, including cancel and
            // fault.
            if (finishAction != null)
                _task.ContinueWith(
                    finishAction,
                    TaskScheduler.FromCurrentSynchronizationContext());

            _task.ContinueWith(
                Action_TaskFinish,
                TaskScheduler.FromCurrentSynchronizationContext());

            // Started only after every continuation is in place.
            _task.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshAction()
        {
            // RefreshSuccess reads the runner's Selection once this completes.
            this.GetExecutor().Run(_cancellationTokenSource.Token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshSuccess(Task t)
        {
            // Runs on the UI thread, so the tables the view holds change only there.
            FillData(_dtActionRequired, GetExecutor().Selection.SelectedObjects);
            FillData(_dtNoActionRequired, GetExecutor().Selection.ExcludedObjects);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshFinish(Task t)
        {
            // The counts are shown on every outcome.
            Action_RefreshSuccess();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FixCheckedAction(IList<DbObjectInfo> itemsToFix)
        {
            ValidateLaysense();
            // Compiles the snapshot taken in CompileChecked, on the background thread, with the
            // current operation's token.
            this.GetExecutor().CompileObjects(itemsToFix, _cancellationTokenSource.Token);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FixCheckedFinish(Task t)
        {
            // The compile result is shown whatever the outcome.
            Action_CompileFinish();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ScriptSelectedAction(IList<DbObjectInfo> itemsToScript)
        {
            ValidateLaysense();

            // The returned text lands in the caller's captured local for its success step.
            return this.GetExecutor().BuildScript(itemsToScript, _cancellationTokenSource.Token);
        }

        #endregion
    }
}
