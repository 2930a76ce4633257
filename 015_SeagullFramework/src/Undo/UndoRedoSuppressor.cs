using System;

namespace Seagull.Framework.Undo
{
    /// <summary>
    /// UndoRedoSuppressor is used in an using block: it disable undo within this using block because sometimes add undo object will 
    /// break UI. It also can fix issue that the undo/redo logic is too too complex to make the code work
    /// -- NOTICE -- it will re-enable undo on dispose
    /// </summary>
    public class UndoRedoSuppressor : IDisposable
    {
        #region constructor

        /// <summary>
        /// constructor: disable undo/redo 
        /// </summary>
        public UndoRedoSuppressor(UndoRedoOperation undoRedo)
        {
            _undoRedoOperation = undoRedo;
            if (_undoRedoOperation != null) {
                // The prior value is saved so nested suppressors restore correctly; only the
                // outermost one re-enables undo.
                _suppressed = _undoRedoOperation.Suppressed;
                _undoRedoOperation.Suppressed = true;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose-restore undo 
        /// </summary>
        public void Dispose()
        {
            // Restores the saved value, not true-or-false, so disposing twice has no further
            // effect.
            if (_undoRedoOperation != null) {
                _undoRedoOperation.Suppressed = _suppressed;
            }
        }
        #endregion

        #region private members

        /// <summary>
        /// undoRedoOperation which is disabled within this instance
        /// </summary>
        private UndoRedoOperation _undoRedoOperation;
        /// <summary>
        /// original Suppressed value, restored on dispose
        /// </summary>
        private bool _suppressed = false;
        #endregion
    }
}
