using System;

namespace Seagull.Framework.Undo
{
    /// <summary>
    /// A change that UndoRedoOperation can apply (Execute) and revert (Unexecute).
    /// </summary>
    public interface IUndoableCommand
    {
        Action<IUndoableCommand> CommandExecuted { get; set; }
        Action<IUndoableCommand> CommandUnExecuted { get; set; }

        /// <summary>
        /// Minor commands are undone and redone together with the next command on the stack.
        /// </summary>
        bool IsMinor { get; set; }

        void Execute();
        void Unexecute();
    }

    /// <summary>
    /// An undoable command with a friendly name, as shown by NamedUndoRedoOperation.
    /// </summary>
    public interface INamedUndoableCommand : IUndoableCommand
    {
        String Name { get; }
    }

    /// <summary>
    /// UndoableCommand that carries the name NamedUndoRedoOperation reports.
    /// </summary>
    public class NamedUndoableCommand<T> : UndoableCommand<T>, INamedUndoableCommand
    {
        public NamedUndoableCommand(String name, T oldValue, T newValue, Action<T> setterAction, Action<T> resetterAction = null,
                                    bool isMinor = false)
            : base(oldValue, newValue, setterAction, resetterAction, isMinor)
        {
            Name = name;
        }

        public String Name { get; private set; }
    }
}
