using System;

namespace Seagull.Services.SecuritySettings.Client
{
    /// <summary>
    /// A security transaction for a using block: SecurityContext.Instance remembers the grants
    /// made inside it until the outermost scope ends. Any suppression level other than
    /// AllowPrompting keeps the checks inside from prompting.
    /// </summary>
    public class ScopedSecurityContext : IDisposable
    {
        public enum UISuppression
        {
            AllowPrompting,
            AvoidPrompting,
            Confirmation,
            Disable
        }

        private readonly SecurityContext _context = SecurityContext.Instance;
        private readonly bool _suppressUI;
        private bool _disposed;

        public ScopedSecurityContext() : this(UISuppression.AllowPrompting)
        {
        }

        public ScopedSecurityContext(UISuppression suppression)
        {
            _suppressUI = suppression != UISuppression.AllowPrompting;
            _context.BeginTransaction();
            if (_suppressUI)
            {
                _context.SuppressUI();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_suppressUI)
            {
                _context.EndUISuppression();
            }
            _context.EndTransaction();
        }
    }

    /// <summary>
    /// Keeps the security checks inside a using block from prompting.
    /// </summary>
    public class SuppressSecurityUI : IDisposable
    {
        private bool _disposed;

        public SuppressSecurityUI()
        {
            SecurityContext.Instance.SuppressUI();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            SecurityContext.Instance.EndUISuppression();
        }
    }
}
