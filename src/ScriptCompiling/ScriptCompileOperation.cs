using System;
using System.Collections.Generic;
using System.Threading;
using CompileContexts;
using CompileErrorTracking;
using DbObjects;
using Devart.DbForge;
using Devart.Shell;
using OperationStates;

namespace ScriptCompiling
{
    /// <summary>
    /// Compiles each object in turn through one shared SQL executor, reporting a Started update
    /// before each object and a Completed or Failed update after it.
    /// </summary>
    class ScriptCompileOperation : ObjectLoadOperation
    {
        private IEnumerable<DbObjectInfo> _objectsToCompile;
        private ScriptBuilder _sqlObjectGenerator = new ScriptBuilder();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ScriptCompileOperation(CompileContext op, IEnumerable<DbObjectInfo> objectsToCompile)
            : base(op)
        {
            _objectsToCompile = objectsToCompile;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Execute(CancellationToken token)
        {
            // One executor is set up once and reused for every object; only its moniker, error
            // provider and SQL change per iteration.
            ISqlExecutor queryExecutor = IocContainerExtentions.Resolve<ISqlExecutor>(ServiceManager.GetContainer(AppServices.Provider.ConnectionSupport.Provider));
            queryExecutor.Name = "Compile";
            queryExecutor.ConnectionSupport = AppServices.Provider.ConnectionSupport;
            // Errors go to the per-object collector instead of message boxes, so a batch of
            // compiles is never stopped by a dialog.
            queryExecutor.ShowErrorMessages = false;
            queryExecutor.OutputLevel = OutputLevel.Detailed;

            foreach (DbObjectInfo sqlObject in _objectsToCompile)
            {
                // Cancellation is checked only between objects; an object already being compiled
                // runs to the end.
                token.ThrowIfCancellationRequested();

                CompileTask errorItem = new CompileTask();
                errorItem.SetSqlObject(sqlObject);
                errorItem.SetJobKind(JobKind.Compile);
                errorItem.SetOperation(OperationState.Started);
                OnErrorChange(errorItem);

                // A new collector per object keeps one object's compile errors from being counted
                // against the next.
                CompileErrorCollector sqlObjectManager = new CompileErrorCollector(AppServices.ErrorProvider, sqlObject);

                try
                {
                    queryExecutor.Moniker = (AppServices.ErrorProvider as IDocument).Moniker;
                    queryExecutor.ErrorProvider = sqlObjectManager;
                    queryExecutor.Sql = _sqlObjectGenerator.Generate(sqlObject);
                    queryExecutor.Start(true);

                    // Start(true) returns normally even when the server reports compile errors, so
                    // failure is decided by whether the collector received any.
                    if (sqlObjectManager.HasErrors())
                    {
                        errorItem.SetError(new MessageException(sqlObjectManager.GetErrorMessage()));
                        errorItem.SetOperation(OperationState.Failed);
                    }
                    else
                    {
                        errorItem.SetOperation(OperationState.Completed);
                    }
                }
                catch (Exception ex)
                {
                    errorItem.SetOperation(OperationState.Failed);
                    errorItem.SetError(ex);
                }
                finally
                {
                    // Runs on success, on a reported error and on an exception, so every Started
                    // update is always followed by a final one.
                    OnErrorChange(errorItem);
                }
                // Runs only if no exception escapes the loop body; exceptions are caught above, so
                // only cancellation skips marking objects.
                sqlObject.Kind = ObjectType.Processed;
            }
        }
    }
}
