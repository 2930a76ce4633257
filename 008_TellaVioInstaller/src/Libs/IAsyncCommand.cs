/*
 * Declares a command with an awaitable execute step, a CanExecute check, an underlying ICommand
 * and a way to signal that CanExecute changed.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace TellaVio.Installer.Libs
{
    public interface IAsyncCommand<in T> : IRaiseCanExecuteChanged
    {
        Task ExecuteAsync(T obj);
        bool CanExecute(object obj);
        ICommand Command { get; }
    }

    public interface IRaiseCanExecuteChanged
    {
        void RaiseCanExecuteChanged();
    }
}
