/*
 * Parses a path string, optionally followed by '?' and a qualifier, into a normalized item path, a
 * file or directory kind, and a date, transaction number or revision number. All parsing happens
 * in the constructor, and the read-only properties expose the results. Any exception raised while
 * parsing is rethrown as a VaultException with the invalid-path code.
 */
using System;
using System.IO;

namespace Seagull.Librarian.Core
{
    internal class VString
    {
        private string _item;
        private int _revision;
        private int _transaction;
        private DateTime _date;

        public enum VStringItemType : int { File = 0, Directory = 1, Unknown = 2 };
        public enum VStringOptionType : int { Revision = 0, Transaction = 1, Date = 2, Unknown = 3 };
        VStringItemType _itemType = VStringItemType.Unknown;
        VStringOptionType _option = VStringOptionType.Unknown; //initial value is not valid and is set in the constructor when an option is given

        public VString(string s)
        {
            try
            {
                // Only the first two parts are read, so text after a second '?' is ignored;
                // "a/b.txt?t5" gives item "a/b.txt" and qualifier "t5".
                string[] parts = s.Split(new char[] { '?' });
                _item = parts[0];

                string extension = Path.GetExtension(_item);
                // The kind comes from the extension alone, so a directory whose name contains a
                // dot is treated as a file.
                if (extension == string.Empty)
                    _itemType = VStringItemType.Directory;
                else
                    _itemType = VStringItemType.File;

                if (parts.Length > 1)
                {
                    // A date is tried first, before the 't' and 'r' forms; an empty qualifier such
                    // as "a?" fails here and then throws on the index below.
                    if (DateTime.TryParse(parts[1], out _date))
                    {
                        _option = VStringOptionType.Date;
                    }
                    else if (parts[1][0] == 't')
                    {
                        // A 't' followed by non-digits makes int.Parse throw, which the catch
                        // converts to a VaultException.
                        _transaction = int.Parse(parts[1].Substring(1));
                        _option = VStringOptionType.Transaction;
                    }
                    else
                    {
                        // "r2" and "2" both give revision 2; an unparsable rest leaves the option
                        // Unknown without raising an error.
                        string rVersion = parts[1][0] == 'r' ? parts[1].Substring(1) : parts[1];
                        int v;
                        if (int.TryParse(rVersion, out v))
                        {
                            _revision = v;
                            _option = VStringOptionType.Revision;
                        }
                    }
                }

                // Backslashes are converted before the trailing-slash trim, so "a\b\" becomes
                // "a/b", while a root path keeps its slash.
                _item = _item.Replace('\\', '/');

                if (!NodeString.IsRoot(_item))
                    _item = _item.TrimEnd('/');
            }
            catch (Exception e)
            {
                throw new VaultException(string.Format(Properties.Resources.ErrorInvalidPath, s), VaultException.Code.InvalidPath, e);
            }
        }

        public string Item
        {
            get
            {
                return _item;
            }
        }

        public int Revision
        {
            get
            {
                return _revision;
            }
        }

        public int Transaction
        {
            get
            {
                return _transaction;
            }
        }

        public DateTime Date
        {
            get
            {
                return _date;
            }
        }

        public VStringItemType ItemType
        {
            get
            {
                return _itemType;
            }
        }

        public VString.VStringOptionType OptionType
        {
            get
            {
                return _option;
            }
        }
    }
}
