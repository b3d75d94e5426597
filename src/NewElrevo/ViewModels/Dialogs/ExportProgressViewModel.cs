/*
 * Tracks one export run for a progress display through a state, a counter and its maximum. Run
 * resets everything, then hands the exchange service a Progress callback and a cancellation token;
 * the service's Started event sets Maximum to the number of export items, and its Completed event
 * marks the run finished after a one-second pause. The cancel command trips the token, which
 * Progress turns into an exception the next time the service calls it.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using NewElrevo.Export;
using Lunacy.Mvvm;
using NewElrevo.ViewModels.Assets;

namespace NewElrevo.ViewModels.Dialogs
{
    public class ExportProgressViewModel : ViewModelBase
    {
        private readonly IExchangeService _exchangeService;
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private ProcessState state;
        private int value;
        private int maximum;
        private ICommand cancelCommand;

        public ProcessState State
        {
            get => state;
            private set => Set(ref state, value);
        }

        public int Value
        {
            get => value;
            private set => Set(ref this.value, value);
        }

        public int Maximum
        {
            get => maximum;
            private set => Set(ref maximum, value);
        }

        public ICommand CancelCommand => cancelCommand ??= Make(OnCancel);

        public ExportProgressViewModel(IExchangeService exchangeService)
        {
            _exchangeService = exchangeService;
            _exchangeService.Started += ExchangeServiceOnDataCreated;
            _exchangeService.Completed += ExchangeServiceOnCompleted;
            // Starts as Completed, the idle state before any run.
            State = ProcessState.Completed;
        }

        private async void ExchangeServiceOnCompleted(object sender, System.EventArgs e)
        {
            // After one second the state becomes Completed whatever it is at that moment, Canceled
            // included.
            await Task.Delay(1000);
            State = ProcessState.Completed;
        }

        private void ExchangeServiceOnDataCreated(object sender, IExportData[] e)
        {
            Maximum = e.Length;
        }

        /// <summary>
        /// Unsubscribing is needed because the service's events hold references to this view model
        /// and would keep it reachable and updating.
        /// </summary>
        public override void CleanUp()
        {
            _exchangeService.Started -= ExchangeServiceOnDataCreated;
            _exchangeService.Completed -= ExchangeServiceOnCompleted;
        }

        public async Task Run(ISourceExport sourceExport, ITargetExport targetExport)
        {
            Reset();

            // Each run uses the token created in Reset, so a cancel from an earlier run does not
            // affect it.
            await _exchangeService.Export(sourceExport, targetExport, Progress, _cancellationTokenSource.Token);
        }

        private void Progress()
        {
            // Throws OperationCanceledException from inside the service's callback, so a cancel
            // takes effect at the next progress report rather than at once.
            if (_cancellationTokenSource.Token.IsCancellationRequested)
            {
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            }

            // The first report moves the state from Starting to Running; three calls then take
            // Value from 0 to 3.
            if (Value == 0)
            {
                State = ProcessState.Running;
            }
            Value++;
        }

        private void Reset()
        {
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            State = ProcessState.Starting;
            Value = 0;
            Maximum = 0;
        }

        private void OnCancel()
        {
            _cancellationTokenSource.Cancel();
            State = ProcessState.Canceled;
        }
    }
}
