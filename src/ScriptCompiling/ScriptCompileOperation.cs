/*
 * Compiles each given database object in turn by running its generated script through one SQL
 * executor. A task state is reported before and after each object. A fresh error collector per
 * object gathers that object's error messages, which decide whether its task ends Completed or
 * Failed.
 */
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
    class ScriptCompileOperation : ObjectLoadOperation
    {
        private IEnumerable<DbObjectInfo> _objectsToCompile;
        private ScriptBuilder _scriptBuilder = new ScriptBuilder();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ScriptCompileOperation(CompileContext context, IEnumerable<DbObjectInfo> objectsToCompile)
            : base(context)
        {
            _objectsToCompile = objectsToCompile;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Execute(CancellationToken token)
        {
            // One executor is resolved from the provider's container and configured once, then
            // reused for every object. The executor does not show error messages itself; they are
            // collected instead.
            ISqlExecutor queryExecutor = IocContainerExtentions.Resolve<ISqlExecutor>(ServiceManager.GetContainer(Context.Provider.ConnectionSupport.Provider));
            queryExecutor.Name = "Compile";
            queryExecutor.ConnectionSupport = Context.Provider.ConnectionSupport;
            queryExecutor.ShowErrorMessages = false;
            queryExecutor.OutputLevel = OutputLevel.Detailed;

            foreach (DbObjectInfo sqlObject in _objectsToCompile)
            {
                // Cancellation is only checked before each object, so the object in progress
                // finishes first.
                token.ThrowIfCancellationRequested();

                CompileTask task = new CompileTask();
                task.SetSqlObject(sqlObject);
                task.SetJobKind(JobKind.Compile);
                task.SetStatus(OperationState.Started);
                OnStateChange(task);

                CompileErrorCollector errorCollector = new CompileErrorCollector(Context.ErrorProvider, sqlObject);

                try
                {
                    // The error provider is read as a document to get its moniker. Any exception
                    // here or during the run is caught below and marks this object as failed.
                    queryExecutor.Moniker = (Context.ErrorProvider as IDocument).Moniker;
                    queryExecutor.ErrorProvider = errorCollector;
                    queryExecutor.Sql = _scriptBuilder.Generate(sqlObject);
                    queryExecutor.Start(true);

                    // Errors reported through the collector mark the task failed, with all
                    // messages joined line by line as the error.
                    if (errorCollector.HasErrors())
                    {
                        task.SetError(new MessageException(errorCollector.GetErrorMessage()));
                        task.SetStatus(OperationState.Failed);
                    }
                    else
                    {
                        task.SetStatus(OperationState.Completed);
                    }
                }
                catch (Exception ex)
                {
                    task.SetStatus(OperationState.Failed);
                    task.SetError(ex);
                }
                finally
                {
                    OnStateChange(task);
                }
                // The object is marked processed whether compiling succeeded or failed.
                sqlObject.Kind = ObjectType.Processed;
            }
        }
    }
}
