/*
 * Groups commands so they run as one undoable unit. Execute runs the children in list order and
 * Unexecute runs them from last to first, so each step is reversed only after the steps added
 * after it. The group can itself sit inside another group, since it implements the same command
 * interface.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Seagull.Framework.Undo
{
    public class UndoableCommandGroup : IUndoableCommand
    {
        private List<IUndoableCommand> _commandGroup;
        /// <summary>
        /// Null means no explicit value was set, so IsMinor is derived from the children.
        /// </summary>
        private bool? _isMinor;

        public UndoableCommandGroup()
        {
            _commandGroup = new List<IUndoableCommand>();
        }
        public Action<IUndoableCommand> CommandExecuted { get; set; }
        public Action<IUndoableCommand> CommandUnExecuted { get; set; }

        public int Count
        {
            get { return _commandGroup.Count; }
        }

        #region IUndoableCommand

        /// <summary>
        /// Gets or sets whether or not the Command is considered minor
        /// </summary>
        public bool IsMinor
        {
            // An explicit setting wins; otherwise the group is minor only when every child is
            // minor, so an empty group reports true.
            get
            {
                if(_isMinor.HasValue)
                {
                    return _isMinor.Value;
                }

                foreach(var commandGroupItem in _commandGroup)
                {
                    if(commandGroupItem.IsMinor == false)
                    {
                        return false;
                    }
                }

                return true;
            }

            set
            {
                _isMinor = value;
            }
        }

        /// <summary>
        /// Executes the Command
        /// </summary>
        public void Execute()
        {
            foreach (var command in _commandGroup)
            {
                command.Execute();
            }
        }

        /// <summary>
        /// Unexecutes the Command
        /// </summary>
        public void Unexecute()
        {
            // Reverse order: for children A, B, C, Unexecute undoes C, then B, then A.
            for (int i = _commandGroup.Count - 1; i >= 0; i--)
            {
                _commandGroup[i].Unexecute();
            }
        }

        #endregion

        public void Add(IUndoableCommand command)
        {
            _commandGroup.Add(command);
        }

        public void Clear()
        {
            _commandGroup.Clear();
        }

        /// <summary>
        /// Changing the list changes the order used by both Execute and Unexecute.
        /// </summary>
        public void Insert(int index, IUndoableCommand command)
        {
            _commandGroup.Insert(index, command);
		}

		public void RemoveAt(int index)
		{
			_commandGroup.RemoveAt(index);
		}

		public IUndoableCommand this[int index]
        {
            get
            {
                return _commandGroup[index];
            }
            set
            {
                _commandGroup[index] = value;
            }
        }
    }
}
