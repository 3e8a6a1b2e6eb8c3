/*
 * An ICommand that hands Execute to the given delegate. CanExecute is always true and
 * CanExecuteChanged discards its handlers, so a bound control never re-queries whether it is
 * enabled.
 */
using System;
using System.Windows.Input;

namespace Cｓテキストエディタ
{
    // デリゲートを実行するだけのコマンド（常に実行可能）
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _Execute;

        public RelayCommand(Action<object> execute)
        {
            _Execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _Execute(parameter);
    }
}
