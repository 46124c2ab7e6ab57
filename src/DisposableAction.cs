using System;
using UnityEngine;

/// <summary>
/// a wrapper of actions to avoid removing actions on OnDestroy
/// </summary>
public class DisposableAction : IDisposable
{
	private Action m_action;
	private GameObject m_gameObject;
	
	public DisposableAction (GameObject gameObject, Action action)
	{
		this.m_gameObject = gameObject;
		m_action = action;
	}
	
	/// <summary>
	/// Run the specified action
	/// if the the gameobject is null
	/// the action is removed;
	/// </summary>
	public void Run ()
	{
		// Unity's bool test on a GameObject is false once the object is destroyed, not only when
		// the reference is null. A callback whose owner was destroyed is dropped, but an inactive
		// owner still runs it.
		if (m_gameObject && m_action != null)
		{
			m_action ();
		}
		else
		{
			// Disposing only clears the delegate. Every later Run takes this branch as well.
			this.Dispose ();
		}
	}
	
	public void Dispose ()
	{
		m_action = null;
	}
}

/// <summary>
/// a wrapper of actions to avoid removing actions on OnDestroy
/// </summary>
public class DisposableAction<T,K,Y> : IDisposable
{
	private Action<T,K,Y> m_action;
	private GameObject m_gameObject;
	
	public DisposableAction (GameObject gameObject, Action<T,K,Y> action)
	{
		this.m_gameObject = gameObject;
		m_action = action;
	}
	
	/// <summary>
	/// Run the specified action
	/// if the the gameobject is null
	/// the action is removed;
	/// </summary>
	public void Run (T obj, K obj2, Y obj3)
	{
		// Unlike the non-generic version, the action is also skipped when the object is inactive.
		// The action is cleared in that case too, so it stays dead even after the object is
		// reactivated.
		if (m_gameObject && m_gameObject.activeSelf && m_action != null)
		{
			m_action (obj, obj2, obj3);
		}
		else
		{
			this.Dispose ();
		}
	}
	
	public void Dispose ()
	{
		m_action = null;
	}
}

/// <summary>
/// a wrapper of actions to avoid removing actions on OnDestroy
/// </summary>
public class DisposableAction<T,K> : IDisposable
{
	private Action<T,K> m_action;
	private GameObject m_gameObject;
	
	public DisposableAction (GameObject gameObject, Action<T,K> action)
	{
		this.m_gameObject = gameObject;
		m_action = action;
	}
	
	/// <summary>
	/// Run the specified action
	/// if the the gameobject is null
	/// the action is removed;
	/// </summary>
	public void Run (T obj, K obj2)
	{
		if (m_gameObject && m_gameObject.activeSelf && m_action != null)
		{
			m_action (obj, obj2);
		}
		else
		{
			this.Dispose ();
		}
	}
	
	public void Dispose ()
	{
		m_action = null;
	}
}

/// <summary>
/// a wrapper of actions to avoid removing actions on OnDestroy
/// </summary>
public class DisposableAction<T> : IDisposable
{
	private Action<T> m_action;
	private GameObject m_gameObject;
	
	public DisposableAction (GameObject gameObject, Action<T> action)
	{
		this.m_gameObject = gameObject;
		m_action = action;
	}
	
	/// <summary>
	/// Run the specified action
	/// if the the gameobject is null
	/// the action is removed;
	/// </summary>
	public void Run (T obj)
	{
		if (m_gameObject && m_gameObject.activeSelf && m_action != null)
		{
			m_action (obj);
		}
		else
		{
			// Logs the argument that was about to be delivered.
			UnityEngine.Debug.LogWarning("ACTION DISPOSED FROM: "+obj);
			this.Dispose ();
		}
	}
	
	public void Dispose ()
	{
		m_action = null;
	}
}

/// <summary>
/// These factories bind an action to the calling component's GameObject, so that object's lifetime
/// gates every later Run.
/// </summary>
public static class DActionExtension
{
	public static DisposableAction<T,K,Y> addAction<T,K,Y> (this MonoBehaviour mb, Action<T,K,Y> action)
	{
		return new DisposableAction<T,K,Y> (mb.gameObject, action);
	}
	
	public static DisposableAction<T,K> addAction<T,K> (this MonoBehaviour mb, Action<T,K> action)
	{
		return new DisposableAction<T,K> (mb.gameObject, action);
	}
	
	public static DisposableAction<T> addAction<T> (this MonoBehaviour mb, Action<T> action)
	{
		return new DisposableAction<T> (mb.gameObject, action);
	}
	
	public static DisposableAction addAction (this MonoBehaviour mb, Action action)
	{
		return new DisposableAction (mb.gameObject, action);
	}
}
