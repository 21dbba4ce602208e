using System;
using System.Windows.Input;

namespace AbWpfRegistration
{
    /// <summary>
    /// A command that runs the given action and can always execute.
    /// </summary>
    public class InternalDelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public InternalDelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
