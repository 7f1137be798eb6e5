/*
 * Wraps an error provider for compiling one database object. Each error's text is also kept
 * locally, so the caller can ask whether compiling failed and read the combined message. The error
 * itself is still forwarded to the inner provider, with this object attached.
 */
using System.Text;
using DbObjects;
using Devart.Shell;

namespace CompileErrorTracking
{
    class CompileErrorCollector : IErrorProvider
    {
        private IErrorProvider _baseErrorProvider;
        private DbObjectInfo _sqlObject;
        private StringBuilder _errorMessages = new StringBuilder();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CompileErrorCollector(IErrorProvider baseErrorProvider, DbObjectInfo sqlObject)
        {
            _baseErrorProvider = baseErrorProvider;
            _sqlObject = sqlObject;
        }

        public string GetErrorMessage()
        {
            return _errorMessages.ToString();
        }

        /// <summary>
        /// True once any AddError call has appended text, even for an empty description, because
        /// AppendLine still adds a line break.
        /// </summary>
        public bool HasErrors()
        {
            return _errorMessages.Length > 0;
        }

        /// <summary>
        /// Each description is appended as its own line. The caller's userData is ignored and
        /// replaced with the object given at construction, so the forwarded error points at that
        /// object.
        /// </summary>
        public IError AddError(ErrorCategory category, string description, string uniqueErrorId, object userData)
        {
            _errorMessages.AppendLine(description);
            return _baseErrorProvider.AddError(category, description, uniqueErrorId, _sqlObject);
        }

        public bool CanNavigate(IError error)
        {
            return _baseErrorProvider != null && _baseErrorProvider.CanNavigate(error);
        }

        public void NavigateToError(IError error)
        {
            if (_baseErrorProvider != null)
                _baseErrorProvider.NavigateToError(error);
        }

        public void OnRemoveError(IError error)
        {
            if (_baseErrorProvider != null)
                _baseErrorProvider.OnRemoveError(error);
        }
    }
}
