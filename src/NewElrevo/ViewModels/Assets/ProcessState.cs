/*
 * Four states that a process can be in.
 */
using Lunacy.Events;
using Lunacy.ViewModels;

namespace NewElrevo.ViewModels.Assets;

public enum ProcessState
{
    /// <summary>
    /// As the first member, this is the value of default(ProcessState).
    /// </summary>
    Completed,
    Starting,
    Running,
    Canceled
}
