/*
 * Wraps the non-generic ArrayList so that every add, insert, replace and remove raises OnAdd or
 * OnRemove with the item cast to T. InvalidationArrayList builds on this by using those events to
 * attach an invalidate handler and a container to each InvalidatingControl item and to detach them
 * again. Changes to the base list run under SyncRoot, and the events are raised after the lock is
 * released, so handlers run without holding it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aras.Client.Controls
{
  /// <summary>
  /// thread safe generic ArrayList
  /// Note: adding and removing events are thread safe too.
  /// </summary>
  internal class ArrayList<T> : ArrayList
  {
    internal delegate void OnContentChangedHandler(T obj);
    internal event OnContentChangedHandler OnAdd = null;
    internal event OnContentChangedHandler OnRemove = null;

    public ArrayList(): base()
    {}

    public ArrayList(int capacity):base(capacity)
    {}

    public ArrayList(ICollection c):base(c)
    {}

    /// <summary>
    /// Returns the index the base list gave the new item. OnAdd fires after the lock is released,
    /// so the list may already have changed again by the time a handler runs.
    /// </summary>
    public override int Add(object value)
    {
      int ret;
      lock (SyncRoot)
      {
        ret = base.Add(value);
      }
      FireOnAdd((T)value);
      return ret;
    }

    public override object this[int index]
    {
      get
      {
        return base[index]; ;
      }
      // Replacing an item counts as removing the old one and then adding the new one. OnRemove is
      // skipped when the old item was null.
      set
      {
        T oldValue;
        lock (SyncRoot)
        {
          oldValue = (T)base[index];
          base[index] = value;
        }
        if (oldValue != null) FireOnRemove(oldValue);
        FireOnAdd((T)value);
      }
    }

    /// <summary>
    /// Raises OnRemove for each current item in list order, then empties the base list.
    /// </summary>
    public override void Clear()
    {
      foreach (object obj in this)
      {
        FireOnRemove((T)obj);
      }
      base.Clear();
    }

    public override void AddRange(ICollection collcetion)
    {
      lock (SyncRoot)
      {
        base.AddRange(collcetion);
      }
      // The events fire after the whole range is in the list, one per item of the passed
      // collection, in its enumeration order.
      foreach (object obj in collcetion)
      {
        FireOnAdd((T)obj);
      }
    }

    public override void Insert(int index, object value)
    {
      lock (SyncRoot)
      {
        base.Insert(index, value);
      }
      FireOnAdd((T)value);
    }

    public override void InsertRange(int index, ICollection collcetion)
    {
      lock (SyncRoot)
      {
        base.InsertRange(index, collcetion);
      }
      foreach (object obj in collcetion)
      {
        FireOnAdd((T)obj);
      }
    }

    public override void Remove(object obj)
    {
      lock (SyncRoot)
      {
        base.Remove(obj);
      }
      FireOnRemove((T)obj);
    }

    public override void RemoveAt(int index)
    {
      // The item is read before it is removed so that OnRemove can be given it. Both steps share
      // one lock, so the index still points at the same item.
      object value;
      lock (SyncRoot)
      {
        value = this[index];
        base.RemoveAt(index);
      }
      FireOnRemove((T)value);
    }

    public override void RemoveRange(int index, int count)
    {
      // The items are copied out before the range is removed. For index 2 and count 3 these are
      // positions 2, 3 and 4, and each is reported through OnRemove after the range is gone.
      List<object> lst = new List<object>();
      lock (SyncRoot)
      {
        for (int i = index; i < index + count; i++)
        {
          lst.Add(this[i]);
        }
        base.RemoveRange(index, count);
      }
      foreach (object obj in lst)
      {
        FireOnRemove((T)obj);
      }
    }

    private void FireOnAdd(T obj)
    {
      if (OnAdd != null)
      {
        OnAdd(obj);
      }
    }

    private void FireOnRemove(T obj)
    {
      if (OnRemove != null)
      {
        OnRemove(obj);
      }
    }
  }

  /// <summary>
  /// thread safe ArrayList that add an event handler on each object
  ///           when added and remove event handler when removed
  /// Note: when object invalidate it just fire an event
  ///       and event handler method of container should be call and do necessary invalidation steps
  /// </summary>
  internal class InvalidationArrayList<T> : ArrayList<InvalidatingControl>
  {
    /// <summary>
    /// Every accepted item gets this handler on its OnInvalidate event and this container as its
    /// Container.
    /// </summary>
    InvalidatingControl.InvalidateHandler handler;
    IInvalidatingControl container;

    private void Initialize(IInvalidatingControl container, InvalidatingControl.InvalidateHandler handler)
    {
      this.handler = handler;
      this.container = container;
      // Items passed to the collection constructor are copied by the base before these
      // subscriptions, so that constructor attaches handler and container to them itself.
      this.OnAdd += new OnContentChangedHandler(InvalidationArrayList_OnAdd);
      this.OnRemove += new OnContentChangedHandler(InvalidationArrayList_OnRemove);
    }

    void InvalidationArrayList_OnAdd(InvalidatingControl obj)
    {
      // An item that is not a T, null included, raises an exception. By then the base list has
      // already stored it.
      if (obj is T)
      {
        ((IInvalidatingControl)obj).OnInvalidate += handler;
        ((IInvalidatingControl)obj).Container = container;
      }
      else
      {
        throw new Exception("ivalid object type");
      }
    }

    /// <summary>
    /// Reverses InvalidationArrayList_OnAdd: it unsubscribes the handler and clears the item's
    /// Container.
    /// </summary>
    void InvalidationArrayList_OnRemove(InvalidatingControl obj)
    {
      if (obj is T)
      {
        ((IInvalidatingControl)obj).OnInvalidate -= handler;
        ((IInvalidatingControl)obj).Container = null;
      }
      else
      {
        throw new Exception("ivalid object type");
      }
    }

    public InvalidationArrayList(IInvalidatingControl container, InvalidatingControl.InvalidateHandler handler)
      : base()
    {
      Initialize(container, handler);
    }

    public InvalidationArrayList(IInvalidatingControl container, InvalidatingControl.InvalidateHandler handler, int capacity)
      : base(capacity)
    {
      Initialize(container, handler);
    }

    public InvalidationArrayList(IInvalidatingControl container, InvalidatingControl.InvalidateHandler handler, ICollection c)
      : base(c)
    {
      Initialize(container, handler);
      foreach (object obj in this)
      {
        InvalidationArrayList_OnAdd((InvalidatingControl)obj);
      }
    }
  }

}
