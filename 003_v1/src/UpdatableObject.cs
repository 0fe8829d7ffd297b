/*
 * Batches change notifications with a nesting counter. BeginUpdate and EndUpdate bracket a set of
 * changes. While suspended, RequestUpdate only marks an update as pending; otherwise it opens its
 * own bracket so the update fires at once. The outermost EndUpdate turns a pending mark into a
 * DoUpdated call, which asks the parent for an update and then raises Updated.
 */
using System;
using System.ComponentModel;

internal class UpdatableObject : IDisposable
{
    private UpdatableObject parent;
    private int updateCount;
    private bool updatePending;

    internal event EventHandler Updated;

    [Browsable(false)]
    internal UpdatableObject Parent
    {
        get
        {
            return this.parent;
        }
    }

    [Browsable(false)]
    internal bool IsSuspended
    {
        get
        {
            return GetIsSuspended();
        }
    }

    internal UpdatableObject(UpdatableObject parent)
    {
        this.parent = parent;
    }

    public virtual void Dispose()
    { }

    internal virtual void Assign(object source)
    { }

    protected virtual void DoUpdated()
    {
        if (this.parent != null)
        {
            this.parent.RequestUpdate();
        }
        if (this.Updated != null)
        {
            this.Updated(this, EventArgs.Empty);
        }
    }

    protected void RequestUpdate()
    {
        bool suspended = this.IsSuspended;
        if (suspended)
        {
            this.updatePending = true;
            return;
        }
        this.BeginUpdate();
        this.updatePending = true;
        this.EndUpdate();
    }

    private bool GetIsSuspended()
    {
        return this.updateCount > 0;
    }

    internal void BeginUpdate()
    {
        this.updateCount++;
    }

    internal void EndUpdate()
    {
        // The check runs before the decrement, so only closing the outermost level (count going
        // from 1 to 0) fires; inner levels only decrement.
        if (this.updateCount == 1 && this.updatePending)
        {
            this.DoUpdated();
            // Cleared after DoUpdated while the count is still 1, so any request this object
            // receives during DoUpdated is absorbed into the current pass.
            this.updatePending = false;
        }
        this.updateCount--;
    }

    internal void AddUpdatedHandler(EventHandler handler)
    {
        this.Updated += handler;
    }

    internal void RemoveUpdatedHandler(EventHandler handler)
    {
        this.Updated -= handler;
    }
}
