/*
 * Minimal ICommand over two delegates. CanExecute is true when no predicate is set, and Execute
 * does nothing without an action. CanExecuteChanged forwards to CommandManager.RequerySuggested,
 * so WPF re-queries CanExecute whenever it suggests a requery.
 */
using System;
using System.Windows.Input;

namespace obdaTix.ViewModel
{
    public class Command : ICommand       // команда
    {
        public Command(Action<object> parameterizedAction)
        {
            // Only the action is set here. CanExecuteDelegate stays null until assigned, so the
            // command starts out always enabled.
            ParameterizedExecuteDelegate = parameterizedAction;
        }


        public Predicate<object> CanExecuteDelegate { get; set; }           // предикат функции, выполняющей команду

        public Action<object> ParameterizedExecuteDelegate { get; set; }      // функция, выполняющая команды

        #region интерфейс ICommand

        public bool CanExecute(object parameter)
        {
            if (CanExecuteDelegate != null)
                return CanExecuteDelegate(parameter);
            return true; 
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            if (ParameterizedExecuteDelegate != null)
            {
                ParameterizedExecuteDelegate(parameter);
            }
        }

        #endregion
    }
}
