/*
 * Builds one SQL script for a list of database objects: a connection header, two line breaks, then
 * each object's generated script followed by a semicolon and a line break. The result is stored
 * only after the loop finishes and is read through GetScript.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CompileContexts;
using DbObjects;
using Devart.DbForge;

namespace ScriptGeneration
{
    class ScriptGenerationOperation : ObjectLoadOperation
    {
        private IList<DbObjectInfo> _toScript;
        private string _script;
        private ScriptBuilder _scriptBuilder = new ScriptBuilder();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ScriptGenerationOperation(CompileContext context, IList<DbObjectInfo> toScript)
            : base(context)
        {
            _toScript = toScript;
        }

        public string GetScript()
        {
            return _script;
        }

        private void SetScript(string script)
        {
            _script = script;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Execute(CancellationToken token)
        {
            StringBuilder script = new StringBuilder(DbForgeUtils.GenerateScriptHeader(Context.Provider.ConnectionSupport, false));
            script.AppendLine();
            script.AppendLine();
            foreach (DbObjectInfo sqlObject in _toScript)
            {
                // Cancelling throws before SetScript runs, so GetScript keeps its previous value,
                // which is null if no run has completed.
                token.ThrowIfCancellationRequested();

                script.Append(_scriptBuilder.Generate(sqlObject)).AppendLine(";");
            }
            SetScript(script.ToString());
        }
    }
}
