using System.Runtime.CompilerServices;
using System.Threading;
using OperationStates;

namespace CompileContexts
{
	/// <summary>
	/// Base of every job: it works on the context it is given and reports state changes of single
	/// objects to the context's observer.
	/// </summary>
	internal abstract class ObjectLoadOperation
	{
		private CompileContext context;
		#region Initialization

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected ObjectLoadOperation(CompileContext context)
		{
			this.context = context;
		}

		#endregion

		#region Public properties

		public CompileContext Context
		{
			get
			{
				return context;
			}
		}

		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Run(CancellationToken token)
		{
			Execute(token);
		}

		protected abstract void Execute(CancellationToken token);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void OnStateChange(CompileTask task)
		{
			// With no observer the state change is not reported, as in CompileRunner.
			if (context.Observer != null)
				context.Observer.Apply(task);
		}
	}
}
