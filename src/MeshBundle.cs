/*
 * Merges the meshes of many game objects into one Unity mesh drawn by a single renderer on this
 * object, with one submesh per distinct material. AddMesh appends each source's vertex channels to
 * per-channel lists, offsets its triangle indices, and then removes the source's renderer
 * components. HideMesh and Update edit flattened arrays in place. The ArraysChanged and
 * ListsChanged flags record which copy is newer, and each path syncs before touching the other
 * copy. Edits build up in commitFlags, and Update writes them to the mesh once per frame. Awake
 * must run before AddMesh, because it creates the target mesh and renderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class MeshBundle : MonoBehaviour, IMeshBundle
{
	/// <summary>
	/// Initial capacity of each vertex channel list.
	/// </summary>
	private const int AverageVertexChunk = 300;

	private Transform mbTransform;

	private MeshRenderer mbMeshRenderer;

	private SkinnedMeshRenderer mbSkinnedMeshRenderer;

	/// <summary>
	/// Holds the skinning mode and the two sync markers. UseSkinning must be set before Awake runs,
	/// because Awake picks the renderer type from it.
	/// </summary>
	protected BundleFlags bundleFlags = 0;

	/// <summary>
	/// Pending mesh writes, added by the edit methods and cleared by Update after
	/// CommitChangesToMesh.
	/// </summary>
	private CommitFlags commitFlags = 0;

	/// <summary>
	/// Number of vertices merged so far. It is the offset for the next mesh's vertices and triangle
	/// indices, and it is refreshed at the end of AddMesh.
	/// </summary>
	private int mbVerticesCount;

	private List<Mesh> meshes = new List<Mesh>();

	/// <summary>
	/// Only meshes whose object carries a MeshReference, because these are the meshes Update checks
	/// for movement.
	/// </summary>
	private List<Mesh> updateableMeshes = new List<Mesh>();

	private UnityEngine.Mesh mbMesh;

	/// <summary>
	/// All eight channels, found by generic type and VertexDataType tag through GetVertexData.
	/// </summary>
	private List<VertexData> vertexData;

	private VertexData<Vector3> vertices;

	private VertexData<Vector3> normals;

	private VertexData<Vector4> tangents;

	/// <summary>
	/// A bone shared by several merged meshes appears here once, at the same index as its bind pose
	/// in mbBindposes.
	/// </summary>
	private List<Transform> mbBones = new List<Transform>();

	private List<Matrix4x4> mbBindposes = new List<Matrix4x4>();

	/// <summary>
	/// Maps each bundle-owned material copy to the concatenated, already offset triangle indices of
	/// its submesh. Key enumeration order sets both the submesh order and the renderer material
	/// order.
	/// </summary>
	private Dictionary<Material, List<int>> materials = new Dictionary<Material, List<int>>(10);

	/// <summary>
	/// Stands in for null source materials so they can still act as a dictionary key. It becomes a
	/// null renderer slot at commit.
	/// </summary>
	private Material nullMaterial;

	protected MeshBundle()
	{
		vertexData = new List<VertexData>();
		// This entry keeps the default type, which is Vertices (0).
		vertexData.Add(new VertexData<Vector3>());
		vertexData.Add(new VertexData<Color> { type = VertexDataType.Colors });
		vertexData.Add(new VertexData<Vector2> { type = VertexDataType.UV });
		vertexData.Add(new VertexData<Vector2> { type = VertexDataType.UV1 });
		vertexData.Add(new VertexData<Vector2> { type = VertexDataType.UV2 });
		vertexData.Add(new VertexData<Vector3> { type = VertexDataType.Normals });
		vertexData.Add(new VertexData<Vector4> { type = VertexDataType.Tangents });
		vertexData.Add(new VertexData<BoneWeight> { type = VertexDataType.BoneWeights });
	}

	public virtual void Awake()
	{
		mbTransform = transform;
		nullMaterial = new Material(Shader.Find("Diffuse"));
		nullMaterial.name = "Null-Material";
		nullMaterial.color = Color.gray;
		vertices = GetVertexData<Vector3>(VertexDataType.Vertices);
		normals = GetVertexData<Vector3>(VertexDataType.Normals);
		tangents = GetVertexData<Vector4>(VertexDataType.Tangents);
		mbMesh = new UnityEngine.Mesh();
		// A skinned bundle draws through a SkinnedMeshRenderer; otherwise a MeshFilter and
		// MeshRenderer are added. Either way the renderer shares the one mbMesh.
		if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning)
		{
			mbSkinnedMeshRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();
			mbSkinnedMeshRenderer.sharedMesh = mbMesh;
		}
		else
		{
			MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
			mbMeshRenderer = gameObject.AddComponent<MeshRenderer>();
			meshFilter.sharedMesh = mbMesh;
		}
		gameObject.isStatic = true;
	}

	/// <summary>
	/// Merges one object's mesh into the bundle and returns its bookkeeping entry. Throws if the
	/// object lacks the renderer components for the bundle's mode, or if its submesh count differs
	/// from its material count.
	/// </summary>
	public Mesh AddMesh(GameObject goMesh)
	{
		Debug.Log("Adding mesh to mesh bundle: " + goMesh.name, goMesh);
		Mesh mesh = new Mesh
		{
			meshReference = goMesh.GetComponent<MeshReference>(),
			hierarchyRoot = goMesh
		};
		meshes.Add(mesh);
		// Objects with a MeshReference get back-links and a cached transform, so Update can move
		// their vertices later.
		if (mesh.meshReference != null)
		{
			mesh.meshReference.MeshBundle = this;
			mesh.meshReference.Mesh = mesh;
			mesh.meshTransform = mesh.meshReference.transform;
			mesh.localToWorldMatrix = mesh.meshTransform.localToWorldMatrix;
			updateableMeshes.Add(mesh);
		}
		// Pulls edits made by HideMesh or UpdateMesh back into the lists before appending;
		// otherwise the next list-to-array sync would overwrite them.
		SyncVertexArraysToLists();
		SkinnedMeshRenderer skinnedMeshRenderer = null;
		MeshRenderer meshRenderer = null;
		MeshFilter meshFilter = null;
		int lightmapIndex = 255;
		Vector4 lightmapTilingOffset;
		UnityEngine.Mesh sourceMesh;
		Material[] meshMaterials;
		if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning)
		{
			skinnedMeshRenderer = goMesh.GetComponent<SkinnedMeshRenderer>();
			if (skinnedMeshRenderer == null)
			{
				throw new Exception("Attempting to add game object without SkinnedMeshRenderer.");
			}
			sourceMesh = skinnedMeshRenderer.sharedMesh;
			meshMaterials = skinnedMeshRenderer.sharedMaterials;
			lightmapIndex = skinnedMeshRenderer.lightmapIndex;
			lightmapTilingOffset = skinnedMeshRenderer.lightmapTilingOffset;
		}
		else
		{
			meshRenderer = goMesh.GetComponent<MeshRenderer>();
			meshFilter = goMesh.GetComponent<MeshFilter>();
			if (meshRenderer == null || meshFilter == null)
			{
				throw new Exception("Attempting to add game object without MeshRenderer/MeshFilter.");
			}
			sourceMesh = meshFilter.sharedMesh;
			meshMaterials = meshRenderer.sharedMaterials;
			lightmapIndex = meshRenderer.lightmapIndex;
			lightmapTilingOffset = meshRenderer.lightmapTilingOffset;
		}
		if (sourceMesh.subMeshCount != meshMaterials.Length)
		{
			throw new Exception("Abnormal situation while merging mesh to mesh bundle. Number of materials in mesh doesn't match number of sub meshes");
		}
		mesh.submeshes = new Submesh[sourceMesh.subMeshCount];
		// Each channel is appended with AddDataToList, which pads with defaults where needed so
		// every channel list stays aligned with the bundle's vertex indices.
		vertices.AddDataToList(sourceMesh.vertices, sourceMesh.vertexCount, mbVerticesCount);
		Vector3[] meshNormals = sourceMesh.normals;
		VertexData<Vector3> normalsData = GetVertexData<Vector3>(VertexDataType.Normals);
		normalsData.AddDataToList(meshNormals, sourceMesh.vertexCount, mbVerticesCount);
		VertexData<Color> colorsData = GetVertexData<Color>(VertexDataType.Colors);
		colorsData.AddDataToList(sourceMesh.colors, sourceMesh.vertexCount, mbVerticesCount);
		VertexData<Vector2> uvData = GetVertexData<Vector2>(VertexDataType.UV);
		uvData.AddDataToList(sourceMesh.uv, sourceMesh.vertexCount, mbVerticesCount);
		VertexData<Vector2> uv1Data = GetVertexData<Vector2>(VertexDataType.UV1);
		uv1Data.AddDataToList(sourceMesh.uv1, sourceMesh.vertexCount, mbVerticesCount);
		Vector2[] meshUV2 = sourceMesh.uv2;
		VertexData<Vector2> uv2Data = GetVertexData<Vector2>(VertexDataType.UV2);
		uv2Data.AddDataToList(meshUV2, sourceMesh.vertexCount, mbVerticesCount);
		Vector4[] meshTangents = sourceMesh.tangents;
		VertexData<Vector4> tangentsData = GetVertexData<Vector4>(VertexDataType.Tangents);
		tangentsData.AddDataToList(meshTangents, sourceMesh.vertexCount, mbVerticesCount);
		mesh.mbVertexIndex = mbVerticesCount;
		mesh.verticesCount = sourceMesh.vertexCount;
		// These counts are zero when the source has no normals or tangents, and later loops then
		// skip those channels.
		mesh.normalsCount = meshNormals.Length;
		mesh.tangentsCount = meshTangents.Length;
		for (int i = 0; i < sourceMesh.subMeshCount; i++)
		{
			Material material = meshMaterials[i];
			// Indices are shifted past the vertices already in the bundle. For example, with 100
			// merged vertices, source index 0 becomes 100.
			int[] triangles = sourceMesh.GetTriangles(i);
			for (int j = 0; j < triangles.Length; j++)
			{
				triangles[j] += mbVerticesCount;
			}
			Material bundleMaterial = GetOrCreateBundleMaterial(material);
			LangUtils.AddArray(materials[bundleMaterial], triangles);
			// mbTrianglesIndex is read after the append, so it is the material's index count
			// including this submesh.
			mesh.submeshes[i] = new Submesh
			{
				material = bundleMaterial,
				mbTrianglesIndex = materials[bundleMaterial].Count,
				trianglesCount = triangles.Length
			};
		}
		// Static meshes are baked into bundle-local space: object-local to world, then world to
		// bundle-local. Skinned vertices are left untransformed.
		if ((bundleFlags & BundleFlags.UseSkinning) != BundleFlags.UseSkinning)
		{
			Matrix4x4 objToBundleMatrix = mbTransform.worldToLocalMatrix * goMesh.transform.localToWorldMatrix;
			for (int k = mbVerticesCount; k < mbVerticesCount + sourceMesh.vertexCount; k++)
			{
				vertices.asList[k] = objToBundleMatrix.MultiplyPoint3x4(vertices.asList[k]);
				if (mesh.normalsCount > 0)
				{
					normals.asList[k] = objToBundleMatrix.MultiplyVector(normals.asList[k]).normalized;
				}
				if (mesh.tangentsCount > 0)
				{
					tangents.asList[k] = objToBundleMatrix.MultiplyVector(tangents.asList[k]).normalized;
				}
			}
		}
		// Maps bundle space back to this object's local space; UpdateMesh uses it to undo the
		// baked transform.
		mesh.bundleToObjMatrix = goMesh.transform.worldToLocalMatrix * mbTransform.localToWorldMatrix;
		// The source's lightmap scale and offset are baked into its uv2, and the bundle renderer
		// gets identity tiling. For example, tiling (0.5, 0.5, 0.25, 0) turns uv2 (0.2, 0.4) into
		// (0.35, 0.2). Each qualifying mesh overwrites the bundle's lightmapIndex.
		if (lightmapIndex > -1 && lightmapIndex < 255 && meshUV2.Length > 0 && (bundleFlags & BundleFlags.UseSkinning) != BundleFlags.UseSkinning)
		{
			mbMeshRenderer.lightmapIndex = lightmapIndex;
			mbMeshRenderer.lightmapTilingOffset = new Vector4(1f, 1f, 0f, 0f);
			for (int l = mbVerticesCount; l < mbVerticesCount + sourceMesh.vertexCount; l++)
			{
				Vector2 lightmapUV = uv2Data.asList[l];
				lightmapUV.x = lightmapTilingOffset.z + lightmapUV.x * lightmapTilingOffset.x;
				lightmapUV.y = lightmapTilingOffset.w + lightmapUV.y * lightmapTilingOffset.y;
				uv2Data.asList[l] = lightmapUV;
			}
		}
		if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning && skinnedMeshRenderer.bones.Length != 0)
		{
			List<Transform> bones = skinnedMeshRenderer.bones.ToList();
			Matrix4x4[] bindposes = sourceMesh.bindposes;
			// Maps a bone index in this source mesh to its index in mbBones, reusing bones already
			// merged.
			Dictionary<int, int> bundleBoneIndices = new Dictionary<int, int>();
			for (int m = 0; m < bones.Count; m++)
			{
				if (mbBones.Contains(bones[m]))
				{
					bundleBoneIndices[m] = mbBones.IndexOf(bones[m]);
					continue;
				}
				mbBones.Add(bones[m]);
				mbBindposes.Add(bindposes[m]);
				bundleBoneIndices[m] = mbBones.Count - 1;
			}
			VertexData<BoneWeight> boneWeightsData = GetVertexData<BoneWeight>(VertexDataType.BoneWeights);
			boneWeightsData.AddDataToList(sourceMesh.boneWeights, sourceMesh.vertexCount, mbVerticesCount);
			// Rewrites each weight's four bone indices from source indices into bundle indices.
			for (int n = 0; n < sourceMesh.vertexCount; n++)
			{
				BoneWeight boneWeight = boneWeightsData.asList[n + mesh.mbVertexIndex];
				boneWeight.boneIndex0 = bundleBoneIndices[boneWeight.boneIndex0];
				boneWeight.boneIndex1 = bundleBoneIndices[boneWeight.boneIndex1];
				boneWeight.boneIndex2 = bundleBoneIndices[boneWeight.boneIndex2];
				boneWeight.boneIndex3 = bundleBoneIndices[boneWeight.boneIndex3];
				boneWeightsData.asList[n + mesh.mbVertexIndex] = boneWeight;
			}
			commitFlags |= CommitFlags.RequireBonesCommit;
			commitFlags |= CommitFlags.RequireBindposesCommit;
		}
		// Removing the source renderers leaves the bundle as the only thing drawing this geometry.
		if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning)
		{
			UnityEngine.Object.Destroy(skinnedMeshRenderer);
		}
		else
		{
			UnityEngine.Object.Destroy(meshRenderer);
			UnityEngine.Object.Destroy(meshFilter);
		}
		GC.Collect();
		UnityEngine.Animation meshAnimation = goMesh.GetComponent<UnityEngine.Animation>();
		if (meshAnimation != null)
		{
			UnityEngine.Object.Destroy(meshAnimation);
		}
		// RequireMeshDataCommit covers triangles, every vertex channel and bind poses, so the next
		// commit rewrites all of them.
		commitFlags |= CommitFlags.RequireMeshDataCommit;
		// The lists now hold the newest data, so the arrays are rebuilt from them before the next
		// array edit.
		bundleFlags |= BundleFlags.ListsChanged;
		mbVerticesCount = vertices.asList.Count;
		return mesh;
	}

	/// <summary>
	/// Merges every renderer below goRoot that fits the bundle's mode, skipping the bundle's own
	/// object. Each entry is tagged with goRoot so HideMeshHierarchy can find it.
	/// </summary>
	public void AddMeshHierarchy(GameObject goRoot)
	{
		if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning)
		{
			SkinnedMeshRenderer[] componentsInChildren = goRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in componentsInChildren)
			{
				if (skinnedMeshRenderer.gameObject != base.gameObject)
				{
					AddMesh(skinnedMeshRenderer.gameObject).hierarchyRoot = goRoot;
				}
			}
		}
		else
		{
			MeshRenderer[] componentsInChildren2 = goRoot.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in componentsInChildren2)
			{
				if (meshRenderer.gameObject != base.gameObject)
				{
					AddMesh(meshRenderer.gameObject).hierarchyRoot = goRoot;
				}
			}
		}
	}

	/// <summary>
	/// Changes the shader only on the bundle's material copies; the source materials keep theirs.
	/// </summary>
	public void SetBundleShader(Shader shader)
	{
		foreach (Material key in materials.Keys)
		{
			key.shader = shader;
		}
		commitFlags |= CommitFlags.RequireMaterialsUpdate;
	}

	public void HideMeshHierarchy(GameObject goRoot)
	{
		foreach (Mesh mesh in meshes)
		{
			if (mesh.hierarchyRoot == goRoot)
			{
				HideMesh(mesh);
			}
		}
	}

	/// <summary>
	/// Hides the mesh by moving all its vertices to (0,0,0), which collapses its triangles; its
	/// vertex slots and indices stay in place. It edits the arrays, so the lists are synced first
	/// and ArraysChanged is set.
	/// </summary>
	public void HideMesh(Mesh mesh)
	{
		SyncVertexListsToArrays();
		for (int i = 0; i < mesh.verticesCount; i++)
		{
			vertices.asArray[i + mesh.mbVertexIndex] = new Vector3(0f, 0f, 0f);
		}
		bundleFlags |= BundleFlags.ArraysChanged;
		commitFlags |= CommitFlags.RequireVerticesCommit;
	}

	/// <summary>
	/// Each frame this rebuilds the arrays if needed and re-bakes any tracked mesh whose transform
	/// changed since its last bake. It then writes pending changes once and clears them.
	/// </summary>
	public void Update()
	{
		SyncVertexListsToArrays();
		foreach (Mesh updateableMesh in updateableMeshes)
		{
			if (TransformMatricesNotEqual(updateableMesh.localToWorldMatrix, updateableMesh.meshTransform.localToWorldMatrix))
			{
				UpdateMesh(updateableMesh);
			}
		}
		if (commitFlags != 0)
		{
			CommitChangesToMesh(commitFlags);
			commitFlags = 0;
		}
	}

	/// <summary>
	/// Moves already-baked vertices to a new pose. bundleToObjMatrix takes them back to object
	/// space, then the current object-to-world and world-to-bundle matrices bring them back. The
	/// stored matrices are refreshed so the next move starts from this pose.
	/// </summary>
	private void UpdateMesh(Mesh mesh)
	{
		SyncVertexListsToArrays();
		Matrix4x4 moveMatrix = mbTransform.worldToLocalMatrix * mesh.meshTransform.localToWorldMatrix * mesh.bundleToObjMatrix;
		for (int i = mesh.mbVertexIndex; i < mesh.verticesCount + mesh.mbVertexIndex; i++)
		{
			vertices.asArray[i] = moveMatrix.MultiplyPoint(vertices.asArray[i]);
			if (mesh.normalsCount > 0)
			{
				normals.asArray[i] = moveMatrix.MultiplyVector(normals.asArray[i]);
			}
			if (mesh.tangentsCount > 0)
			{
				tangents.asArray[i] = moveMatrix.MultiplyVector(tangents.asArray[i]);
			}
		}
		mesh.bundleToObjMatrix = mesh.meshTransform.worldToLocalMatrix * mbTransform.localToWorldMatrix;
		mesh.localToWorldMatrix = mesh.meshTransform.localToWorldMatrix;
		bundleFlags |= BundleFlags.ArraysChanged;
		commitFlags |= CommitFlags.RequireVerticesCommit;
		if (mesh.normalsCount > 0)
		{
			commitFlags |= CommitFlags.RequireNormalsCommit;
		}
		if (mesh.tangentsCount > 0)
		{
			commitFlags |= CommitFlags.RequireTangentsCommit;
		}
	}

	/// <summary>
	/// When ListsChanged is set, rebuilds each used channel's array from its list; otherwise it
	/// does nothing.
	/// </summary>
	private void SyncVertexListsToArrays()
	{
		if ((bundleFlags & BundleFlags.ListsChanged) == BundleFlags.ListsChanged)
		{
			foreach (VertexData item in vertexData)
			{
				item.ListToArray();
			}
			bundleFlags &= ~BundleFlags.ListsChanged;
		}
	}

	/// <summary>
	/// When ArraysChanged is set, rebuilds each used channel's list from its array; otherwise it
	/// does nothing.
	/// </summary>
	private void SyncVertexArraysToLists()
	{
		if ((bundleFlags & BundleFlags.ArraysChanged) == BundleFlags.ArraysChanged)
		{
			foreach (VertexData item in vertexData)
			{
				item.ArrayToList();
			}
			bundleFlags &= ~BundleFlags.ArraysChanged;
		}
	}

	/// <summary>
	/// Returns the channel matching both T and the tag; if they don't match, the result is null.
	/// </summary>
	protected VertexData<T> GetVertexData<T>(VertexDataType type)
	{
		return (VertexData<T>)(object)vertexData.Find((VertexData i) => i is VertexData<T> && i.type == type);
	}

	/// <summary>
	/// Returns the bundle material that matches mat under MaterialsMatch, creating a copy the first
	/// time one is seen; all null materials share nullMaterial. A new material means a new submesh,
	/// so a materials commit is requested.
	/// </summary>
	private Material GetOrCreateBundleMaterial(Material mat)
	{
		if (mat == null)
		{
			mat = nullMaterial;
		}
		Material material = materials.Keys.FirstOrDefault((Material m) => MaterialsMatch(m, mat));
		if (material == null)
		{
			material = new Material(mat.shader);
			material.CopyPropertiesFromMaterial(mat);
			material.name = mat.name;
			materials.Add(material, new List<int>(300));
			commitFlags |= CommitFlags.RequireMaterialsCommit;
		}
		return material;
	}

	/// <summary>
	/// Materials count as equal when their shader and main texture match and, if both have _Color,
	/// their colors match too; all other properties are ignored.
	/// </summary>
	private bool MaterialsMatch(Material mat1, Material mat2)
	{
		bool match = mat1.shader == mat2.shader && mat1.mainTexture == mat2.mainTexture;
		if (mat1.HasProperty("_Color") && mat2.HasProperty("_Color"))
		{
			match = match && mat1.GetColor("_Color") == mat2.GetColor("_Color");
		}
		return match;
	}

	/// <summary>
	/// Writes the flagged channels from the arrays into mbMesh. The parameter shadows the field, so
	/// flags added here affect this call only.
	/// </summary>
	private void CommitChangesToMesh(CommitFlags commitFlags)
	{
		SyncVertexListsToArrays();
		// A new material changes the submesh layout, so the mesh is cleared and all data is
		// rewritten.
		if ((commitFlags & CommitFlags.RequireMaterialsCommit) == CommitFlags.RequireMaterialsCommit)
		{
			mbMesh.Clear();
			commitFlags |= CommitFlags.RequireMeshDataCommit;
		}
		if ((commitFlags & CommitFlags.RequireBonesCommit) == CommitFlags.RequireBonesCommit)
		{
			mbSkinnedMeshRenderer.bones = mbBones.ToArray();
		}
		if ((commitFlags & CommitFlags.RequireBindposesCommit) == CommitFlags.RequireBindposesCommit)
		{
			mbMesh.bindposes = mbBindposes.ToArray();
		}
		// Vertices are assigned before triangles so the triangle indices refer to vertices that
		// already exist.
		if ((commitFlags & CommitFlags.RequireVerticesCommit) == CommitFlags.RequireVerticesCommit && vertices.dataUsedBySomeMaterial)
		{
			mbMesh.vertices = vertices.asArray;
		}
		if ((commitFlags & CommitFlags.RequireTrianglesCommit) == CommitFlags.RequireTrianglesCommit)
		{
			// Submesh i takes the i-th material key, and the material array below uses the same
			// enumeration order.
			int count = materials.Keys.Count;
			mbMesh.subMeshCount = count;
			int submeshIndex = 0;
			foreach (Material key in materials.Keys)
			{
				mbMesh.SetTriangles(materials[key].ToArray(), submeshIndex++);
			}
			mbMesh.RecalculateBounds();
		}
		if ((commitFlags & CommitFlags.RequireMaterialsCommit) == CommitFlags.RequireMaterialsCommit || (commitFlags & CommitFlags.RequireMaterialsUpdate) == CommitFlags.RequireMaterialsUpdate)
		{
			int materialsCount = materials.Keys.Count;
			int materialIndex = 0;
			Material[] bundleMaterials = new Material[materialsCount];
			foreach (Material bundleMaterial in materials.Keys)
			{
				// The placeholder becomes a null slot on the renderer.
				if (bundleMaterial.Equals(nullMaterial))
				{
					bundleMaterials[materialIndex] = null;
				}
				else
				{
					bundleMaterials[materialIndex] = bundleMaterial;
				}
				materialIndex++;
			}
			if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning)
			{
				mbSkinnedMeshRenderer.materials = bundleMaterials;
			}
			else
			{
				mbMeshRenderer.materials = bundleMaterials;
			}
		}
		// Each remaining channel is written only when some merged mesh supplied it.
		if ((commitFlags & CommitFlags.RequireColorsCommit) == CommitFlags.RequireColorsCommit)
		{
			VertexData<Color> colorsData = GetVertexData<Color>(VertexDataType.Colors);
			if (colorsData.dataUsedBySomeMaterial)
			{
				mbMesh.colors = colorsData.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireUVsCommit) == CommitFlags.RequireUVsCommit)
		{
			VertexData<Vector2> uvData = GetVertexData<Vector2>(VertexDataType.UV);
			if (uvData.dataUsedBySomeMaterial)
			{
				mbMesh.uv = uvData.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireUVs1Commit) == CommitFlags.RequireUVs1Commit)
		{
			VertexData<Vector2> uv1Data = GetVertexData<Vector2>(VertexDataType.UV1);
			if (uv1Data.dataUsedBySomeMaterial)
			{
				mbMesh.uv1 = uv1Data.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireUVs2Commit) == CommitFlags.RequireUVs2Commit)
		{
			VertexData<Vector2> uv2Data = GetVertexData<Vector2>(VertexDataType.UV2);
			if (uv2Data.dataUsedBySomeMaterial)
			{
				mbMesh.uv2 = uv2Data.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireNormalsCommit) == CommitFlags.RequireNormalsCommit)
		{
			VertexData<Vector3> normalsData = GetVertexData<Vector3>(VertexDataType.Normals);
			if (normalsData.dataUsedBySomeMaterial)
			{
				mbMesh.normals = normalsData.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireTangentsCommit) == CommitFlags.RequireTangentsCommit)
		{
			VertexData<Vector4> tangentsData = GetVertexData<Vector4>(VertexDataType.Tangents);
			if (tangentsData.dataUsedBySomeMaterial)
			{
				mbMesh.tangents = tangentsData.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireBoneWeightsCommit) == CommitFlags.RequireBoneWeightsCommit)
		{
			VertexData<BoneWeight> boneWeightsData = GetVertexData<BoneWeight>(VertexDataType.BoneWeights);
			if (boneWeightsData.dataUsedBySomeMaterial)
			{
				mbMesh.boneWeights = boneWeightsData.asArray;
			}
		}
		mbMesh.Optimize();
	}

	private bool TransformMatricesNotEqual(Matrix4x4 m1, Matrix4x4 m2)
	{
		return m1 != m2;
	}

	/// <summary>
	/// One vertex channel: a list used while merging, and an array used for per-frame edits and for
	/// assigning to the mesh.
	/// </summary>
	protected abstract class VertexData
	{
		public VertexDataType type;

		/// <summary>
		/// Set once any merged mesh supplies this channel. Until then the channel stays empty and
		/// is never synced or committed.
		/// </summary>
		public bool dataUsedBySomeMaterial;

		public abstract void ArrayToList();

		public abstract void ListToArray();
	}

	protected class VertexData<T> : VertexData
	{
		public T[] asArray;

		public List<T> asList = new List<T>(AverageVertexChunk);

		public override void ArrayToList()
		{
			if (dataUsedBySomeMaterial)
			{
				asList = asArray.ToList();
			}
		}

		public override void ListToArray()
		{
			if (dataUsedBySomeMaterial)
			{
				asArray = asList.ToArray();
			}
		}

		/// <summary>
		/// Appends one mesh's data so the list length keeps matching the bundle vertex count. For
		/// example, after 100 vertices without colors, a 50-vertex mesh with colors adds 100
		/// defaults and then its 50 colors. A later mesh without colors then adds defaults for its
		/// own count; if neither side has data, nothing is added.
		/// </summary>
		public void AddDataToList(T[] vertexData, int meshVertexCount, int mbVertexCount)
		{
			if (vertexData.Length == 0 && dataUsedBySomeMaterial)
			{
				LangUtils.AddArray(asList, new T[meshVertexCount]);
			}
			else if (vertexData.Length != 0 && !dataUsedBySomeMaterial)
			{
				LangUtils.AddArray(asList, new T[mbVertexCount]);
				dataUsedBySomeMaterial = true;
				LangUtils.AddArray(asList, vertexData);
			}
			else if (vertexData.Length != 0 && dataUsedBySomeMaterial)
			{
				LangUtils.AddArray(asList, vertexData);
			}
		}

		public void CommitToMesh(T[] meshData)
		{
			if (dataUsedBySomeMaterial)
			{
				meshData = asArray;
			}
		}
	}

	[Serializable]
	public class Mesh
	{
		public GameObject hierarchyRoot;

		public bool fRemoved;

		public MeshReference meshReference;

		public Transform meshTransform;

		public Submesh[] submeshes;

		/// <summary>
		/// Index of this mesh's first vertex in every bundle channel.
		/// </summary>
		public int mbVertexIndex;

		public int verticesCount;

		public int normalsCount;

		public int tangentsCount;

		/// <summary>
		/// Maps bundle space to the object's local space as of the last bake.
		/// </summary>
		public Matrix4x4 bundleToObjMatrix;

		/// <summary>
		/// The object's transform at the last bake; Update compares against it to detect movement.
		/// </summary>
		public Matrix4x4 localToWorldMatrix;
	}

	/// <summary>
	/// ArraysChanged and ListsChanged mark which copy of the vertex data is newer.
	/// </summary>
	[Flags]
	protected enum BundleFlags
	{
		ArraysChanged = 1,
		ListsChanged = 2,
		VertexColorsEnabled = 4,
		VertexUVEnabled = 8,
		VertexUV1Enabled = 16,
		VertexUV2Enabled = 32,
		VertexNormalsEnabled = 64,
		VertexTangentsEnabled = 128,
		UseSkinning = 256
	}

	[Flags]
	protected enum CommitFlags
	{
		RequireTrianglesCommit = 1,
		RequireMaterialsCommit = 2,
		RequireVerticesCommit = 4,
		RequireColorsCommit = 8,
		RequireUVsCommit = 16,
		RequireUVs1Commit = 32,
		RequireUVs2Commit = 64,
		RequireNormalsCommit = 128,
		RequireTangentsCommit = 256,
		RequireBoneWeightsCommit = 512,
		RequireBindposesCommit = 1024,
		RequireBonesCommit = 2048,
		RequireMaterialsUpdate = 4096,
		/// <summary>
		/// Combines the triangles bit, every vertex channel bit and bind poses, but not materials,
		/// bones or material update.
		/// </summary>
		RequireMeshDataCommit = 2045
	}

	[Serializable]
	public struct Submesh
	{
		/// <summary>
		/// Length of the material's index list right after this submesh's indices were added.
		/// </summary>
		public int mbTrianglesIndex;

		public int trianglesCount;

		public Material material;
	}

	/// <summary>
	/// Channels are found by these tags, so the values need not match the channel list order.
	/// </summary>
	protected enum VertexDataType
	{
		Vertices = 0,
		UV = 1,
		UV1 = 2,
		UV2 = 3,
		Colors = 4,
		Normals = 5,
		Tangents = 6,
		BoneWeights = 7
	}
}
