using System;

namespace Seagull.Framework.Undo {
    /// <summary>
    /// An Undo/Redo stack primarily meant for UI interaction
    /// </summary>
    public class NamedUndoRedoOperation : UndoRedoOperation {
        /// <summary>
        /// What is the name of the next Action to be undone, if any?
        /// </summary>
        public String CurrentUndoCommandName { get { return _undoStack.Count == 0 ? null : (_undoStack.Peek() as INamedUndoableCommand)?.Name; } }

        /// <summary>
        /// What is the name of the next Action to be redone, if any?
        /// </summary>
        public String CurrentRedoCommandName { get { return _redoStack.Count == 0 ? null : (_redoStack.Peek() as INamedUndoableCommand)?.Name; } }

        /// <summary>
        /// <see cref="UndoRedoOperation.SubmitAndExecute(IUndoableCommand)"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="commandName">Friendly name of the command</param>
        /// <param name="oldValue">The previous value of whatever you are modifying</param>
        /// <param name="newValue">The new value of whatever you are modifying</param>
        /// <param name="setter">How to revert the change on <see cref="INamedUndoableCommand.Undo"/></param>
        /// <param name="checkModified">Ignore if <see cref="oldValue"/>==<see cref="newValue"/></param>
        /// <param name="isMinor">Notes that this command changes some property that changes how we checkDirty()</param>
        public void SubmitAndExecute<T>(String commandName, T oldValue, T newValue, Action<T> setter, Boolean checkModified=true,Boolean isMinor=false) {
            // Runs even when nothing is submitted because the values match.
            ClearCanUndoEmptyStack();
            // Both directions are checked so a null on either side counts as a change; two nulls
            // give false. Equals uses the type's own equality, so reference types without an
            // override compare by identity.
            bool modified = ((oldValue != null && !oldValue.Equals(newValue)) || (newValue != null && !newValue.Equals(oldValue)));
            // checkModified false submits even when the values are equal.
            if (!checkModified || modified) {
                // SubmitAndExecute runs the command now, so the setter is applied with newValue as
                // part of submitting.
                SubmitAndExecute(new NamedUndoableCommand<T>(commandName, oldValue, newValue, setter, null, isMinor));
            }
        }
        
        /// <summary>
        /// <see cref="UndoRedoOperation.Submit(IUndoableCommand)"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="commandName">Friendly name of the command</param>
        /// <param name="oldValue">The previous value of whatever you are modifying</param>
        /// <param name="newValue">The new value of whatever you are modifying</param>
        /// <param name="setter">How to revert the change on <see cref="INamedUndoableCommand.Undo"/></param>
        /// <param name="checkModified">Ignore if <see cref="oldValue"/>==<see cref="newValue"/></param>
        /// <param name="isMinor">Notes that this command changes some property that changes how we checkDirty()</param>
        public void Submit<T>(String commandName, T oldValue, T newValue, Action<T> setter, Boolean checkModified=true, Boolean isMinor = false) {
            // Runs even when nothing is submitted because the values match.
            ClearCanUndoEmptyStack();
            // Same change test as SubmitAndExecute: null against non-null is a change, null
            // against null is not.
            bool modified = ((oldValue != null && !oldValue.Equals(newValue)) || (newValue != null && !newValue.Equals(oldValue)));
            if (!checkModified || modified) {
                // Submit records the command without running it; the caller must already have
                // applied newValue.
                Submit(new NamedUndoableCommand<T>(commandName, oldValue, newValue, setter,null, isMinor));
            }
        }
    }
}
