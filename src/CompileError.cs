/*
 * Compile error that carries the database object it was raised for, so navigation can later find
 * that object; it has no text position.
 */
using DbObjects;
using Devart.Shell;

class CompileError : Devart.Shell.Common.Error
{
    private DbObjectInfo _sqlObject;

    internal CompileError(IErrorProvider provider, ErrorCategory category, string text, string fileName, DbObjectInfo sqlObject)
        : base(provider, category, text, fileName, TextSpan.Empty)
    {
        _sqlObject = sqlObject;
    }

    public DbObjectInfo GetSourceObject()
    {
        return _sqlObject;
    }
}
