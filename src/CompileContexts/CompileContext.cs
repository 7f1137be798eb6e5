/*
 * Holds the four collaborators that a compile job shares: connection info, the object selection,
 * the change observer and the error provider. It is a plain holder with no checks. Each value
 * stays null until a caller assigns it, and the job operations that receive this context read them
 * directly.
 */
using System.Runtime.CompilerServices;
using ChangeHandling;
using CompileSelections;
using ConnectionMetadata;
using Devart.Shell;

namespace CompileContexts
{
	internal class CompileContext
	{
		private IConnectionInfo provider;
		private CompileSelection selection;
		/// <summary>
		/// Gets job status records. CompileRunner skips every notification while this is null.
		/// </summary>
		private IChangeApplier observer;
		private IErrorProvider errorProvider;
		#region Initialization

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CompileContext()
		{
		}

		#endregion

		#region Public properties

		public IConnectionInfo Provider
		{
			get
			{
				return provider;
			}
			set
			{
				provider = value;
			}
		}

		public CompileSelection Selection
		{
			get
			{
				return selection;
			}
			set
			{
				selection = value;
			}
		}

		public IChangeApplier Observer
		{
			get
			{
				return observer;
			}
			set
			{
				observer = value;
			}
		}

		public IErrorProvider ErrorProvider
		{
			get
			{
				return errorProvider;
			}
			set
			{
				errorProvider = value;
			}
		}

		#endregion
	}
}
