/*
 * Holds two lists of database objects, one for selected and one for excluded objects, and the
 * constructor creates both empty. The setters are private, so outside code can't replace the list
 * instances. It can still add or remove items through the getters.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DbObjects;

namespace CompileSelections
{
	internal class CompileSelection
	{
		private IList<DbObjectInfo> selectedObjects;
		private IList<DbObjectInfo> excludedObjects;
		#region Initialization

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CompileSelection()
		{
			SelectedObjects = new List<DbObjectInfo>();
			ExcludedObjects = new List<DbObjectInfo>();
		}

		#endregion

		#region Public properties

		public IList<DbObjectInfo> SelectedObjects
		{
			get
			{
				return selectedObjects;
			}
			private set
			{
				selectedObjects = value;
			}
		}

		public IList<DbObjectInfo> ExcludedObjects
		{
			get
			{
				return excludedObjects;
			}
			private set
			{
				excludedObjects = value;
			}
		}

		#endregion
	}
}
