using System.Collections;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// A fixed number of numbered on/off flags (0 .. CountOfFlags - 1). Numbers outside that range
    /// are never set.
    /// </summary>
    public class FlagSet
    {
        private readonly BitArray _flags;

        public FlagSet(int countOfFlags)
        {
            _flags = new BitArray(countOfFlags);
        }

        public int CountOfFlags
        {
            get { return _flags.Length; }
        }

        public void SetFlag(int index)
        {
            if (index >= 0 && index < _flags.Length)
                _flags[index] = true;
        }

        public void ClearFlag(int index)
        {
            if (index >= 0 && index < _flags.Length)
                _flags[index] = false;
        }

        public bool TestFlag(int index)
        {
            return index >= 0 && index < _flags.Length && _flags[index];
        }

        public void Clear()
        {
            _flags.SetAll(false);
        }
    }
}
