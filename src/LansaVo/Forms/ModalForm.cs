/*
 * Base for modal forms that resolve to a typed result. A caller awaits BeginTask, directly or
 * through Perform, until the subclass calls Done, which completes that task on the main thread.
 * While the modal is open, menu visibility tracks developer mode through Preferences.Changed.
 */
namespace LansaVo.Forms;

using LansaVo.Components;

public class ModalFormResult
{
    public bool IsCancelled;
}

public abstract class ModalForm<TResult> : Form where TResult : ModalFormResult, new()
{
    private TaskCompletionSource<TResult> _taskCompletionSource;
    protected ActionBar ActionBar;

    public ModalForm()
    {
        MenuVisible = Preferences.IsDeveloperMode;
        Preferences.Changed += HandlePreferencesChanged;
    }

    ~ModalForm()
    {
        Preferences.Changed -= HandlePreferencesChanged;
    }

    protected async Task<TResult> BeginTask()
    {
        _taskCompletionSource = new TaskCompletionSource<TResult>();
        return await _taskCompletionSource.Task;
    }

    /// <summary>
    /// Must follow BeginTask, because the completion source is created there. A second Done for the
    /// same task makes SetResult throw.
    /// </summary>
    protected void Done(TResult result)
    {
        Preferences.Changed -= HandlePreferencesChanged;
        Utils.RunOnMainThread(() => _taskCompletionSource.SetResult(result));
    }

    void HandlePreferencesChanged(object sender, Preferences.ChangedEventArgs e)
    {
        MenuVisible = Preferences.IsDeveloperMode;
    }

    public virtual async Task<ModalFormResult> Perform()
    {
        return await BeginTask();
    }
}
