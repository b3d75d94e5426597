/*
 * Counts nested blocks: each Block call raises a shared counter and returns a token that lowers it
 * when disposed, so IsBlocked stays true until every token is disposed.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Velvotro.Tools {
	public class Blocker : INotifyPropertyChanged {
		private static readonly PropertyChangedEventArgs DefaultArgs
			= new PropertyChangedEventArgs(nameof(IsBlocked));

		/// <summary>
		/// Dispose on this token does nothing, so callers can use it where no block is needed.
		/// </summary>
		public static IDisposable Empty { get; } = new EmptyBlockToken();
		public bool IsBlocked => _blocks > 0;

		private int _blocks = 0;

		public IDisposable Block() {
			var result = new BlockToken(this);
			Interlocked.Increment(ref _blocks);
			// Fires on every count change, even 1 to 2, where IsBlocked stays true.
			RaiseNotifyPropertyChanged();
			return result;
		}

		private void RaiseNotifyPropertyChanged() {
			PropertyChanged?.Invoke(this, DefaultArgs);
		}

		private class BlockToken : IDisposable {
			private Blocker _owner;

			public BlockToken(Blocker owner) {
				_owner = owner;
			}

			public void Dispose() {
				if (_owner == null) {
					return;
				}
				Interlocked.Decrement(ref _owner._blocks);
				_owner.RaiseNotifyPropertyChanged();
				// Clearing the owner makes a repeated Dispose return early without decrementing
				// again.
				_owner = null;
			}
		}

		private class EmptyBlockToken : IDisposable {
			public void Dispose() { }
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
