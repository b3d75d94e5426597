/*
 * Supplies the two base classes behind the commands. Subclasses write only the protected
 * CanExecute and Execute, and the public IOpCommand members wrap them. Execute(object) and
 * TryExecute run the command and then raise Executed, while TryRun runs it without raising
 * Executed. The non-generic class remembers its last public CanExecute answer so that it raises
 * CanExecuteChanged only when the answer changes. The generic class casts the parameter and raises
 * the event on every request. The Dispatch variants send the event through OpDispatch.Dispatch
 * when that is set.
 */
using System;
using Lunacy.Input;

namespace NewElrevo.Commands
{
    public abstract class OpCommandBase : IOpCommand
    {
        /// <summary>
        /// Set only by the public CanExecute(object); TryRun, TryExecute and the change checks call
        /// the protected CanExecute directly and do not update it.
        /// </summary>
        private bool _canExecuteResult;

        protected abstract bool CanExecute();

        protected abstract void Execute();

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The assignment stores the answer and returns it in one step.
            return _canExecuteResult = CanExecute();
        }

        public event EventHandler Executed;

        /// <summary>
        /// The parameter is ignored, because this class's commands take none.
        /// </summary>
        public void Execute(object parameter)
        {
            Execute();
            RaiseExecuted();
        }

        public void TryRun(object parameter)
        {
            if (CanExecute())
                Execute();
        }

        public void TryExecute(object parameter)
        {
            if (CanExecute())
            {
                Execute();
                RaiseExecuted();
            }
        }

        public void TryRaiseCanExecuteChanged()
        {
            // The check does not refresh the cache itself. For example, if the stored answer is
            // true and the command is now false, the event fires, and it keeps firing until a
            // listener calls CanExecute(object) again.
            if (_canExecuteResult == CanExecute())
                return;

            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void TryDispatchCanExecuteChanged()
        {
            if (_canExecuteResult == CanExecute())
                return;

            // With no dispatcher configured, the event is raised on the calling thread.
            if (OpDispatch.Dispatch is null)
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            OpDispatch.Dispatch(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }

        public void RaiseExecuted()
        {
            Executed?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Any parameter that is not a T becomes default(T), which is null for reference types, before
    /// it reaches the subclass. No answer is cached, so change requests always raise the event.
    /// </summary>
    public abstract class OpCommandBase<T> : IOpCommand
    {
        protected abstract bool CanExecute(T parameter);

        protected abstract void Execute(T parameter);

        public bool CanExecute(object parameter)
        {
            return CanExecute(parameter is T t ? t : default);
        }

        public void Execute(object parameter)
        {
            Execute(parameter is T t ? t : default);
            RaiseExecuted();
        }

        public void TryExecute(object parameter)
        {
            TryExecute(parameter is T t ? t : default);
        }

        public void TryExecute(T parameter)
        {
            if (CanExecute(parameter))
            {
                Execute(parameter);
                RaiseExecuted();
            }
        }

        /// <summary>
        /// Like TryExecute, but without the Executed event.
        /// </summary>
        public void TryRun(object parameter)
        {
            TryRun(parameter is T t ? t : default);
        }

        public void TryRun(T parameter)
        {
            if (CanExecute(parameter))
                Execute(parameter);
        }

        public event EventHandler CanExecuteChanged;

        public void TryRaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void TryDispatchCanExecuteChanged()
        {
            if (OpDispatch.Dispatch is null)
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            OpDispatch.Dispatch(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }

        public event EventHandler Executed;

        public void RaiseExecuted()
        {
            Executed?.Invoke(this, EventArgs.Empty);
        }
    }
}
