using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ObmeLix.UI
{
    /// <summary>
    /// ビューモデルの基底クラス
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティの変更を通知します。
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            // Does nothing when there are no subscribers.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 値が変わった場合のみ設定して通知します。
        /// </summary>
        /// <returns>変更されたならTrue</returns>
        public bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the type's own equality and handles null, so assigning an equal value raises no
            // event.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            // The name comes from the calling property through CallerMemberName unless passed
            // explicitly.
            this.RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// コマンドを生成します。
        /// </summary>
        public ICommand CreateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            return new DelegateCommand(execute, canExecute);
        }

        /// <summary>
        /// 画面に表示された時
        /// </summary>
        public virtual void Loaded()
        {
        }

        /// <summary>
        /// 画面から外れた時
        /// </summary>
        public virtual void UnLoaded()
        {
        }

        private class DelegateCommand : ICommand
        {
            private readonly Action<object> execute;
            private readonly Func<object, bool> canExecute;

            public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
            {
                this.execute = execute;
                this.canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged
            {
                // Handlers are forwarded to WPF's global requery event, so CanExecute is
                // re-evaluated on input without the view model raising anything.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                // A null predicate means the command is always enabled.
                return this.canExecute == null || this.canExecute(parameter);
            }

            public void Execute(object parameter)
            {
                this.execute(parameter);
            }
        }
    }
}
