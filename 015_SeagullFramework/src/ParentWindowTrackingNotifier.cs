namespace Seagull.Framework
{
   using System;

   /// <summary>
   /// Class to track parenting of windows so parent window is enabled when a child dialog is closed.
   /// </summary>
   /// <remarks>User must call Set and Unset around any modal dialogs to
   /// preserve the relationship between the parent and child windows.
   /// The base implementation does nothing; override to track windows.</remarks>
   public class ParentWindowTrackingNotifier
   {
      /// <summary>
      /// Sets the parent and child window keys.
      /// </summary>
      /// <param name="HWND">The window handle.</param>
      public virtual void Set(IntPtr HWND)
      {
      }

      /// <summary>
      /// Unsets the parent and child window keys.
      /// </summary>
      /// <param name="HWND">The window handle.</param>
      public virtual void UnSet(IntPtr HWND)
      {
      }
   }
}
