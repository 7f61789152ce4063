/*
 * Holds a float clamped to a min–max range and can walk it toward a target one step at a time
 * through a chain of Invoke calls. Init must run first, because StartTimer, StartFixed, Inc and
 * Dec all read the nullable step. StartTimer derives the interval from a total duration, while
 * StartFixed takes the interval directly. Both schedule UpdateSlider, which reschedules itself
 * until the value is within one step of the target, then snaps to it, stops and fires the callback
 * once. Stop clears the flag and cancels the call already queued, ending the chain.
 */
using UnityEngine;

//Utility class that can be used for any sort of slider with arbitrary range.
public class BaseSlider : MonoBehaviour
{
	#region Components
	protected	float				m_fValue			= 0;
	protected	float				m_fMaxValue			= 0;
	protected	float				m_fMinValue			= 0;
	protected	float?				m_fnStep			= null;

	public		Rect				DrawRect							;
	
	private		float				m_fStep				= 1;
	private		float				m_fInterval			= 1;
	private		float				m_fTarget			= 0;
	private		Util.GenericCallback m_callback						;

	private		bool				m_bRunning			= false;
	#endregion
    
	#region Properties
	public float					Value
	{
		get{ 	return m_fValue;   				   }
		set{ 	Set(value);		  				   }
	}
	
	public float					Step
	{
		get{ 	return m_fnStep.Value;   				   }
		set{ 	m_fnStep = value;		  				   }
	}
	
	public float					MaxValue
	{
		get{ 	return m_fMaxValue;   				   }
		set{ 	m_fMaxValue = value;                   }
	}
	
	public float					MinValue
	{
		get{ 	return m_fMinValue; 				   }
		set{ 	m_fMinValue = value;				   }
	}
	#endregion
	
	#region Main Methods
	public void Init(float _value, float _min = 0, float _max = 100, float _step = 1, Rect? _drawRect = null)
	{
		m_fValue			= _value;
		m_fMinValue			= _min;
		m_fMaxValue			= _max;
		m_fnStep			= _step;
		// With no rect given, the label covers the whole screen as sized at the time of this call.
		DrawRect			= _drawRect != null ? _drawRect.Value : new Rect(0, 0, Screen.width, Screen.height);
	}

	public void Inc(float? inc = null)
	{
		inc					= inc != null ? inc : m_fnStep;
		// Steps only while the value is at least one step below the max; e.g. with max 100 and
		// step 1, 99 becomes 100 but 99.5 stays.
		if (m_fValue <= m_fMaxValue - inc.Value)
			Value		   += inc.Value;
	}
	
	public void Dec(float? dec = null)
	{
		dec					= dec != null ? dec : m_fnStep;
		if (m_fValue - dec.Value >= m_fMinValue)
			Value		   -= dec.Value;
	}

	public virtual void Set(float value)
	{
		// Every write through Value passes this clamp, including the timer steps.
		m_fValue			= Mathf.Clamp(value, m_fMinValue, m_fMaxValue);
	}

	public virtual void Draw(Rect? drawRect = null)
	{
		Rect drawn			= drawRect != null ? drawRect.Value : DrawRect;
		GUI.Label(drawn, string.Empty + m_fValue + "   (" + m_fMinValue + "," + m_fMaxValue + ")");
	}
	
	public void StartTimer(float duration, Util.GenericCallback cb = null, float? targetValue = null)
	{
		m_fTarget			= targetValue != null ? targetValue.Value : m_fMaxValue;
		m_callback			= cb;
		// The step's sign follows the direction to the target, so numSteps below is positive; e.g.
		// value 0, target 100, step 1 and duration 5 give 100 steps at 0.05 s each.
		m_fStep				= m_fTarget > m_fValue ? m_fnStep.Value : -m_fnStep.Value;
		float numSteps		= (m_fTarget - m_fValue) / m_fStep;
		m_fInterval			= duration / numSteps;
		m_bRunning			= true;
		
		Invoke("UpdateSlider", m_fInterval);
	}

	public void StartFixed(float interval, Util.GenericCallback cb = null, float? targetValue = null)
	{
		m_fTarget			= targetValue != null ? targetValue.Value : m_fMaxValue;
		m_callback			= cb;
		m_fStep				= m_fTarget > m_fValue ? m_fnStep.Value : -m_fnStep.Value;
		m_fInterval			= interval;
		m_bRunning			= true;
		
		Invoke("UpdateSlider", m_fInterval);
	}

	public void Stop()
	{
		m_bRunning			= false;
		CancelInvoke("UpdateSlider");
	}

	public bool IsRunning()
	{
		return m_bRunning;
	}

	private void UpdateSlider()
	{
		if (!m_bRunning)
			return;

		//Just snap it
		if(Mathf.Abs(m_fTarget - m_fValue) <= Mathf.Abs(m_fStep))
		{
			Value			= m_fTarget;
			m_bRunning		= false;
			
			if (m_callback	!= null)
			{
				m_callback();
				m_callback	= null;
			}
			
			return;
		}
		
		Value				+= m_fStep;
		
		Invoke("UpdateSlider", m_fInterval);
	}
	#endregion
}
