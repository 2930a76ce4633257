/*
 * Records changes as undoable commands on two stacks, so they can be undone and redone. Submit and
 * SubmitAndExecute pass each command through BeginTransaction and EndTransaction. While those
 * calls nest, the commands collect in one group, and that group is pushed when the depth returns
 * to zero. Undo pops commands, unexecutes them and moves them to the redo stack, running on
 * through minor ones. Redo does the same in reverse. Suppressed is set while undoing or redoing,
 * so commands triggered from there are neither recorded nor given the static callbacks.
 */
namespace Seagull.Framework.Undo
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Implements the undo/redo operations
    /// </summary>
    public class UndoRedoOperation
    {
        /// <summary>
        /// Nesting depth: a command whose Execute submits another goes 1, 2, 1, 0, and both
        /// commands end up in one group.
        /// </summary>
        private int _transaction;

        /// <summary>
        /// Collects the commands of the outermost transaction; null between transactions.
        /// </summary>
        protected UndoableCommandGroup _currentGroup;
        protected bool _canUndoEmptyStack;

        /// <summary>
        /// Static, so the callbacks are shared by every instance and attached to each command
        /// submitted while not suppressed.
        /// </summary>
        public static Action<IUndoableCommand> CommandExecuted { get; set; }
        public static Action<IUndoableCommand> CommandUnExecuted { get; set; }

        protected Stack<IUndoableCommand> _undoStack = new Stack<IUndoableCommand>();
        protected Stack<IUndoableCommand> _redoStack = new Stack<IUndoableCommand>();

        public UndoRedoOperation()
        {
            this._transaction = 0;
            this.Suppressed = false;
        }

        /// <summary>
        /// Gets a value indicating whether [Undo] is enabled
        /// </summary>
        public bool CanUndo
        {
            get
            {
                if (this._undoStack.Count == 0)
                {
                    // With an empty history, the answer is whatever SetCanUndoEmptyStack set; any
                    // submit, undo, redo or reset clears it.
                    return this._canUndoEmptyStack;
                }

                foreach (var command in this._undoStack)
                {
                    if (!command.IsMinor)
                    {
                        return true;
                    }
                }

                // Reading CanUndo empties a stack that holds only minor commands, so those
                // commands can no longer be undone.
                this._undoStack.Clear();
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [Redo] is enabled
        /// </summary>
        public bool CanRedo
        {
            get { return this._redoStack.Count > 0; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [Undo/Redo] is suppressed
        /// </summary>
        public bool Suppressed { get; set; }

        /// <summary>
        /// Submits and executes the specified undoable command
        /// </summary>
        public void SubmitAndExecute<T>(T oldValue, T newValue, Action<T> setter, bool checkModified = true, bool isMinor = false)
        {
            this.ClearCanUndoEmptyStack();
            // A change counts only when a non-null side differs by Equals: old 5 and new 5, or two
            // nulls, give false; old null and new "a" give true.
            var isModified = (oldValue != null && !oldValue.Equals(newValue) ||
                newValue != null && !newValue.Equals(oldValue));
            
            // With checkModified false, the command is recorded even when nothing changed.
            if (!checkModified || isModified)
            {
                this.SubmitAndExecute(new UndoableCommand<T>(oldValue, newValue, setter, null, isMinor));
            }
        }

        /// <summary>
        /// Submits the specified undoable command
        /// </summary>
        public void Submit<T>(T oldValue, T newValue, Action<T> setter, bool checkModified = true, bool isMinor = false)
        {
            this.ClearCanUndoEmptyStack();
            var isModified = (oldValue != null && !oldValue.Equals(newValue) ||
                newValue != null && !newValue.Equals(oldValue));

            if (!checkModified || isModified)
            {
                this.Submit(new UndoableCommand<T>(oldValue, newValue, setter, null, isMinor));
            }
        }

        /// <summary>
        /// Submit and executes the specified undoable command
        /// </summary>
        public void SubmitAndExecute(IUndoableCommand command)
        {
            this.ClearCanUndoEmptyStack();
            try
            {
                if(CommandExecuted != null && !this.Suppressed)
                    command.CommandExecuted = CommandExecuted;

                if (CommandUnExecuted != null && !this.Suppressed)
                    command.CommandUnExecuted = CommandUnExecuted;

                // The command joins the transaction before Execute runs, so commands that Execute
                // submits land in the same group; finally lowers the depth even if Execute throws.
                this.BeginTransaction(command);
                command.Execute();
            }
            finally
            {
                this.EndTransaction(command);
            }
        }

        /// <summary>
        /// Submits the specified undoable command
        /// </summary>
        public void Submit(IUndoableCommand command)
        {
            this.ClearCanUndoEmptyStack();
            try
            {
                if (CommandExecuted != null && !this.Suppressed)
                    command.CommandExecuted = CommandExecuted;

                if (CommandUnExecuted != null && !this.Suppressed)
                    command.CommandUnExecuted = CommandUnExecuted;

                // Records the command without calling Execute.
                this.BeginTransaction(command);
            }
            finally
            {
                this.EndTransaction(command);
            }
        }

        /// <summary>
        /// Undoes the last command; or more that are classified as minor
        /// </summary>
        public bool Undo()
        {
            this.ClearCanUndoEmptyStack();
            if (this._undoStack.Count == 0)
                return false;

            try
            {
                // While suppressed, commands submitted from Unexecute are dropped at depth zero,
                // so the redo stack survives.
                this.Suppressed = true;
                IUndoableCommand undoableCmd = null;
                do
                {
                    // With a stack of (top first) minor m2, minor m1 and major M, the loop undoes
                    // m2, m1 and M and stops after the non-minor M.
                    undoableCmd = this._undoStack.Pop();
                    undoableCmd.Unexecute();
                    this._redoStack.Push(undoableCmd);
                }
                while (undoableCmd.IsMinor && this._undoStack.Count > 0);
            }
            finally
            {
                // Reset to false, not to its earlier value.
                this.Suppressed = false;
            }

            return true;
        }

        /// <summary>
        /// Resets the undo/redo operations
        /// </summary>
        public void Reset()
        {
            this._undoStack.Clear();
            this._redoStack.Clear();
            this._canUndoEmptyStack = false;
        }

        /// <summary>
        /// Has an effect only while the undo stack is empty.
        /// </summary>
        public void SetCanUndoEmptyStack()
        {
            //Allows undo even when the history is empty
            if (this._undoStack.Count == 0)
                this._canUndoEmptyStack = true;
        }
        /// <summary>
        /// Redoes the last command; or more that are classified as minor
        /// </summary>
        public bool Redo()
        {
            this.ClearCanUndoEmptyStack();
            if ((!this.CanRedo))
                return false;

            try
            {
                this.Suppressed = true;
                IUndoableCommand undoableCmd = null;
                do
                {
                    // Continuing the example, M is on top of the redo stack, so redo executes M
                    // and then the minor m1 and m2 that follow it.
                    undoableCmd = this._redoStack.Pop();
                    undoableCmd.Execute();
                    this._undoStack.Push(undoableCmd);
                }
                while (this.CanRedo && this._redoStack.Peek().IsMinor);
            }
            finally
            {
                this.Suppressed = false;
            }

            return true;
        }

        /// <summary>
        /// Gets a new suppressor for this operation
        /// </summary>
        /// <remarks>
        /// 
        /// THIS IS INTENTIONALLY SET TO RETURN 'new UndoRedoSuppressor(this)' INSTEAD OF JUST 'this', AS IS USUALLY THE FORM
        /// 
        /// IT IS NEEDED, AVOID CHANGING.
        /// 
        /// </remarks>
        public IDisposable UndoSuppressor
        {
            get	{ return new UndoRedoSuppressor(this); }
        }

        protected void ClearCanUndoEmptyStack()
        {
            this._canUndoEmptyStack = false;
        }
        #region Private Methods

        private void BeginTransaction(IUndoableCommand cmd)
        {
            this._transaction += 1;

            // Only the outermost call creates the group.
            if (this._currentGroup == null)
                this._currentGroup = new UndoableCommandGroup();
            this._currentGroup.Add(cmd);
        }

        private void EndTransaction(IUndoableCommand cmd)
        {
            this._transaction -= 1;
            if (this._transaction == 0)
            {
                // A suppressed transaction is discarded and the redo stack is kept.
                if (!this.Suppressed)
                {
                    this._redoStack.Clear();
                    // A single command is pushed as itself; several commands are pushed as one
                    // group, so one Undo reverts them all.
                    if (this._currentGroup.Count == 1)
                        this._undoStack.Push(this._currentGroup[0]);
                    else
                        this._undoStack.Push(this._currentGroup);
                }

                this._currentGroup = null;
            }
            else
            {
                // When an inner transaction ends while suppressed, the last entry added to the
                // group is removed.
                if (this.Suppressed && this._currentGroup != null && this._currentGroup.Count > 0)
                    this._currentGroup.RemoveAt(this._currentGroup.Count - 1);
            }
        }

        #endregion Private Methods
    }
}
