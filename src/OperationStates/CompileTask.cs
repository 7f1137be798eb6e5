namespace OperationStates
{
    using System;
    using System.CodeDom.Compiler;
    using ConnectionMetadata;
    using ChangeHandling;

    /// <summary>
    /// Each operation is in exactly one of these three states; Completed and Failed are separate
    /// outcomes of a started operation.
    /// </summary>
    internal enum OperationState{Started,Completed,Failed,}
}

namespace ConnectionMetadata
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using Devart.DbForge;

    internal interface IConnectionInfo
    {
        System.Guid ConnectionId { get; }
        IDataConnectionSupport ConnectionSupport { get; }
        IList<string> ObjectNames { get; }
        /// <summary>
        /// Names listed here are the ones to skip, kept apart from ObjectNames.
        /// </summary>
        IList<string> ExcludedNames { get; }}
}

namespace ChangeHandling
{
    using System;
    using System.CodeDom.Compiler;

    internal interface IChangeApplier
    {
        /// <summary>
        /// Applies one compile task.
        /// </summary>
        void Apply(CompileTask task);}
}
