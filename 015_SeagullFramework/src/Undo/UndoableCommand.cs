/*
 * Records one value change as an old value, a new value and the delegates that apply them, so the
 * change can be done and undone. Execute passes the new value to the setter. Unexecute passes the
 * old value back, preferring the resetter when there is one. After each step the matching
 * notification callback receives the command.
 */
using System;
using Seagull.Framework.Logging;

namespace Seagull.Framework.Undo
{
    public class UndoableCommand<T> : IUndoableCommand
    {
        public UndoableCommand(T oldValue, T newValue, Action<T> setterAction, Action<T> resetterAction = null,
                               bool isMinor = false)
        {
            _oldValue = oldValue;
            _newValue = newValue;
            SetterAction = setterAction;
            ResetterAction = resetterAction;
            IsMinor = isMinor;
        }

        public Action<T> SetterAction { get; set; }
        public Action<T> ResetterAction { get; set; }

        public Action<IUndoableCommand> CommandExecuted { get; set; }
        public Action<IUndoableCommand> CommandUnExecuted { get; set; }

        public bool IsMinor { get; set; }

        public void Execute()
        {
            if (SetterAction != null)
            {
                // Logs the name of the setter's target method, which can be a compiler-generated
                // name when the setter is a lambda.
                _log.Trace("Execute {0}: {1}", SetterAction.Method.Name, _newValue);
                SetterAction.Invoke(_newValue);
            }

            if (CommandExecuted != null)
            {
                CommandExecuted(this);
            }
        }

        public void Unexecute()
        {
            if (ResetterAction != null)
            {
                _log.Trace("UnExecute {0}: {1}", ResetterAction.Method.Name, _oldValue);
                ResetterAction.Invoke(_oldValue);
            }
            else if (SetterAction != null)
            {
                _log.Trace("UnExecute {0}: {1}", SetterAction.Method.Name, _oldValue);
                SetterAction.Invoke(_oldValue);
            }

            if (CommandUnExecuted != null)
            {
                CommandUnExecuted(this);
            }
        }

        private T _oldValue;
        private T _newValue;

        private static Log _log = new Log();
    }
}
