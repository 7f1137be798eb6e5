/*
 * Tests each job of the compile manager end to end on a fresh Host. Each test opens the document
 * through the host command with an explorer object, a connection or null as context. It then
 * drives the document through toolbar clicks, grid cells and host commands, or through a
 * CompileRunner built by Host.Runner. The expected names, orders and counts follow from
 * Host.Catalog. The action-required grid lists SCOTT's invalid objects sorted by type and then by
 * name (PKG, P1, P2, T1), and only P2 fails to compile.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CompileManagerDocuments;
using CompileManagerUi;
using DbObjects;
using Devart.DbForge;
using Devart.DbForge.Common.Schema;
using Devart.Shell;
using Devart.Shell.Common.Document;
using Devart.Shell.Common.Utils;
using Mono.Data.Sqlite;
using Xunit;

/// <summary>One test for each job the module offers, through its classes as the host joins them.</summary>
public class JobTests
{
    [Fact]
    public void DatabaseMenuCommandOpensOneDocumentPerConnection()
    {
        using (Host host = new Host())
        {
            // Opening with a connection names the document after that connection.
            CompileManagerDocument dev = host.Open(host.Dev);
            Assert.Equal("Invalid Object Manager (Dev)", dev.Name);
            host.Open(null);
            // A second open for the same connection returns the existing document. The document
            // opened with null stays separate, which gives two documents.
            Assert.Same(dev, host.Open(host.Dev));
            Assert.Equal(2, ServiceManager.Documents.Count);
        }
    }

    [Fact]
    public void SchemaNodeFolderNodeAndNothingSelected()
    {
        using (Host host = new Host())
        {
            // A schema node limits the list to that schema, so HR shows only H1. S1 never appears,
            // because SYS is missing from the accessible schemas.
            Assert.Equal(new[] { "H1" }, Host.Names(Host.ActionRequired(host.Open(new SchemaNode(host.Dev, "HR")))));
            host.Shell.CloseActiveDocument();
            // A folder node limits the list to one type. P1 comes before P2 even though the
            // catalog inserts P2 first.
            CompileManagerDocument folder = host.Open(new ObjectFolder(new SchemaNode(host.Dev, "SCOTT"), "Procedure"));
            Assert.Equal(new[] { "P1", "P2" }, Host.Names(Host.ActionRequired(folder)));
            CompileManagerDocument shared = host.Open(null);
            Assert.Equal("Invalid Object Manager", shared.Name);
            // With no context the document has no connection, a plain name and an empty grid.
            Assert.Empty(Host.ActionRequired(shared).Rows);
        }
    }

    [Fact]
    public void ConnectionChosenInTheManagerRenamesTheDocument()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(null);
            // Picking a connection in the manager reloads it. The name, window caption and
            // category then follow the connection, and SCOTT's four invalid objects appear.
            Host.View(document).ConnectionSelector.SelectedItem = host.Dev;
            Host.WaitIdle(document);
            Assert.Equal("Invalid Object Manager (Dev)", document.Name);
            Assert.Equal(document.Name, document.Window.Caption);
            Assert.Equal(host.Dev.CategoryId, document.CategoryId);
            Assert.Equal(4, Host.ActionRequired(document).Rows.Count);
            Host.Click(document, "Compile");
            Host.WaitIdle(document);
            // A compile from the toolbar leaves exactly one entry in the error list.
            Assert.Single(ServiceManager.ErrorList.Errors);
        }
    }

    [Fact]
    public void RefreshThroughTheHostCommandAndTheToolbar()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            host.Dev.Execute("INSERT INTO DBA_OBJECTS VALUES ('SCOTT', 'A0', 'PROCEDURE', 'INVALID')");
            host.Shell.RefreshActiveDocument();
            Host.WaitIdle(document);
            // A0 sorts after PKG (package body) and before P1 because rows are ordered by type and
            // then by name. The valid F1 goes to the other grid.
            Assert.Equal(new[] { "PKG", "A0", "P1", "P2", "T1" }, Host.Names(Host.ActionRequired(document)));
            Assert.Equal(new[] { "F1" }, Host.Names((DataTable)Host.View(document).NoActionRequiredGrid.DataSource));

            host.Dev.Execute("UPDATE DBA_OBJECTS SET STATUS = 'VALID' WHERE OBJECT_NAME = 'A0'");
            Host.Click(document, "Refresh");
            Host.WaitIdle(document);
            // Once A0 is valid, the no-action grid holds F1 and A0, which makes a count of 2.
            Assert.Equal(2, Host.Presenter(document).NoActionRequiredCount());
        }
    }

    [Fact]
    public void CheckAllUncheckAllAndSingleChecks()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            CompileManagerPresenter presenter = Host.Presenter(document);
            // After loading, all four action-required objects are checked.
            Assert.Equal(4, presenter.CheckedCount());
            Host.Click(document, "Uncheck all");
            Assert.Equal(0, presenter.CheckedCount());
            DataGridView grid = Host.View(document).ActionRequiredGrid;
            // Row 1 is P1 in the order PKG, P1, P2, T1, so only P1 becomes checked.
            grid.Rows[1].Cells["Checked"].Value = true;
            Assert.Equal(new[] { Host.Item(document, "P1") }, Host.Checked(document));
            Host.Click(document, "Check all");
            Assert.Equal(4, presenter.CheckedCount());
        }
    }

    [Fact]
    public void CompileCheckedObjects()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            // The runner's compile runs on a worker while the UI thread pumps, so observer updates
            // that are marshalled back still reach the grid.
            Host.OnWorker(() => Host.Runner(document).CompileObjects(Host.Checked(document), CancellationToken.None));

            DataTable rows = Host.ActionRequired(document);
            // Row 2 is P2, the only object with a catalog error. Its row keeps the exception, does
            // not turn green, and gets an error-list entry whose source is its grid item.
            Assert.Equal(new[] { "Completed", "Completed", "Failed", "Completed" },
                rows.Rows.Cast<DataRow>().Select(r => ((OperationStatus)r["Result"]).ToString()));
            Assert.Contains("PLS-00201", ((Exception)rows.Rows[2]["Exception"]).Message);
            Assert.Equal(Color.PaleGreen, Host.View(document).ActionRequiredGrid.Rows[1].DefaultCellStyle.BackColor);
            Assert.NotEqual(Color.PaleGreen, Host.View(document).ActionRequiredGrid.Rows[2].DefaultCellStyle.BackColor);
            Assert.Contains(ServiceManager.ErrorList.Errors, e => e.Text.Contains("PLS-00201") && ((CompileError)e).GetSourceObject() == Host.Item(document, "P2"));
            Assert.All(Host.Checked(document), o => Assert.Equal("Processed", o.Kind.ToString()));
            // The compile changes the catalog itself: P1 becomes VALID and P2 stays INVALID.
            Assert.Equal("VALID", host.Dev.Scalar("SELECT STATUS FROM DBA_OBJECTS WHERE OBJECT_NAME = 'P1'"));
            Assert.Equal("INVALID", host.Dev.Scalar("SELECT STATUS FROM DBA_OBJECTS WHERE OBJECT_NAME = 'P2'"));
        }
    }

    [Fact]
    public void ScriptCheckedObjectsIntoNewSqlDocument()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            string script = Host.Runner(document).BuildScript(Host.Checked(document), CancellationToken.None);
            // The script starts with a connection line, a schema line and a blank line, then has
            // one ALTER per checked object with quoted owner and name. The package body uses
            // COMPILE BODY, and the trailing newline gives the final empty element.
            Assert.Equal(new[] { "-- Connection: Dev", "-- Schema: SCOTT", "",
                "ALTER PACKAGE \"SCOTT\".\"PKG\" COMPILE BODY;", "ALTER PROCEDURE \"SCOTT\".\"P1\" COMPILE;",
                "ALTER PROCEDURE \"SCOTT\".\"P2\" COMPILE;", "ALTER TYPE \"SCOTT\".\"T1\" COMPILE;", "" },
                script.Split(new[] { Environment.NewLine }, StringSplitOptions.None));

            // Resolves the SQL-document opener from the Oracle provider's container and hands it
            // the script. The new active document must show the script unchanged.
            ServiceManager.Container[Constants.OracleProviderId].Resolve<IOpenSqlDocumentProvider>(new object[0]).OpenSqlDocument(script, host.Dev, null);
            Assert.Equal(script, ((Document)ServiceManager.Documents.Active).InitialView.Control.Text);
        }
    }

    [Fact]
    public void CopyScriptToClipboard()
    {
        using (Host host = new Host())
        {
            // The PackageBody folder leaves only PKG, so the script ends with its single ALTER
            // line.
            CompileManagerDocument document = host.Open(new ObjectFolder(new SchemaNode(host.Dev, "SCOTT"), "PackageBody"));
            string script = Host.Runner(document).BuildScript(Host.Checked(document), CancellationToken.None);
            MiscUtils.SetDataToClipboard(script, DataFormats.Text);
            Assert.EndsWith("ALTER PACKAGE \"SCOTT\".\"PKG\" COMPILE BODY;" + Environment.NewLine, Clipboard.GetText());
        }
    }

    [Fact]
    public void ExportActionRequiredObjectsToCsv()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            CompileJobs.CompileRunner runner = Host.Runner(document);
            // The export is checked after a Run, with the header row first and the invalid rows in
            // grid order.
            runner.Run(CancellationToken.None);
            runner.ExportCsv(file, CancellationToken.None);
            Assert.Equal(new[] { "Owner,Name,Type,Status", "SCOTT,PKG,PACKAGE BODY,INVALID", "SCOTT,P1,PROCEDURE,INVALID",
                "SCOTT,P2,PROCEDURE,INVALID", "SCOTT,T1,TYPE,INVALID" }, File.ReadAllLines(file));
            File.Delete(file);
        }
    }

    [Fact]
    public void CancelTheRunningRefresh()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            // A refresh that has just ended, its continuations still queued on the UI thread.
            Host.Presenter(document).Refresh();
            // SpinUntil does not pump messages, so the continuations of this refresh stay queued
            // on the UI thread.
            SpinWait.SpinUntil(() => !Host.Presenter(document).IsBusy());
            Thread.Sleep(100);
            using (SqliteConnection server = host.Dev.Open())
            {
                // The server is held busy, so the refresh is still running when it is cancelled.
                new SqliteCommand("BEGIN EXCLUSIVE; INSERT INTO DBA_OBJECTS VALUES ('SCOTT', 'A0', 'PROCEDURE', 'INVALID')", server).ExecuteNonQuery();
                Host.Click(document, "Refresh");
                // One DoEvents lets the click start the refresh, and the presenter then reports
                // busy.
                Application.DoEvents();
                Assert.True(Host.Presenter(document).IsBusy());
                Host.Click(document, "Cancel");
                new SqliteCommand("COMMIT", server).ExecuteNonQuery();
            }
            Host.WaitIdle(document);
            // A0 was committed only after the cancel, and it is missing from the grid. The
            // cancelled refresh leaves the earlier rows in place and reports no error.
            Assert.Equal(new[] { "PKG", "P1", "P2", "T1" }, Host.Names(Host.ActionRequired(document)));
            Assert.Empty(ServiceManager.ErrorList.Errors);
        }
    }

    [Fact]
    public void NavigateFromCompileErrorToItsRow()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            // An error whose source is P2's item should move the grid's current cell to row 2 when
            // the error list navigates to it.
            document.AddError(ErrorCategory.Error, "PLS-00201", null, Host.Item(document, "P2"));
            ServiceManager.ErrorList.Navigate(ServiceManager.ErrorList.Errors.Single());
            Assert.Equal(2, Host.View(document).ActionRequiredGrid.CurrentCell.RowIndex);
        }
    }

    [Fact]
    public void ClosingTheDocumentRemovesItsErrors()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            document.AddError(ErrorCategory.Error, "PLS-00201", null, Host.Item(document, "P2"));
            // Closing the document also clears its errors from the shared error list.
            host.Shell.CloseActiveDocument();
            Assert.Empty(ServiceManager.ErrorList.Errors);
            Assert.Empty(ServiceManager.Documents);
        }
    }

    [Fact]
    public void LicenceCheckRefusesCompileScriptAndCopy()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            // Each of the three jobs is refused with an error that mentions the licence. Rows stay
            // Pending, no SQL document opens, and P1 stays INVALID in the catalog.
            foreach (string button in new[] { "Compile", "Script", "Copy script" })
            {
                Host.Click(document, button);
                Host.WaitIdle(document);
            }
            Assert.Equal(3, ServiceManager.ErrorList.Errors.Count(e => e.Text.Contains("licence")));
            Assert.All(Host.ActionRequired(document).Rows.Cast<DataRow>(), r => Assert.Equal(OperationStatus.Pending, (OperationStatus)r["Result"]));
            Assert.Single(ServiceManager.Documents);
            Assert.Equal("INVALID", host.Dev.Scalar("SELECT STATUS FROM DBA_OBJECTS WHERE OBJECT_NAME = 'P1'"));
        }
    }
}
