// Stand-in for Prism (not served here): Prism.Commands.DelegateCommand and DelegateCommand<T>.
using System;

namespace Prism.Commands
{
    /// <summary>
    /// A command without a parameter that calls the given delegates.
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        /// <summary>Creates a command that can always run.</summary>
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        /// <summary>Creates a command that can run when <paramref name="canExecuteMethod"/> answers true.</summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod;
        }

        /// <summary>Runs the command (without checking CanExecute).</summary>
        public void Execute()
        {
            _executeMethod();
        }

        /// <summary>Answers whether the command can run.</summary>
        public bool CanExecute()
        {
            return _canExecuteMethod();
        }

        /// <inheritdoc/>
        protected override void ExecuteCore(object parameter)
        {
            Execute();
        }

        /// <inheritdoc/>
        protected override bool CanExecuteCore(object parameter)
        {
            return CanExecute();
        }
    }

    /// <summary>
    /// A command with a parameter of type <typeparamref name="T"/> that calls the given delegates.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        /// <summary>Creates a command that can always run.</summary>
        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        /// <summary>Creates a command that can run when <paramref name="canExecuteMethod"/> answers true.</summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod;
        }

        /// <summary>Runs the command (without checking CanExecute).</summary>
        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        /// <summary>Answers whether the command can run with the parameter.</summary>
        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod(parameter);
        }

        /// <inheritdoc/>
        protected override void ExecuteCore(object parameter)
        {
            Execute(Convert(parameter));
        }

        /// <inheritdoc/>
        protected override bool CanExecuteCore(object parameter)
        {
            return CanExecute(Convert(parameter));
        }

        // A null parameter (WPF's usual one) becomes default(T); any other must be a T.
        private static T Convert(object parameter)
        {
            return parameter == null ? default : (T)parameter;
        }
    }
}
