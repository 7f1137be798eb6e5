using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ConnectionMetadata;
using Devart.DbForge;

namespace ConnectionProviders
{
	/// <summary>
	/// The setters are crossed: SchemaFilters fills ObjectNames and ObjectFilters fills
	/// ExcludedNames.
	/// </summary>
	internal class OracleConnectionProvider : IConnectionInfo
	{
		private IDataConnectionSupport connectionSupport;
		private IList<string> objectNames;
		private IList<string> excludedNames;
		#region Initialization

		[MethodImpl(MethodImplOptions.NoInlining)]
		public OracleConnectionProvider()
		{
			// ObjectFilters and SchemaFilters are assigned so that ExcludedNames and ObjectNames
			// start as empty lists, not null.
			ObjectFilters = new List<string>();
			SchemaFilters = new List<string>();
		}

		#endregion

		#region Public properties

		public Guid ProviderId
		{
			get
			{
				return Constants.OracleProviderId;
			}
		}

		public IDataConnectionSupport ConnectionSupport
		{
			get
			{
				return connectionSupport;
			}
			set
			{
				connectionSupport = value;
			}
		}

		public IList<string> ObjectNames
		{
			get
			{
				return objectNames;
			}
		}

		public IList<string> SchemaFilters
		{
			set
			{
				objectNames = value;
			}
		}

		public IList<string> ExcludedNames
		{
			get
			{
				return excludedNames;
			}
		}

		public IList<string> ObjectFilters
		{
			set
			{
				excludedNames = value;
			}
		}

		#endregion
	}
}
