// Stand-in for Microsoft.Practices.Prism.Commands.DelegateCommand<T> of the Prism library,
// which no served package holds. Holds only what NordeRia's MainWindowViewModel uses: a
// command built from the method it runs.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// Command that hands its parameter, as T, to the method given at construction. It can
    /// always execute.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            if (executeMethod == null)
                throw new ArgumentNullException("executeMethod");
            this.executeMethod = executeMethod;
        }

        /// <summary>
        /// Never raised: CanExecute does not change.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            executeMethod((T)parameter);
        }
    }
}
