/*
 * Both values are kept so one setter can run in either direction, and Undo passes them to
 * NotifyPropertySet swapped, so listeners see the reversal as an ordinary change from the new
 * value back to the old.
 */
using System;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// The undoable change behind <see cref="ViewModelBase"/>'s SetProperty: applies the new value
    /// on Do and the old one on Undo, then notifies.
    /// </summary>
    internal sealed class ViewModelPropertyChange<T> : Change
    {
        private readonly ViewModelBase _viewModel;
        private readonly string _propertyName;
        private readonly T _oldValue;
        private readonly T _newValue;
        private readonly Action<T> _doAction;
        private readonly Action<T> _undoAction;

        public ViewModelPropertyChange(ViewModelBase viewModel, string propertyName, T oldValue, T newValue, Action<T> doAction, Action<T> undoAction)
        {
            _viewModel = viewModel;
            _propertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;
            _doAction = doAction;
            // When no separate undo action is given, Undo calls the do action with the old value,
            // which is enough for a plain setter.
            _undoAction = undoAction ?? doAction;
        }

        public override void Do()
        {
            _doAction(_newValue);
            _viewModel.NotifyPropertySet(_propertyName, _oldValue, _newValue);
        }

        public override void Undo()
        {
            // The setter runs before the notification, so listeners read the restored value.
            _undoAction(_oldValue);
            _viewModel.NotifyPropertySet(_propertyName, _newValue, _oldValue);
        }
    }
}
