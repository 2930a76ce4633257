using System;
using System.Collections.Generic;
using System.Text;
using Seagull.Framework.Logging;
using Seagull.Librarian.Core.Properties;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core
{
   

   public class NodeString
   {
      public const char Delimiter = '/';
      public static readonly string Root = Constants.VaultRootString;
      public static readonly string RootNodePath = Root + "8313F450-DAE3-4B2F-9C44-8F741AE7559F";
      private const string _rootGUID = "8313F450-DAE3-4B2F-9C44-8F741AE7559F";

      private string _path;
      private List<string> _elements;

      #region Properties
      public string Path
      {
         get
         {
            if (_path == null)
            {
               BuildStack();
               if (_elements.Count <= 0)
                  return Root;
               else
               {
                  StringBuilder sb = new StringBuilder();
                  sb.Append("lib:/");
                        
                  foreach (string s in _elements)
                  {
                     sb.Append(Delimiter);
                     sb.Append(s);
                  }
                  _path = sb.ToString();
               }
            }
            return _path;
         }
         set
         {
            // The prefix is checked case-insensitively; a null value throws NullReferenceException
            // here, and the path constructor reaches this setter too.
            if (!value.StartsWith(Root, StringComparison.InvariantCultureIgnoreCase))
               throw new VaultException(string.Format(Resources.ErrorInvalidPath, value), VaultException.Code.InvalidPath);
            _path = value;
            _elements = null;
         }
      }

      public int Segments
      {
         get
         {
            BuildStack();
            return _elements.Count;
         }
      }

      public string LastSegment
      {
         get
         {
            BuildStack();
            // On the root there are no segments, so the index is -1 and the list throws.
            return _elements[_elements.Count - 1];
         }
      }

      public string this[int index]
      {
         get
         {
            BuildStack();
            return _elements[index];
         }
      }

      #endregion

      #region Constructors
      public NodeString()
      {
      }

      public NodeString(string path)
      {
         this.Path = path;
      }
      #endregion

      #region Public Methods
      public void Add(string element)
      {
         BuildStack();
         _elements.Add(element);
         _path = null;
      }

      public string Remove()
      {
         BuildStack();
         _path = null;
         return Remove(_elements);
      }

      /// <summary>
      /// A case-insensitive test of segment prefixes: a path counts as a child of itself, and every
      /// path is a child of the root.
      /// </summary>
      public bool IsChildOf(NodeString potentialParent)
      {
         this.BuildStack();
         potentialParent.BuildStack();

         List<string> list = potentialParent._elements;

         if (list.Count > this._elements.Count)
         {
            return false;
         }

         for (int i = 0; i < list.Count; i++)
         {
            if (string.Compare(this._elements[i], list[i], true) != 0)
            {
               return false;
            }
         }

         return true;
      }

      public override string ToString()
      {
         return this.Path;
      }

      public static bool IsRoot(string path)
      {
         return path == null || String.Compare(path, Root, true) == 0;
      }

      public bool IsRoot()
      {
         return this.Segments == 0;
      }
      #endregion

      #region Private Methods
      private void BuildStack()
      {
         if (_elements == null)
            _elements = BuildStack(_path);
      }

      /// <summary>
      /// Pops and returns the last segment; on an empty list the index is -1 and the access throws
      /// ArgumentOutOfRangeException, so Remove on the root and a leading ".." both throw.
      /// </summary>
      private static string Remove(List<string> elements)
      {
         string lastItem = elements[elements.Count - 1];
         elements.RemoveAt(elements.Count - 1);
         return lastItem;
      }

      private static List<string> BuildStack(string path)
      {
         List<string> stack = new List<string>();

         if (path == null)
            return stack;

         if (!path.ToLower().StartsWith(Root))
         {
            throw new VaultException(string.Format(Resources.ErrorInvalidPath, path), VaultException.Code.InvalidPath);
         }

         // The empty root path is okay, as is a path of length 6
         if (path.Length < 7)
         {
            return stack;
         }

         path = path.TrimEnd(Delimiter);

         string[] parts = path.Substring(Root.Length, path.Length - Root.Length).Split(Delimiter);

         foreach (string p in parts)
         {
               if (String.IsNullOrEmpty(p))
                  throw new VaultException(string.Format(Resources.ErrorInvalidPath, path), VaultException.Code.InvalidPath);
               else if (p == "..")
                  Remove(stack);
               else
                  stack.Add(p);
         }

         return stack;
      }
      #endregion
   }
}
