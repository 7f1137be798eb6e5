using System.Runtime.CompilerServices;

namespace DbObjects
{
	/// <summary>
	/// Builds the Oracle statement that recompiles one object, without the closing semicolon. A body
	/// is compiled through its specification's type: ALTER PACKAGE ... COMPILE BODY.
	/// </summary>
	internal class ScriptBuilder
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Generate(DbObjectInfo sqlObject)
		{
			string type = sqlObject.Type;
			string body = string.Empty;
			if (type.EndsWith(" BODY"))
			{
				type = type.Substring(0, type.Length - " BODY".Length);
				body = " BODY";
			}
			return string.Format("ALTER {0} \"{1}\".\"{2}\" COMPILE{3}", type, sqlObject.Schema, sqlObject.Name, body);
		}
	}
}
