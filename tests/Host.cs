/*
 * Builds the fixture that every test opens. Building a Host writes the Catalog script into a
 * temporary file behind connection "Dev", adds that connection to a fresh shell window, shows the
 * window and then loads the compile manager module. The static helpers reach from a
 * CompileManagerDocument into its view, presenter, grid table and toolbar. The wait helpers pump
 * the WinForms message queue, so work that is marshalled back to the UI thread runs while the test
 * thread waits. Each Host starts the static ServiceManager with its own window, so the assembly
 * turns off parallel tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CompileJobs;
using CompileManagerDocuments;
using CompileManagerUi;
using CompileManagerViews;
using DbObjects;
using Devart.DbForge;
using Devart.DbForge.CompileManager;
using Devart.Shell;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the host: the shell window with connection "Dev" on a catalog that the test fills, and
/// the module loaded as the host loads it.
/// </summary>
sealed class Host : IDisposable
{
    /// <summary>
    /// SCOTT has four invalid objects (P2, P1, PKG as a package body, and T1) and one valid object,
    /// F1. HR has one invalid object, H1. S1 belongs to SYS, which is missing from
    /// ACCESSIBLE_SCHEMAS. The single DBA_ERRORS row belongs to P2, and the tests expect P2 to be
    /// the object that fails to compile.
    /// </summary>
    public const string Catalog = @"
INSERT INTO ACCESSIBLE_SCHEMAS VALUES ('SCOTT'), ('HR');
INSERT INTO DBA_OBJECTS VALUES ('SCOTT', 'P2', 'PROCEDURE', 'INVALID'), ('SCOTT', 'P1', 'PROCEDURE', 'INVALID'),
  ('SCOTT', 'F1', 'FUNCTION', 'VALID'), ('SCOTT', 'PKG', 'PACKAGE BODY', 'INVALID'), ('SCOTT', 'T1', 'TYPE', 'INVALID'),
  ('HR', 'H1', 'PROCEDURE', 'INVALID'), ('SYS', 'S1', 'PROCEDURE', 'INVALID');
INSERT INTO DBA_ERRORS VALUES ('SCOTT', 'P2', 'PROCEDURE', 3, 5, 'PLS-00201: identifier ''X'' must be declared');";

    public readonly ShellWindow Shell = new ShellWindow();
    public readonly OracleDataConnection Dev;
    /// <summary>
    /// A new temporary file for each Host; Dispose deletes it.
    /// </summary>
    private readonly string _file = Path.GetTempFileName();

    public Host()
    {
        Dev = OracleDataConnection.Create("Dev", _file, "SCOTT", Catalog);
        Shell.AddConnection(Dev);
        Shell.Show();
        // The module loads only after the shell already lists Dev and is on screen.
        ServiceManager.LoadModules(typeof(OracleCompileManagerModule).Assembly);
    }

    /// <summary>Database > Compile Invalid Objects with the given explorer node as context.</summary>
    public CompileManagerDocument Open(object context)
    {
        // Looks up the command by its name and context and invokes it with the explorer object,
        // then takes the active document as the manager. It waits until the initial load has
        // finished, so callers see filled grids.
        ServiceManager.Commands.Invoke(ServiceManager.Commands.Find("ShowCompileManager", "CompileManager"), context);
        CompileManagerDocument document = (CompileManagerDocument)ServiceManager.Documents.Active;
        WaitIdle(document);
        return document;
    }

    public static CompileManagerControl View(CompileManagerDocument document)
    {
        return ((CompileManagerViewControl)document.InitialView.Control).CompileManagerView;
    }

    public static CompileManagerPresenter Presenter(CompileManagerDocument document)
    {
        return View(document).GetPresenter();
    }

    public static DataTable ActionRequired(CompileManagerDocument document)
    {
        // The grid is bound to a DataTable, and the tests read its Name, Checked,
        // CompileObjectInstance, Result and Exception columns.
        return (DataTable)View(document).ActionRequiredGrid.DataSource;
    }

    public static string[] Names(DataTable table)
    {
        return table.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToArray();
    }

    public static DbObjectInfo Item(CompileManagerDocument document, string name)
    {
        // First throws when no row has that name, so a missing object fails the test here.
        return (DbObjectInfo)ActionRequired(document).Rows.Cast<DataRow>().First(r => (string)r["Name"] == name)["CompileObjectInstance"];
    }

    public static List<DbObjectInfo> Checked(CompileManagerDocument document)
    {
        return ActionRequired(document).Rows.Cast<DataRow>().Where(r => (bool)r["Checked"]).Select(r => (DbObjectInfo)r["CompileObjectInstance"]).ToList();
    }

    /// <summary>A runner joined to the document as the presenter joins its own.</summary>
    public static CompileRunner Runner(CompileManagerDocument document)
    {
        CompileManagerPresenter presenter = Presenter(document);
        // The presenter is the observer, so results reach the grid, and the document is the error
        // provider, so compile errors reach the error list.
        return new CompileRunner(presenter.GetActiveConnection()) { Observer = presenter, ErrorProvider = document };
    }

    public static void Click(CompileManagerDocument document, string button)
    {
        // Throws when no toolbar item carries exactly this text.
        View(document).Toolbar.Items.Cast<ToolStripItem>().First(i => i.Text == button).PerformClick();
    }

    /// <summary>Runs a job on a worker, as the presenter does, while the UI thread pumps.</summary>
    public static void OnWorker(Action job)
    {
        Task task = Task.Run(job);
        WaitFor(() => task.IsCompleted);
        // The task has completed by this point, so GetResult only rethrows the job's exception on
        // the test thread.
        task.GetAwaiter().GetResult();
    }

    public static void WaitIdle(CompileManagerDocument document)
    {
        WaitFor(() => !Presenter(document).IsBusy());
        Stopwatch pumped = Stopwatch.StartNew();
        // Pumping for another 150 ms after the presenter reports idle lets callbacks that are
        // still queued on the UI thread run before the test asserts.
        while (pumped.ElapsedMilliseconds < 150)
            Pump();
    }

    public static void WaitFor(Func<bool> done)
    {
        Stopwatch waited = Stopwatch.StartNew();
        while (!done())
        {
            // Fails the test after 30 seconds instead of hanging.
            Assert.True(waited.Elapsed < TimeSpan.FromSeconds(30), "timed out");
            Pump();
        }
    }

    private static void Pump()
    {
        // DoEvents runs queued window messages, including calls that workers invoke onto this
        // thread. The short sleep keeps the loop from spinning hot.
        Application.DoEvents();
        Thread.Sleep(5);
    }

    public void Dispose()
    {
        Shell.Dispose();
        File.Delete(_file);
    }
}
