/*
 * Implements IConnectionInfo for Oracle with a fixed provider id, a settable data connection and
 * two string filter lists. The constructor starts both filter lists empty. The public setters
 * store whatever list they are given, null included, so code reading the filters can rely on
 * non-null lists only until someone assigns one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ConnectionMetadata;
using Devart.DbForge;

namespace ConnectionProviders
{
	/// <summary>
	/// SchemaFilters lists the owners to show and ObjectFilters their object types.
	/// </summary>
	internal class OracleConnectionProvider : IConnectionInfo
	{
		private IDataConnectionSupport connectionSupport;
		private IList<string> schemaFilters;
		private IList<string> objectFilters;
		#region Initialization

		[MethodImpl(MethodImplOptions.NoInlining)]
		public OracleConnectionProvider()
		{
			// ObjectFilters and SchemaFilters start as empty lists, not null.
			ObjectFilters = new List<string>();
			SchemaFilters = new List<string>();
		}

		#endregion

		#region Public properties

		public Guid ProviderId
		{
			get
			{
				// ProviderId has no setter, so every instance reports the same constant.
				return Constants.OracleProviderId;
			}
		}

		/// <summary>
		/// Stays null until a caller assigns it. Nothing here opens or checks the connection.
		/// </summary>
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

		public IList<string> SchemaFilters
		{
			get
			{
				return schemaFilters;
			}
			set
			{
				schemaFilters = value;
			}
		}

		public IList<string> ObjectFilters
		{
			get
			{
				return objectFilters;
			}
			set
			{
				objectFilters = value;
			}
		}

		#endregion
	}
}
