/*
 * Shows the score modifier as a flipping icon and a circular progress bar. Awake builds a
 * 24-segment disc mesh for the bar, hides the bar's renderer and deactivates every icon. Each
 * frame, UpdateIcons notices a new World.UnitScore.Modifier and animates a flip about the X axis.
 * During the flip the old icon turns from 0 to 90 degrees while the new one turns from -90 to 0.
 * UpdateBrogressBar passes ModifierProgress to the material's "_Value" float. Icons are looked up
 * by modifier minus FirstIconNum. Update returns early until World.Instance and World.UnitScore
 * exist, which also covers edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HUD_EndlessMultiplyProgress : MonoBehaviour
{
	/// <summary>
	/// Rate per second at which _changeState climbs from 0 to 1, so one flip lasts about 1/7 s
	/// (roughly 0.14 s).
	/// </summary>
	private const float ICONS_CHANGE_SPEED = 7f;
	/// <summary>
	/// Serves both as the disc mesh radius and as the shader's "_Radius" value, keeping geometry
	/// and material in step.
	/// </summary>
	private const float ICONS_RADIUS = 13.125f;
	
	/// <summary>
	/// Modifier value shown by Icons[0]; with FirstIconNum 2, modifier 3 maps to Icons[1].
	/// </summary>
	public int FirstIconNum;
	public GameObject[] Icons;
	
	private MeshRenderer _progressBarRenderer;
	/// <summary>
	/// Progress of the current flip from 0 to 1; 0 means no flip has started.
	/// </summary>
	private float _changeState = 0f;
	private float _progress = 1f;
	private int _currentModifier = 1;
	private int _newModifier = 1;

	private void Awake()
	{
		_progressBarRenderer = gameObject.GetComponent<MeshRenderer>();
		// The bar stays hidden until a modifier other than 1 turns it on through SetIconActive.
		SetProgressBarEnabled(false);
		
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
		meshFilter.mesh = CreateProgressBarMesh();
		
		GameObject allIcons = Utils.FindObject(gameObject, "Icons", true);
		allIcons.SetActiveRecursively(false);
	}
	
	private Mesh CreateProgressBarMesh()
	{
		Mesh mesh = new Mesh();
		int vertCount = 24;
		
		// Rim vertices are 15 degrees apart (2π/24) and start at the top (π/2); vertex 0 is the
		// disc centre.
		float angle = 2f * Mathf.PI / vertCount;
		Vector3[] vertices = new Vector3[vertCount+1];
		int[] triangles = new int[vertCount * 3];
		vertices[0] = Vector3.zero;
		
		for (int i = 0; i < vertCount; ++i)
		{
			float theta = i * angle + Mathf.PI / 2f;
			vertices[i+1] = new Vector3(Mathf.Cos(theta) * ICONS_RADIUS, Mathf.Sin(theta) * ICONS_RADIUS, 0f);
		}
		
		for (int i = 0; i < vertCount; ++i)
		{
			triangles[i * 3] = 0;
			triangles[i * 3 + 2] = i + 1;
			// Builds a fan of triangles in the order centre, next, current; the last one wraps,
			// since for i=23, i+2=25 is above 24 and becomes vertex 1.
			triangles[i * 3 + 1] = (i + 2) <= vertCount ? (i + 2) : 1;
		}
		
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		
		// Set on sharedMaterial, so the value lands on the material asset used by every renderer
		// that shares it.
		_progressBarRenderer.sharedMaterial.SetFloat("_Radius", ICONS_RADIUS);
		
		return mesh;
	}

	private void Update()
	{
		if (null == World.Instance || null == World.UnitScore)
			return;

		UpdateIcons();
		UpdateBrogressBar();
	}

	private void UpdateBrogressBar()
	{
		float oldProgress = _progress;
		_progress = World.UnitScore.ModifierProgress;
		
		// SetFloat is called only when the progress value has changed.
		if (oldProgress != _progress)
			_progressBarRenderer.sharedMaterial.SetFloat("_Value", _progress);
	}

	private void UpdateIcons()
	{
		// A new target is read only when no flip is pending, so modifier changes during a flip are
		// picked up on the frame after it completes.
		if (_newModifier == _currentModifier)
			_newModifier = World.UnitScore.Modifier;
		
		if (_newModifier == _currentModifier)
			return;
		
		// On the first frame of a flip the incoming icon is activated, which also enables the bar.
		if (_changeState < 0.01f)
			SetIconActive(_newModifier, true);
		
		_changeState = Mathf.Clamp01(_changeState + Time.deltaTime * ICONS_CHANGE_SPEED);
		
		// At _changeState 0.5 the old icon sits at 45 degrees and the new one at -45; at 1 they
		// reach 90 and 0.
		float newIconAngle = _changeState * 90f - 90f;
		float currentIconAngle = _changeState * 90f;
		
		RotateIcon(_currentModifier, currentIconAngle);
		RotateIcon(_newModifier, newIconAngle);
		
		// Completes the flip: the old icon is hidden, the bar stays on only if the new modifier
		// isn't 1, and the state resets for the next change.
		if (_changeState > 0.99f)
		{
			SetIconActive(_currentModifier, false);
			_currentModifier = _newModifier;
			_changeState = 0f;
		}
	}

	private void RotateIcon(int modifier, float angle)
	{
		GameObject icon = GetIcon(modifier);
		
		if (null == icon)
			return;
		
		// The rotation goes on the icon's parent, which acts as the pivot of the flip.
		icon.transform.parent.localRotation = Quaternion.Euler(new Vector3(angle, 0f, 0f));	
	}

	private void SetIconActive(int modifier, bool active)
	{
		GameObject icon = GetIcon(modifier);
		
		if (null != icon)
			icon.active = active;
		
		// The bar stays visible while an icon is being shown or whenever the target modifier is
		// anything but 1.
		SetProgressBarEnabled(active || _newModifier != 1);
	}

	private GameObject GetIcon(int modifier)
	{
		int iconIndex = modifier - FirstIconNum;	
		// Modifiers outside the Icons range give null, which RotateIcon and SetIconActive skip.
		return (iconIndex < 0 || iconIndex >= Icons.Length) ? null : Icons[iconIndex];
	}

	private void SetProgressBarEnabled(bool rendererEnabled)
	{
		if (_progressBarRenderer.enabled != rendererEnabled)
			_progressBarRenderer.enabled = rendererEnabled;
	}
}
