// Stand-in for Prism (not served here): the shared part of Prism.Commands' delegate commands.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// An ICommand whose CanExecuteChanged is raised only on request, on the caller's thread.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        /// <summary>Raised by <see cref="RaiseCanExecuteChanged"/>.</summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Tells the command's users to query CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        /// <summary>
        /// Raises CanExecuteChanged on the calling thread.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Runs the command with an untyped parameter.</summary>
        protected abstract void ExecuteCore(object parameter);

        /// <summary>Answers whether the command can run with an untyped parameter.</summary>
        protected abstract bool CanExecuteCore(object parameter);

        void ICommand.Execute(object parameter)
        {
            ExecuteCore(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecuteCore(parameter);
        }
    }
}
