/*
 * Moves focus to a search field that binds to IsFocused. Execute sets the flag to false and then
 * to true, so PropertyChanged fires twice and a bound view sees a fresh change even if the flag
 * was already true.
 */
using System.ComponentModel;
using Lunacy.Base;
using Lunacy.Input;

namespace NewElrevo.Commands
{
    public class FindCommand : OpCommandBase, INotifyPropertyChanged
    {
        private bool _isFocused;

        public bool IsFocused
        {
            get => _isFocused;
            // Raises PropertyChanged on every set, even when the value does not change.
            private set
            {
                _isFocused = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFocused)));
            }
        }

        protected override bool CanExecute() => true;

        protected override void Execute()
        {
            // The false step is what makes a second Find, while the flag is still true, notify the
            // view again.
            IsFocused = false;
            IsFocused = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
