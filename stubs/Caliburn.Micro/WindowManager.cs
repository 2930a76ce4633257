// Stand-in for the WPF window manager of Caliburn.Micro (the platform package is not served here; only
// Caliburn.Micro.Core is). It finds a view model's view by name (…ViewModel -> …View in the same assembly),
// binds the two and shows the window modally.
using System;
using System.Threading;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null);
    }

    public class WindowManager : IWindowManager
    {
        public bool? ShowDialog(object rootModel, object context = null)
        {
            var modelType = rootModel.GetType();
            var viewName = modelType.FullName.Substring(0, modelType.FullName.Length - "Model".Length);
            var viewType = modelType.Assembly.GetType(viewName);
            if (viewType == null || !typeof(Window).IsAssignableFrom(viewType))
                throw new InvalidOperationException("No window found for " + modelType.FullName + ": expected " + viewName);

            var window = (Window)Activator.CreateInstance(viewType);
            window.DataContext = rootModel;
            if (rootModel is IHaveDisplayName named)
                window.Title = named.DisplayName;
            (rootModel as IViewAware)?.AttachView(window, context);
            (rootModel as IActivate)?.ActivateAsync(CancellationToken.None);
            window.Closed += (s, e) => (rootModel as IDeactivate)?.DeactivateAsync(true, CancellationToken.None);
            return window.ShowDialog();
        }
    }
}
