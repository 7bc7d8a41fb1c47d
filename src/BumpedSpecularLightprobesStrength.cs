/*
 * Keeps five rim and light-probe shading values in global shader floats, so every shader that
 * reads those globals gets the same numbers. Each property setter updates its field and global
 * only when the value changes, while Init pushes all five at once and runs from Start. Because of
 * ExecuteInEditMode, Start also runs in the editor. Editing the serialized fields in the inspector
 * does not go through the setters, so the globals change only when Init runs again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BumpedSpecularLightprobesStrength : MonoBehaviour
{
	[SerializeField] private float m_ProbeStrength = 1f;
	[SerializeField] private float m_ProbeIntensity = 1.8f;
	[SerializeField] private float m_ProbeShininess = 7.5f;
	[SerializeField] private float m_RimIntensity = 0.5f;
	[SerializeField] private float m_RimPower = 2.5f;

	public float probeStrength
	{
		get { return m_ProbeStrength; }
		set
		{
			// Setting a property to its current value leaves the global shader value untouched.
			if( value != m_ProbeStrength )
			{
				m_ProbeStrength = value;
				Shader.SetGlobalFloat( "_ProbeStrength", m_ProbeStrength );
			}
		}
	}
	
	public float probeIntensity
	{
		get { return m_ProbeIntensity; }
		set
		{
			if( value != m_ProbeIntensity )
			{
				m_ProbeIntensity = value;
				Shader.SetGlobalFloat( "_ProbeIntensity", m_ProbeIntensity );
			}
		}
	}
	
	public float probeShininess
	{
		get { return m_ProbeShininess; }
		set
		{
			if( value != m_ProbeShininess )
			{
				m_ProbeShininess = value;
				Shader.SetGlobalFloat( "_ProbeShininess", m_ProbeShininess );
			}
		}
	}
	
	public float rimIntensity
	{
		get { return m_RimIntensity; }
		set
		{
			if( value != m_RimIntensity )
			{
				m_RimIntensity = value;
				Shader.SetGlobalFloat( "_RimIntensity", m_RimIntensity );
			}
		}
	}
	
	public float rimPower
	{
		get { return m_RimPower; }
		set
		{
			if( value != m_RimPower )
			{
				m_RimPower = value;
				Shader.SetGlobalFloat( "_RimPower", m_RimPower );
			}
		}
	}

	/// <summary>
	/// Public so other code can push the stored values again after something else has changed the
	/// same globals.
	/// </summary>
	public void Init()
	{
		Shader.SetGlobalFloat( "_ProbeStrength", m_ProbeStrength );
		Shader.SetGlobalFloat( "_ProbeIntensity", m_ProbeIntensity );
		Shader.SetGlobalFloat( "_ProbeShininess", m_ProbeShininess );
		Shader.SetGlobalFloat( "_RimIntensity", m_RimIntensity );
		Shader.SetGlobalFloat( "_RimPower", m_RimPower );
	}

	// Use this for initialization
	void Start()
	{
		Init();
	}
}
