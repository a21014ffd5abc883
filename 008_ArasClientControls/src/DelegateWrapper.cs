/*
 * Gathers EventHandler delegates behind one Invoke call, which Suspend can mute and Resume can
 * re-enable.
 */
using System;

namespace Aras.Client.Controls
{
  class DelegateWrapper
  {
    int freezingDepth;

    private event EventHandler WrappedEventHandler;
    
    public DelegateWrapper() 
    { 
    }

    public void Invoke(object sender, EventArgs e)
    {
      if (freezingDepth < 0) return;
      if (WrappedEventHandler != null) WrappedEventHandler(sender, e);
    }

    private void AddHandler(EventHandler handler)
    {
      WrappedEventHandler += handler;
    }

    public void Clear()
    {
      WrappedEventHandler = null;
    }

    /// <summary>
    /// Adds b to a and returns the same instance, so wrapper += handler keeps the wrapper.
    /// </summary>
    public static DelegateWrapper operator +(DelegateWrapper a, EventHandler b)
    {
      a.AddHandler(b);
      return a;
    }

    /// <summary>
    /// Each Suspend needs a matching Resume. Resume never raises freezingDepth above zero, so extra
    /// Resume calls have no effect.
    /// </summary>
    public void Suspend()
    {
      freezingDepth--;
    }
    public void Resume()
    {
      if (freezingDepth < 0) freezingDepth++;
    }
  }
}
