using System;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>
    /// A command over an asynchronous or plain action. An exception thrown by the action is handed to
    /// <see cref="UnhandledException"/> (or rethrown on the caller's context when nothing handles it).
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<object, Task> execute;
        private readonly Func<object, bool> canExecute;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
            : this(_ => execute(), canExecute == null ? (Func<object, bool>)null : _ => canExecute())
        {
        }

        public AsyncCommand(Action execute, Func<bool> canExecute = null)
            : this(_ => { execute(); return Task.CompletedTask; }, canExecute == null ? (Func<object, bool>)null : _ => canExecute())
        {
        }

        protected AsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        /// <summary>Receives the exceptions of the commands' actions; when null they are rethrown.</summary>
        public static Action<Exception> UnhandledException { get; set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;

        public async void Execute(object parameter)
        {
            try
            {
                await ExecuteAsync(parameter);
            }
            catch (Exception e) when (UnhandledException != null)
            {
                UnhandledException(e);
            }
        }

        /// <summary>Runs the action and completes when it does.</summary>
        public Task ExecuteAsync(object parameter = null) => execute(parameter);

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A command whose action takes a parameter of type T.</summary>
    public class AsyncCommand<T> : AsyncCommand, IAsyncCommand<T>
    {
        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
            : base(p => execute(Cast(p)), canExecute == null ? (Func<object, bool>)null : p => canExecute(Cast(p)))
        {
        }

        public AsyncCommand(Action<T> execute, Func<T, bool> canExecute = null)
            : base(p => { execute(Cast(p)); return Task.CompletedTask; }, canExecute == null ? (Func<object, bool>)null : p => canExecute(Cast(p)))
        {
        }

        private static T Cast(object parameter) => parameter is T value ? value : default;
    }
}
