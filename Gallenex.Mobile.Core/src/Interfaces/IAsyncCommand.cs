using System.Windows.Input;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>A command that may run asynchronously.</summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>Raises CanExecuteChanged.</summary>
        void ChangeCanExecute();
    }

    public interface IAsyncCommand<T> : IAsyncCommand
    {
    }
}
