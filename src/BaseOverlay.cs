/*
 * Slides a set of GUI rectangles up or down between a resting position and a hidden one offset by
 * m_fAnimationTarget. A subclass calls UpdateAnimation every frame with its rects and their
 * resting y values. AnimateIn and AnimateOut only set flags and reset the shared elapsed timer;
 * UpdateAnimation then moves the rects, snaps them to the end position and clears the flags.
 * m_bVisible flips when each transition starts, so IsVisible and SetVisible see the target state
 * rather than what is on screen. A callback passed to AnimateOut runs once, either when the
 * slide-out ends or when AnimateIn interrupts it.
 */
using UnityEngine;

public class BaseOverlay : MonoBehaviour
{
	#region Attributes
	protected bool m_bAnimatingIn = false;
	protected bool m_bAnimatingOut = false;

	protected bool m_bVisible = false;
	protected bool m_bVisibleQuick = false;
	
	/// <summary>
	/// Signed y distance from each rect's resting offset to its hidden position.
	/// </summary>
	protected float m_fAnimationTarget;

	/// <summary>
	/// Pending slide-out callback; it is cleared after it runs so it fires at most once.
	/// </summary>
	protected Util.GenericCallback	m_cbAnimateOut = null;
	
	private float m_fElapsedTime = 0;

	protected string m_strClassName = string.Empty;
	private float m_fAnimationDuration = 0.6f;

	#endregion

	#region Main Methods
	public virtual void Start()
	{
		DebugManager.Print("BaseOverlay::Start()");
		enabled = true;
        // Runtime type name of the subclass, used as the prefix of the log lines below.
        m_strClassName = GetType().Name;
	}
	#endregion
	
	#region Update
	/// <summary>
	/// rects and initialOffsets are read as parallel arrays of the same length; each rect keeps its
	/// x and size, and only its y changes.
	/// </summary>
	public virtual void	UpdateAnimation(Persistent<Rect>[] rects, float[] initialOffsets)
	{
		if(m_bAnimatingIn || m_bAnimatingOut)
		{
			m_fElapsedTime				+= Time.deltaTime;
			
			for(int i = 0; i < rects.Length; i++)
			{
				float fNewY				= m_bAnimatingIn ? 
				                            	Util.EaseInOut(m_fElapsedTime, initialOffsets[i] + m_fAnimationTarget, -m_fAnimationTarget, m_fAnimationDuration)
				                            	:
				                            	Util.EaseInOut(m_fElapsedTime, initialOffsets[i], m_fAnimationTarget, m_fAnimationDuration * 0.5f);
				
				rects[i].Value				= new Rect(rects[i].Value.x, 
				                               	fNewY, 
				                               	rects[i].Value.width, 
				                               	rects[i].Value.height);
			}
		}

		// The slide-in lasts the full duration, then every rect is pinned to its exact resting y,
		// so frame timing leaves no leftover gap.
		if(m_bAnimatingIn && m_fElapsedTime > m_fAnimationDuration)
		{
			for(int i = 0; i < rects.Length; i++)
			{
				rects[i].Value			= new Rect(rects[i].Value.x, 
				                               	initialOffsets[i], 
				                               	rects[i].Value.width, 
				                               	rects[i].Value.height);
			}

			m_bAnimatingIn				= false;
			m_bVisible					= true;
		}

		// The slide-out ends at half the duration, snapping each rect to offset plus target before
		// the callback runs; e.g. with the 0.6 s duration the callback fires just after 0.3 s.
		if(m_bAnimatingOut && m_fElapsedTime > m_fAnimationDuration * 0.5f)
		{
			for(int i = 0; i < rects.Length; i++)
			{
				rects[i].Value			= new Rect(rects[i].Value.x, 
				                               	initialOffsets[i] + m_fAnimationTarget, 
				                               	rects[i].Value.width, 
				                               	rects[i].Value.height);
			}
			
			m_bAnimatingOut				= false;

			if(m_cbAnimateOut != null)
			{
				m_cbAnimateOut();
				m_cbAnimateOut			= null;
			}
		}
    }
	#endregion
	
	#region Animation
	public virtual void	AnimateIn()
	{   
		DebugManager.Print(m_strClassName +"::AnimateIn()");

		// Ignored while already sliding in or shown; the m_bVisible check is what blocks a second
		// call during the slide-in.
		if(m_bAnimatingIn || m_bVisible)
			return;

		m_bVisible						= true;
		m_bAnimatingOut					= false;
		m_bAnimatingIn					= true;
		m_fElapsedTime					= 0;

		// An interrupted slide-out never reaches its end in UpdateAnimation, so its callback is
		// run here to keep the caller from waiting forever.
		if(m_cbAnimateOut != null)
		{
			m_cbAnimateOut();
			m_cbAnimateOut				= null;
		}
	}
	
	public virtual void	AnimateOut()
	{
		AnimateOut(null);
    }

	public virtual void	AnimateOut(Util.GenericCallback callback)
	{
		DebugManager.Print(m_strClassName + "::AnimateOut()");
		// Ignored while sliding out or hidden, so a repeated call cannot replace the stored
		// callback.
		if(m_bAnimatingOut || !m_bVisible)
			return;
		
		m_bVisible						= false;
		m_cbAnimateOut					= callback;
		m_bAnimatingOut					= true;
		m_bAnimatingIn					= false;

		m_fElapsedTime					= 0;
	}
	#endregion

	#region Screen Size
	public virtual void	ScreenResized()
	{
	}
	#endregion
	
	#region Visibility
	public bool IsVisible()
	{
		return m_bVisible;
	}

    public virtual void SetVisible(bool visible)
	{   
		// m_bVisible already holds the target state during a transition, so a repeated request in
		// mid-animation does nothing.
		if(visible == m_bVisible)
            return;

        if(visible)
            AnimateIn();

        else AnimateOut();
    }
	#endregion
	
	#region Virtual Input Event
	public virtual void	HandleSwipe(ScreenManager.SwipeDirection direction)
	{
	}
	#endregion
}
