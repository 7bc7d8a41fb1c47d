/*
 * Gives the camera per-layer spherical cull distances taken from an editable list. Each entry
 * supplies either its normal or its low distance, depending on the quality setting.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class LayerCullDistances : MonoBehaviour
{
	[System.Serializable]
	public class LayerCullDistance
	{
		[SerializeField]
		public int LayerID;

		[SerializeField]
		public Color EditorColor = new Color(0.0f, 1.0f, 0.0f, 0.1f);

		[SerializeField]
		public float CullDistance = 10.0f;

		[SerializeField]
		public float CullDistanceLow;
	}

	private const int LAYERS_COUNT = 32;

	[SerializeField]
	public List<LayerCullDistance> Layers = new List<LayerCullDistance>();

	/// <summary>
	/// One slot per Unity layer. A slot left at 0 uses the camera's far clip plane.
	/// </summary>
	private readonly float[] _layerCullDistances = new float[32];

	void Awake()
	{
		camera.layerCullSpherical = true;
		UpdateCullDistances();

	}

	public void UpdateCullDistances()
	{
		// Clearing every slot first means layers removed from the list revert to the far clip
		// plane.
		for (int i = 0; i < LAYERS_COUNT; ++i)
		{
			_layerCullDistances[i] = 0f;
		}

		foreach (LayerCullDistance lc in Layers)
		{
			// LayerID must be 0–31 or indexing throws. If a layer appears twice, the later entry
			// wins.
			if (Singleton.Quality.DefaultCullDistance)
			{
				_layerCullDistances[lc.LayerID] = lc.CullDistance;
			}
			else
			{
				_layerCullDistances[lc.LayerID] = lc.CullDistanceLow;
			}
		}

		// Changes to the list or to quality take effect only when this method is called again.
		camera.layerCullDistances = _layerCullDistances;
	}

	public void AddLayer()
	{
		Layers.Add(new LayerCullDistance());
	}

	public void RemoveLayer(LayerCullDistance lc)
	{
		Layers.Remove(lc);
	}
}
