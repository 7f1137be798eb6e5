/*
 * Runs four kinds of jobs over one shared CompileContext: loading the object list, compiling
 * objects, generating a script and exporting to CSV. Each public job method creates a fresh
 * CompileTask record and marks it Started. It then runs a worker operation built from the context
 * and marks the record Completed, or marks it Failed with the exception before rethrowing. Every
 * status change goes to the context's Observer when one is set, so an observer sees Started
 * followed by Completed or Failed for each job.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using ChangeHandling;
using CompileContexts;
using CompileSelections;
using ConnectionMetadata;
using CsvExporting;
using DbObjects;
using Devart.Shell;
using ObjectLoading;
using OperationStates;
using ScriptCompiling;
using ScriptGeneration;

namespace CompileJobs
{
	internal class CompileRunner
	{
		private CompileContext context;
		#region Initialization

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CompileRunner(IConnectionInfo provider)
		{
			// The selection starts empty and lives for the runner's lifetime. Selection has no
			// setter, but callers can still change its lists, and every later job sees those
			// changes.
			context = new CompileContext();
			context.Selection = new CompileSelection();
			context.Provider = provider;
		}

		#endregion

		#region Public properties

		public CompileSelection Selection
		{
			get
			{
				return context.Selection;
			}
		}

		public IConnectionInfo Provider
		{
			get
			{
				return context.Provider;
			}
		}

		/// <summary>
		/// Observer and ErrorProvider can be set or replaced between jobs. Each job reads them from
		/// the context when it runs.
		/// </summary>
		public IChangeApplier Observer
		{
			get
			{
				return context.Observer;
			}
			set
			{
				context.Observer = value;
			}
		}

		public IErrorProvider ErrorProvider
		{
			get
			{
				return context.ErrorProvider;
			}
			set
			{
				context.ErrorProvider = value;
			}
		}

		#endregion

		#region Job execution requests

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Run(CancellationToken cancellationToken)
		{
			CompileTask log = new CompileTask();
			log.SetJobKind(JobKind.Load);
			// Started is reported before the try. If the observer throws here, the job never runs
			// and no Failed record follows.
			SetInProgressState(log);
			try
			{
				ObjectListLoader task = 
					new ObjectListLoader(context);
				task.Run(cancellationToken);
			}
			catch (System.Exception exception)
			{
				SetFailedState(log, exception);
				// A bare throw keeps the original stack trace, so callers get the same exception
				// after the failure has been recorded.
				throw;
			}
			// This is reached only when the operation returns normally. If the operation reacts to
			// cancellation by throwing, that run is recorded as Failed.
			SetCompletedState(log);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CompileObjects(IList<DbObjectInfo> list, CancellationToken cancellationToken)
		{
			CompileTask log = new CompileTask();
			log.SetJobKind(JobKind.Compile);
			SetInProgressState(log);
			try
			{
				ScriptCompileOperation task = 
					new ScriptCompileOperation(context, list);
				task.Run(cancellationToken);
			}
			catch (System.Exception exception)
			{
				SetFailedState(log, exception);
				throw;
			}
			SetCompletedState(log);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string BuildScript(IList<DbObjectInfo> list, CancellationToken cancellationToken)
		{
			CompileTask log = new CompileTask();
			log.SetJobKind(JobKind.GenerateScript);
			// Callers never get this empty default. The return below is reached only after
			// GetScript's result has been assigned, because a failure rethrows.
			string result = string.Empty;
			SetInProgressState(log);
			try
			{
				ScriptGenerationOperation task = 
					new ScriptGenerationOperation(context, list);
				task.Run(cancellationToken);
				result = task.GetScript();
			}
			catch (System.Exception exception)
			{
				SetFailedState(log, exception);
				throw;
			}
			SetCompletedState(log);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ExportCsv(string fileName, CancellationToken cancellationToken)
		{
			CompileTask log = new CompileTask();
			log.SetJobKind(JobKind.CompileByName);
			SetInProgressState(log);
			try
			{
				ExportToCsv task =
					new ExportToCsv(context, fileName);
				task.Run(cancellationToken);
			}
			catch (System.Exception exception)
			{
				SetFailedState(log, exception);
				throw;
			}
			SetCompletedState(log);
		}

		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetInProgressState(CompileTask log)
		{
			log.SetStatus(OperationState.Started);
			NotifyLogUpdate(log);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetFailedState(CompileTask log, System.Exception exception)
		{
			log.SetStatus(OperationState.Failed);
			log.SetError(exception);
			NotifyLogUpdate(log);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetCompletedState(CompileTask log)
		{
			log.SetStatus(OperationState.Completed);
			NotifyLogUpdate(log);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NotifyLogUpdate(CompileTask log)
		{
			// Notifications are optional. Without an observer, the status changes are set on the
			// record and nothing else happens.
			if(context.Observer != null)
			{
				context.Observer.Apply(log);
			}
		}
	}
}
