using System;

namespace Ralmetra.Kindle.UsbCommon
{
  /// <summary>
  /// Common facede for dispatching
  /// </summary>
  public interface IUIDispatcher
  {
    /// <summary>
    /// Its supposed that this method dispatch action to UI thread to do actions
    /// </summary>
    /// <param name="action">Action that will be performed on dispatcher</param>
    /// <param name="state">State that will be passed to dispatched action</param>
    void RunOnUIThread(Action<object> action, object state);
  }
}
