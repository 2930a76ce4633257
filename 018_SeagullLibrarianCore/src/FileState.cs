/*
 * Holds a named file state with an id, publication and check-in flags, an in-use flag and the ids
 * of allowed previous states. After identities change, Id can be set directly and the
 * previous-state ids can be remapped in place. Equality compares the name, id, published and
 * check-in flags and the previous-state ids in order, while the hash code uses only the name.
 */
using System;
using System.Collections.Generic;

namespace Seagull.Librarian.Core
{
    public class FileState
    {
        string _name;
        int _id;
        bool _published;
        bool _allowedOnCheckIn;
        bool _defaultOnCheckIn;
        bool _isInUse;

        /// <summary>
        /// May be null. The array is kept by reference, so remapping changes the array given to the
        /// constructor and the one returned by AllowedPreviousStates.
        /// </summary>
        int[] _allowedPreviousStates;

        public FileState(string name, int id, bool published, bool allowedOnCheckIn, 
                         bool defaultOnCheckIn, bool isInUse, int[] allowedPreviousStates)
        {
            _name = name;
            _id = id;
            _published = published;
            _allowedOnCheckIn = allowedOnCheckIn;
            _defaultOnCheckIn = defaultOnCheckIn;
            _isInUse = isInUse;

            _allowedPreviousStates = allowedPreviousStates;
        }

        public string Name
        { 
            get { return _name; } 
        }
        
        public int Id 
        {
            get { return _id; }
            set { _id = value; }
        }
        
        public bool Published 
        {
            get { return _published; }
        }

        public bool AllowedOnCheckIn 
        {
            get { return _allowedOnCheckIn; }
        }

        public bool DefaultOnCheckIn 
        {
            get { return _defaultOnCheckIn; }
        }

        public bool IsInUse
        {
            get { return _isInUse; }
        }

        public override string ToString()
        {
            return Name;
        }

        public int[] AllowedPreviousStates
        {
            get { return _allowedPreviousStates; }
        }

        /// <summary>
        /// Each old-to-new pair overwrites every matching entry in place, one pair at a time in the
        /// map's enumeration order. So with {1→2, 2→3}, an entry of 1 ends as 3 if the 1→2 pair
        /// comes first. A null array or an empty map leaves the states unchanged.
        /// </summary>
        public void UpdateAllowedPreviousStates(Dictionary<int, int> modifiedIDsMap)
        {
            foreach (KeyValuePair<int, int> modifiedID in modifiedIDsMap)
            {
                for (int i = 0; _allowedPreviousStates != null && i < _allowedPreviousStates.Length; i++)
                {
                    if (_allowedPreviousStates[i] == modifiedID.Key)
                    {
                        _allowedPreviousStates[i] = modifiedID.Value;
                    }
                }
            }
        }

        public override int GetHashCode()
        {
            // Only the name feeds the hash, so states that Equals treats as equal always share a
            // hash. A null name hashes to 0.
            return _name == null ? 0 : _name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The object.Equals base check is reference equality, so this is a shortcut for the
            // same instance.
            if (base.Equals(obj))
            {
                return true;
            }

            FileState other = obj as FileState;
            if (other == null)
            {
                return false;
            }

            if (this._name != other._name)
            {
                return false;
            }

            if (this._id != other._id)
            {
                return false;
            }

            if (this._published != other._published)
            {
                return false;
            }

            if (this._allowedOnCheckIn != other._allowedOnCheckIn)
            {
                return false;
            }

            if (this._defaultOnCheckIn != other._defaultOnCheckIn)
            {
                return false;
            }

            // A null array and an empty array count as the same. Order matters, so {1, 2} and {2,
            // 1} are unequal.
            bool thisHasStates = ( this._allowedPreviousStates != null 
                                   && this._allowedPreviousStates.Length > 0);
            bool otherHasStates = ( other._allowedPreviousStates != null
                                    && other._allowedPreviousStates.Length > 0 );
            if ( thisHasStates && otherHasStates)
            {
                // Check that the states are the same
                if (this._allowedPreviousStates.Length == other._allowedPreviousStates.Length )
                {
                    for (int counter = 0; counter < this._allowedPreviousStates.Length; counter++)
                    {
                        if (this._allowedPreviousStates[counter] != other._allowedPreviousStates[counter])
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if ( thisHasStates )
                {
                    return false;
                }

                if ( otherHasStates )
                {
                    return false;
                }
            }

            return true;
        }
    }
}
