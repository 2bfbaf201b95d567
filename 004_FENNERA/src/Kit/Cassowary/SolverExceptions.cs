/*
 * Exception types for the Cassowary kit, all derived from SolverException so that one catch clause
 * covers every one of them. Each builds its message from a fixed text plus the string form of the
 * constraint or variable it is given.
 */
using System;

namespace FENNERA.Kit.Cassowary
{
    /// <summary>
    /// Not sealed, because it is the common base of the specific failures below; the message goes
    /// straight to Exception.
    /// </summary>
    internal class SolverException : Exception
    {
        public SolverException(string message) : base(message) { }
    }

    internal sealed class DuplicateConstraintException : SolverException
    {
        /// <summary>
        /// The constraint is turned into text by string concatenation, so its ToString decides the
        /// message; a null constraint leaves only the prefix.
        /// </summary>
        public DuplicateConstraintException(Constraint constraint) : base("duplicate constraint: " + constraint) { }
    }

    internal sealed class UnsatisfiableConstraintException : SolverException
    {
        public UnsatisfiableConstraintException(Constraint constraint) : base("unsatisfiable constraint: " + constraint) { }
    }

    internal sealed class UnknownConstraintException : SolverException
    {
        public UnknownConstraintException(Constraint constraint) : base("unknown constraint: " + constraint) { }
    }

    internal sealed class DuplicateEditVariableException : SolverException
    {
        public DuplicateEditVariableException(Variable variable) : base("duplicate edit variable: " + variable) { }
    }

    internal sealed class UnknownEditVariableException : SolverException
    {
        public UnknownEditVariableException(Variable variable) : base("unknown edit variable: " + variable) { }
    }

    internal sealed class BadRequiredStrengthException : SolverException
    {
        public BadRequiredStrengthException() : base("a required strength cannot be used here") { }
    }

    internal sealed class InternalSolverException : SolverException
    {
        public InternalSolverException(string message) : base(message) { }
    }
}
