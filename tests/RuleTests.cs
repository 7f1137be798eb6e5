/*
 * Checks rules the compile jobs rely on: which objects the loader reads, how folder item types map
 * to object types, how document captions get counters, how CSV export treats existing files and
 * cancellation, and where a compile stops when cancelled. Each test builds a disposable Host that
 * supplies the Dev connection and shell, then drives documents or a CompileRunner directly and
 * asserts on results or database state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ChangeHandling;
using CompileJobs;
using CompileManagerDocuments;
using CompileManagerUi;
using ConnectionProviders;
using DbObjects;
using Devart.DbForge.Common.Schema;
using OperationStates;
using Xunit;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void LoaderReadsDbaObjectsWithTheDbaRoleElseAllObjects()
    {
        using (Host host = new Host())
        {
            // With only SYS as the schema filter and every object type allowed, the first run
            // finds nothing; after a DBA row is added to SESSION_ROLES, rerunning the same runner
            // yields exactly S1.
            OracleConnectionProvider link = new OracleConnectionProvider();
            link.ConnectionSupport = host.Dev;
            link.SchemaFilters = new List<string> { "SYS" };
            link.ObjectFilters = new List<string>(CompileManagerPresenter.ObjectTypeNames);
            CompileRunner runner = new CompileRunner(link);
            runner.Run(CancellationToken.None);
            Assert.Empty(runner.Selection.SelectedObjects);

            host.Dev.Execute("INSERT INTO SESSION_ROLES VALUES ('DBA')");
            runner.Run(CancellationToken.None);
            Assert.Equal("S1", runner.Selection.SelectedObjects.Single().Name);
        }
    }

    [Fact]
    public void FolderItemTypeMapsToObjectTypeAndAnUnknownTypeFails()
    {
        using (Host host = new Host())
        {
            SchemaNode scott = new SchemaNode(host.Dev, "SCOTT");
            // The item type "ObjectType" is accepted and leaves T1 as the only object needing
            // action, while "Table" is rejected with ArgumentException.
            Assert.Equal(new[] { "T1" }, Host.Names(Host.ActionRequired(host.Open(new ObjectFolder(scott, "ObjectType")))));
            host.Shell.CloseActiveDocument();
            Assert.Throws<ArgumentException>(() => host.Open(new ObjectFolder(scott, "Table")));
        }
    }

    [Fact]
    public void CaptionTakenByAnotherDocumentGetsACounter()
    {
        using (Host host = new Host())
        {
            // The first Dev document holds the plain caption, so the second document switched to
            // Dev is named with counter 1.
            host.Open(host.Dev);
            CompileManagerDocument shared = host.Open(null);
            Host.View(shared).ConnectionSelector.SelectedItem = host.Dev;
            // Waits until the document is idle before its name is read.
            Host.WaitIdle(shared);
            Assert.Equal("Invalid Object Manager 1 (Dev)", shared.Name);
        }
    }

    [Fact]
    public void CsvExportNeverOverwritesAFileAndStopsRowByRowWhenCancelled()
    {
        using (Host host = new Host())
        {
            CompileRunner runner = Host.Runner(host.Open(host.Dev));
            runner.Run(CancellationToken.None);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "kept");
            // The file already exists, so export throws and leaves its contents untouched.
            Assert.Throws<IOException>(() => runner.ExportCsv(file, CancellationToken.None));
            Assert.Equal("kept", File.ReadAllText(file));

            File.Delete(file);
            // An already cancelled token still produces the header line but no data rows.
            runner.ExportCsv(file, new CancellationToken(true));
            Assert.Equal(new[] { "Owner,Name,Type,Status" }, File.ReadAllLines(file));
            File.Delete(file);
        }
    }

    [Fact]
    public void CancellingACompileStopsBetweenObjects()
    {
        using (Host host = new Host())
        {
            CompileManagerDocument document = host.Open(host.Dev);
            List<DbObjectInfo> items = Host.Checked(document);
            CancelOnStart observer = new CancelOnStart();
            CompileRunner runner = Host.Runner(document);
            runner.Observer = observer;
            Assert.Throws<OperationCanceledException>(() => runner.CompileObjects(items, observer.Source.Token));
            // After cancellation the first item is Processed and the second only Checked, and P1
            // stays INVALID in the database.
            Assert.Equal(new[] { "Processed", "Checked" }, items.Take(2).Select(o => o.Kind.ToString()));
            Assert.Equal("INVALID", host.Dev.Scalar("SELECT STATUS FROM DBA_OBJECTS WHERE OBJECT_NAME = 'P1'"));
        }
    }

    /// <summary>Cancels as soon as the first object starts compiling.</summary>
    private class CancelOnStart : IChangeApplier
    {
        public readonly CancellationTokenSource Source = new CancellationTokenSource();

        public void Apply(CompileTask task)
        {
            // Cancels only for a task that carries an object and reports Started.
            if (task.CompileObjectInstance() != null && task.Status() == OperationState.Started)
                Source.Cancel();
        }
    }
}
