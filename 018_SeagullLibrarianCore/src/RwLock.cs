using System;
using System.Threading;

namespace Seagull.Librarian.Core
{
  /// <summary>
  /// Provides an object with an embedded ReaderWriterLock to synchronize access to member variables.
  /// </summary>
  /// <remarks>
  /// This object must be serializable and marking a member as non-serialized will cause the serializer to throw an exception.
  /// </remarks>
  [Serializable]
  public class RwLock
  {
    /// <summary>
    /// Retrieves the read-write lock for this object. Use this lock to access any object state to ensure integrity across threads.
    /// </summary>
    public System.Threading.ReaderWriterLock Lock
    {
      get { return m_lock; }
    }

    /// <summary>
    /// Retrieves the value of the given object member wuthin the read-write lock to ensure  thread access.
    /// </summary>
    /// <typeparam name="T">The type of the member</typeparam>
    /// <param name="var">A reference to the value of the member</param>
    /// <returns>The value of the member.</returns>
    protected T GetValueWithLock<T>(ref T var)
    {
      m_lock.AcquireReaderLock(Timeout.Infinite);
      T attemptValue = var;
      // There is no try/finally here because a plain copy cannot throw.
      m_lock.ReleaseReaderLock();
      return attemptValue;
    }

    /// <summary>
    /// Sets the value of the given object member wuthin the read-write lock to ensure  thread access.
    /// </summary>
    /// <typeparam name="T">The type of the member</typeparam>
    /// <param name="var">A reference to the value of the member</param>
    /// <param name="value">The value to xet the member</param>
    protected void SetValueWithLock<T>(ref T var, T value)
    {
      // The write waits for the writer lock without a time limit and releases it even if the
      // assignment throws.
      m_lock.AcquireWriterLock(Timeout.Infinite);
      try
      {
        var = value;
      }
      finally
      {
        m_lock.ReleaseWriterLock();
      }
    }


    private System.Threading.ReaderWriterLock m_lock = new System.Threading.ReaderWriterLock();
  }
}
