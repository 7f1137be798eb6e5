/*
 * Describes one database object by owner schema, name, type text, status text and an ObjectType
 * value. Each of the four string properties carries a StringResource attribute that pairs it with
 * a caption key in OracleCompileManagerSR, plus a MaxLength limit. Kind has neither attribute.
 */
using System.Runtime.CompilerServices;
using Devart.DbForge.Oracle;
using Devart.Shell;

namespace DbObjects
{
	internal class DbObjectInfo
	{
		private string schema;
		private string name;
		private string type;
		private string status;
		private ObjectType kind;
		#region Initialization

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DbObjectInfo()
		{
		}

		#endregion

		#region Public properties

		/// <summary>
		/// MaxLength only records a limit. The setter below stores strings of any length as given.
		/// </summary>
		[MaxLength(30)]
		[StringResource(typeof(OracleCompileManagerSR), "ColumnOwner")]
		public string Schema
		{
			get
			{
				return schema;
			}
			set
			{
				schema = value;
			}
		}

		[MaxLength(30)]
		[StringResource(typeof(OracleCompileManagerSR), "ColumnName")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[StringResource(typeof(OracleCompileManagerSR), "ColumnType")]
		[MaxLength(19)]
		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		[MaxLength(7)]
		[StringResource(typeof(OracleCompileManagerSR), "ColumnCompiled")]
		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		/// <summary>
		/// Kind has no caption or length attribute.
		/// </summary>
		public ObjectType Kind
		{
			get
			{
				return kind;
			}
			set
			{
				kind = value;
			}
		}

		#endregion
	}
}
