/*
 * Shows the invalid-object manager: a toolbar holds the connection selector and one button per
 * command, and a horizontal split holds two grids, one for objects that need an action and one for
 * those that don't. Each button calls a presenter method and then re-evaluates which buttons are
 * enabled. The presenter fills the grids through InitDataSource, InitColumnMetadata,
 * FocusActionRequiredRow, ShowMarker and ShowObjectCounts. ShowCompileManagerTab sets the link
 * that all commands need. Until then, only the connection selector is enabled. Button states are
 * recomputed after each click, on each idle pass of the message loop, and after counts or compile
 * results change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CompileManagerUi;
using ConnectionMetadata;
using Devart.DbForge;
using Devart.DbForge.CompileManager;
using Devart.Shell;
using Devart.Shell.Common;

/// <summary>
/// The manager's view: a toolbar with the connection selector and the commands, the objects that
/// need an action and those that don't. The presenter it creates does the work.
/// </summary>
class CompileManagerControl : UserControl
{
    internal readonly ToolStripComboBox ConnectionSelector = new ToolStripComboBox();
    internal readonly ToolStrip Toolbar = new ToolStrip();
    internal readonly DataGridView ActionRequiredGrid = new DataGridView();
    internal readonly DataGridView NoActionRequiredGrid = new DataGridView();
    private readonly Label _actionRequiredLabel = new Label();
    private readonly Label _noActionRequiredLabel = new Label();
    /// <summary>
    /// Kept as fields so that UpdateButtons can enable or disable each one. The connection selector
    /// and the grids are not included here.
    /// </summary>
    private readonly ToolStripButton _refresh, _compile, _script, _copy, _export, _checkAll, _uncheckAll, _cancel;
    private readonly CommandTargetHelper _commands = new CommandTargetHelper();
    private readonly CompileManagerPresenter _presenter;
    /// <summary>
    /// Passed to the presenter as its error provider on each Connect. It stays null until
    /// SetDocument is called.
    /// </summary>
    private IErrorProvider _document;
    /// <summary>
    /// Null until the first ShowCompileManagerTab. While it is null, every command button and the
    /// Refresh command stay disabled.
    /// </summary>
    private IConnectionInfo _link;

    /// <summary>
    /// Raised with the new link before the presenter connects, so a handler can call SetDocument in
    /// time for that Connect.
    /// </summary>
    public event EventHandler<IConnectionInfo> ConnectionsChanged;

    public CompileManagerControl()
    {
        ConnectionSelector.DropDownStyle = ComboBoxStyle.DropDownList;
        // Connections opened after this control was built are added each time the list is dropped
        // down.
        ConnectionSelector.DropDown += (s, e) => FillConnections();
        ConnectionSelector.SelectedIndexChanged += OnConnectionSelected;
        Toolbar.Items.Add(ConnectionSelector);
        // The handlers read _presenter only when clicked. Assigning it after the buttons are
        // created is therefore fine.
        _refresh = AddButton("Refresh", (s, e) => _presenter.Refresh());
        _compile = AddButton("Compile", (s, e) => _presenter.CompileChecked());
        _script = AddButton("Script", (s, e) => _presenter.ScriptSelected());
        _copy = AddButton("Copy script", (s, e) => _presenter.CopyScriptToClipboard());
        _export = AddButton("Export to CSV", OnExport);
        _checkAll = AddButton("Check all", (s, e) => _presenter.CheckAll(true));
        _uncheckAll = AddButton("Uncheck all", (s, e) => _presenter.CheckAll(false));
        _cancel = AddButton("Cancel", (s, e) => _presenter.CancelOperation());

        SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        AddGrid(split.Panel1, ActionRequiredGrid, _actionRequiredLabel);
        AddGrid(split.Panel2, NoActionRequiredGrid, _noActionRequiredLabel);
        // A check box commits at once, so the buttons follow the checked count.
        ActionRequiredGrid.CurrentCellDirtyStateChanged += (s, e) => ActionRequiredGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        // WinForms docks the control added last first. The toolbar takes the top edge, and the
        // split fills the space left below it.
        Controls.Add(split);
        Controls.Add(Toolbar);

        // Created after the grids and toolbar exist. ShowObjectCounts below needs it, so that call
        // must follow.
        _presenter = new CompileManagerPresenter(this);
        // The group matches ShortcutContext, so the shell's Refresh command in this context
        // reaches Refresh_Invoke and Refresh_Update.
        _commands.RegisterCommandHandlers("Refresh", "CompileManager", Refresh_Invoke, Refresh_Update);
        FillConnections();
        ShowObjectCounts();
        // Application.Idle is a static event. Dispose removes the handler, which would otherwise
        // keep this control alive and keep calling UpdateButtons on it.
        Application.Idle += OnIdle;
    }

    public string ShortcutContext
    {
        get { return "CompileManager"; }
    }

    public void SetDocument(IErrorProvider document)
    {
        _document = document;
    }

    /// <summary>
    /// Connects the presenter to the link, with the document as error provider, and lists its objects.
    /// </summary>
    public void ShowCompileManagerTab(IConnectionInfo link)
    {
        // The document hands itself over on ConnectionsChanged, so a connection chosen here before
        // any link still reports to it.
        if (ConnectionsChanged != null)
            ConnectionsChanged(this, link);
        // The presenter is connected before _link is set. The link takes effect in UpdateButtons
        // only after Connect has returned.
        _presenter.Connect(link, _document);
        _link = link;
        // The handler is detached while the selection is set from code. Otherwise
        // OnConnectionSelected would build a new link and call this method again.
        ConnectionSelector.SelectedIndexChanged -= OnConnectionSelected;
        ConnectionSelector.SelectedItem = link.ConnectionSupport.DataConnection;
        ConnectionSelector.SelectedIndexChanged += OnConnectionSelected;
        // Lists the objects of the new link in the grids.
        _presenter.Refresh();
    }

    public CompileManagerPresenter GetPresenter()
    {
        return _presenter;
    }

    public CommandStatus UpdateCommand(ICommand command, object arg)
    {
        return _commands.UpdateCommand(command, arg);
    }

    public CommandStatus InvokeCommand(ICommand command, object arg)
    {
        return _commands.InvokeCommand(command, arg);
    }

    public void InitDataSource(DataTable actionRequired, DataTable noActionRequired)
    {
        // Creates the grid columns, so InitColumnMetadata must be called after this.
        Bind(ActionRequiredGrid, actionRequired);
        Bind(NoActionRequiredGrid, noActionRequired);
    }

    /// <summary>
    /// A column whose name has no header entry keeps its own name as header text. The columns of
    /// both grids are handled alike.
    /// </summary>
    public void InitColumnMetadata(IDictionary<string, string> headers)
    {
        foreach (DataGridViewColumn column in ActionRequiredGrid.Columns.Cast<DataGridViewColumn>().Concat(NoActionRequiredGrid.Columns.Cast<DataGridViewColumn>()))
        {
            string header;
            if (headers.TryGetValue(column.Name, out header))
                column.HeaderText = header;
            // These two columns stay bound but hidden.
            column.Visible = column.Name != "Exception" && column.Name != "CompileObjectInstance";
        }
    }

    /// <summary>Selects and shows the row of the index-th object that needs an action.</summary>
    public void FocusActionRequiredRow(int index)
    {
        // Rows[index] throws for an index outside the table. First throws if no grid row is bound
        // to that table row.
        DataGridViewRow row = FindRow(index);
        // Clearing first leaves only the focused row selected. Setting CurrentCell also scrolls
        // the row into view.
        ActionRequiredGrid.ClearSelection();
        ActionRequiredGrid.CurrentCell = row.Cells["Name"];
        row.Selected = true;
    }

    /// <summary>Marks the row of the index-th object as compiled.</summary>
    public void ShowMarker(int index)
    {
        // Only the back colour changes. The row stays in the grid and keeps its other values.
        FindRow(index).DefaultCellStyle.BackColor = Color.PaleGreen;
    }

    public void ShowObjectCounts()
    {
        // For example, with three objects needing an action the label reads "Action required: 3".
        _actionRequiredLabel.Text = string.Format("Action required: {0}", _presenter.ActionRequiredCount());
        _noActionRequiredLabel.Text = string.Format("No action required: {0}", _presenter.NoActionRequiredCount());
        UpdateButtons();
    }

    public void ShowCompileResult()
    {
        UpdateButtons();
    }

    /// <summary>
    /// Disposing also cancels any running presenter operation, so it does not keep working for a
    /// closed view.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Application.Idle -= OnIdle;
            _presenter.CancelOperation();
        }
        base.Dispose(disposing);
    }

    private ToolStripButton AddButton(string text, EventHandler click)
    {
        ToolStripButton button = new ToolStripButton(text);
        // Every button click is wrapped so the enabled states are recomputed right after the
        // command. They do not wait for the next idle pass.
        button.Click += (s, e) =>
        {
            click(s, e);
            UpdateButtons();
        };
        Toolbar.Items.Add(button);
        return button;
    }

    private static void AddGrid(Control panel, DataGridView grid, Label label)
    {
        grid.Dock = DockStyle.Fill;
        // Rows come only from the bound table. Users cannot add or delete grid rows.
        grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = false;
        grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        label.Dock = DockStyle.Top;
        // The grid is added before the label, so the label docks at the top and the grid fills the
        // rest of the panel.
        panel.Controls.Add(grid);
        panel.Controls.Add(label);
    }

    /// <summary>One column for each column of the table; only Checked can be edited.</summary>
    private static void Bind(DataGridView grid, DataTable table)
    {
        // Columns are built by hand from the table rather than generated, so each column can be
        // given its type and read-only flag.
        grid.AutoGenerateColumns = false;
        foreach (DataColumn column in table.Columns)
        {
            // A bool column becomes a check box column, and any other type becomes a text column.
            // The grid column's name equals the table column name, which InitColumnMetadata and
            // FindRow rely on.
            DataGridViewColumn gridColumn = column.DataType == typeof(bool) ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
            gridColumn.Name = gridColumn.DataPropertyName = column.ColumnName;
            // In the text columns, only the Checked column can be edited.
            gridColumn.ReadOnly = column.ColumnName != "Checked";
            grid.Columns.Add(gridColumn);
        }
        grid.DataSource = table;
    }

    /// <summary>The grid row of a table row; sorting the grid does not change the table's order.</summary>
    private DataGridViewRow FindRow(int index)
    {
        DataRow dataRow = ((DataTable)ActionRequiredGrid.DataSource).Rows[index];
        // Matches on the bound DataRow rather than on position, so the right row is found even
        // after the grid has been sorted.
        return ActionRequiredGrid.Rows.Cast<DataGridViewRow>().First(r => ((DataRowView)r.DataBoundItem).Row == dataRow);
    }

    private void FillConnections()
    {
        // Only connections not yet in the list are appended. Existing items and their order are
        // kept.
        foreach (IDataConnection connection in ServiceManager.Connections.Where(c => !ConnectionSelector.Items.Contains(c)))
            ConnectionSelector.Items.Add(connection);
    }

    /// <summary>A connection chosen here is shown for its current schema and every object type.</summary>
    private void OnConnectionSelected(object sender, EventArgs e)
    {
        ShowCompileManagerTab(OracleCompileManagerModule.CreateLink((IDataConnection)ConnectionSelector.SelectedItem));
    }

    private void OnExport(object sender, EventArgs e)
    {
        try
        {
            _presenter.ExportCsv();
        }
        catch (OperationCanceledException)
        {
            // The file prompt was cancelled: nothing to export.
        }
    }

    private void Refresh_Update(ICommand command, ref CommandStatus status, object arg)
    {
        command.Visible = true;
        // Uses the same condition as the Refresh button: a link must be set and no operation may
        // be running.
        command.Enabled = _link != null && !_presenter.IsBusy();
    }

    private void Refresh_Invoke(ICommand command, ref CommandStatus status, object arg)
    {
        _presenter.Refresh();
    }

    private void OnIdle(object sender, EventArgs e)
    {
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        // Example: with a link set, no operation running, three objects needing an action and none
        // checked, Refresh, Export, Check all and Uncheck all are enabled. Compile, Script, Copy
        // script and Cancel are disabled.
        bool ready = _link != null && !_presenter.IsBusy();
        bool anyRows = ready && _presenter.ActionRequiredCount() > 0;
        _refresh.Enabled = ready;
        // Compile, Script and Copy script also need at least one checked object.
        _compile.Enabled = _script.Enabled = _copy.Enabled = anyRows && _presenter.CheckedCount() > 0;
        _export.Enabled = _checkAll.Enabled = _uncheckAll.Enabled = anyRows;
        // While an operation runs, Cancel is the only enabled button and the selector is locked.
        // Before any link is set, the selector is the only enabled control.
        _cancel.Enabled = _link != null && _presenter.IsBusy();
        ConnectionSelector.Enabled = _link == null || ready;
    }
}
