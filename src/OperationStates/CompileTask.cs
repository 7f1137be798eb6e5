namespace OperationStates
{
    using System;

    /// <summary>
    /// Each operation is in exactly one of these three states; Completed and Failed are separate
    /// outcomes of a started operation.
    /// </summary>
    internal enum OperationState{Started,Completed,Failed,}

    internal enum JobKind{Load,Compile,GenerateScript,CompileByName,}

    /// <summary>
    /// One state report of a job: its kind, the object it concerns (null for a whole job), its state
    /// and, once it failed, the exception.
    /// </summary>
    internal class CompileTask
    {
        private DbObjects.DbObjectInfo sqlObject;
        private JobKind jobKind;
        private OperationState operation;
        private Exception error;

        public void SetSqlObject(DbObjects.DbObjectInfo value)
        {
            sqlObject = value;
        }

        public DbObjects.DbObjectInfo CompileObjectInstance()
        {
            return sqlObject;
        }

        public void SetJobKind(JobKind value)
        {
            jobKind = value;
        }

        public void SetStatus(OperationState value)
        {
            operation = value;
        }

        public OperationState Status()
        {
            return operation;
        }

        public void SetError(Exception value)
        {
            error = value;
        }

        public Exception Exception()
        {
            return error;
        }
    }
}

namespace ConnectionMetadata
{
    using System.Collections.Generic;
    using Devart.DbForge;

    internal interface IConnectionInfo
    {
        System.Guid ProviderId { get; }
        IDataConnectionSupport ConnectionSupport { get; }
        IList<string> SchemaFilters { get; }
        /// <summary>
        /// The object types listed, kept apart from the schemas in SchemaFilters.
        /// </summary>
        IList<string> ObjectFilters { get; }}
}

namespace ChangeHandling
{
    using OperationStates;

    internal interface IChangeApplier
    {
        /// <summary>
        /// Applies one compile task.
        /// </summary>
        void Apply(CompileTask task);}
}
