/*
 * Base for background jobs that QueryWatch reports on. Each instance registers in Awake and
 * unregisters in OnDestroy, then runs the subclass hook; registration is skipped if no QueryWatch
 * exists yet.
 */
using UnityEngine;

public abstract class QueryBase : MonoBehaviour
{
    /// <returns>From 0.0f to 1.0f</returns>
    public abstract float Progress { get; }
    public abstract bool Active { get; }

    public abstract string CurrentJob { get; }

    protected abstract void OnAwake();
    protected abstract void OnDestroyed();

    protected void Awake()
    {
        QueryWatch.AddQuery(this);
        OnAwake();
    }

    protected void OnDestroy()
    {
        QueryWatch.RemoveQuery(this);
        OnDestroyed();
    }
}
