using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class MeshBundle : MonoBehaviour, IMeshBundle
{
	private const int AverageVertexChunk = 300;

	private Transform mbTransform;

	private MeshRenderer mbMeshRenderer;

	private SkinnedMeshRenderer mbSkinnedMeshRenderer;

	protected BundleFlags bundleFlags = 0;

	private CommitFlags commitFlags = 0;

	private int mbVerticesCount;

	private List<Mesh> meshes = new List<Mesh>();

	private List<Mesh> updateableMeshes = new List<Mesh>();

	private UnityEngine.Mesh mbMesh;

	private List<VertexData> vertexData;

	private VertexData<Vector3> vertices;

	private VertexData<Vector3> normals;

	private VertexData<Vector4> tangents;

	private List<Transform> mbBones = new List<Transform>();

	private List<Matrix4x4> mbBindposes = new List<Matrix4x4>();

	private Dictionary<Material, List<int>> materials = new Dictionary<Material, List<int>>(10);

	private Material nullMaterial;

	protected MeshBundle()
	{
		vertexData = new List<VertexData>();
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

	public Mesh AddMesh(GameObject goMesh)
	{
		Debug.Log("Adding mesh to mesh bundle: " + goMesh.name, goMesh);
		Mesh mesh = new Mesh
		{
			meshReference = goMesh.GetComponent<MeshReference>(),
			hierarchyRoot = goMesh
		};
		meshes.Add(mesh);
		if (mesh.meshReference != null)
		{
			mesh.meshReference.MeshBundle = this;
			mesh.meshReference.Mesh = mesh;
			mesh.meshTransform = mesh.meshReference.transform;
			mesh.localToWorldMatrix = mesh.meshTransform.localToWorldMatrix;
			updateableMeshes.Add(mesh);
		}
		SyncVertexArraysToLists();
		SkinnedMeshRenderer component = null;
		MeshRenderer component2 = null;
		MeshFilter component3 = null;
		int lightmapIndex = 255;
		Vector4 lightmapTilingOffset;
		UnityEngine.Mesh mesh2;
		Material[] array;
		if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning)
		{
			component = goMesh.GetComponent<SkinnedMeshRenderer>();
			if (component == null)
			{
				throw new Exception("Attempting to add game object without SkinnedMeshRenderer.");
			}
			mesh2 = component.sharedMesh;
			array = component.sharedMaterials;
			lightmapIndex = component.lightmapIndex;
			lightmapTilingOffset = component.lightmapTilingOffset;
		}
		else
		{
			component2 = goMesh.GetComponent<MeshRenderer>();
			component3 = goMesh.GetComponent<MeshFilter>();
			if (component2 == null || component3 == null)
			{
				throw new Exception("Attempting to add game object without MeshRenderer/MeshFilter.");
			}
			mesh2 = component3.sharedMesh;
			array = component2.sharedMaterials;
			lightmapIndex = component2.lightmapIndex;
			lightmapTilingOffset = component2.lightmapTilingOffset;
		}
		if (mesh2.subMeshCount != array.Length)
		{
			throw new Exception("Abnormal situation while merging mesh to mesh bundle. Number of materials in mesh doesn't match number of sub meshes");
		}
		mesh.submeshes = new Submesh[mesh2.subMeshCount];
		vertices.AddDataToList(mesh2.vertices, mesh2.vertexCount, mbVerticesCount);
		Vector3[] meshNormals = mesh2.normals;
		VertexData<Vector3> vertexData = GetVertexData<Vector3>(VertexDataType.Normals);
		vertexData.AddDataToList(meshNormals, mesh2.vertexCount, mbVerticesCount);
		VertexData<Color> vertexData2 = GetVertexData<Color>(VertexDataType.Colors);
		vertexData2.AddDataToList(mesh2.colors, mesh2.vertexCount, mbVerticesCount);
		VertexData<Vector2> vertexData3 = GetVertexData<Vector2>(VertexDataType.UV);
		vertexData3.AddDataToList(mesh2.uv, mesh2.vertexCount, mbVerticesCount);
		VertexData<Vector2> vertexData4 = GetVertexData<Vector2>(VertexDataType.UV1);
		vertexData4.AddDataToList(mesh2.uv1, mesh2.vertexCount, mbVerticesCount);
		Vector2[] uv = mesh2.uv2;
		VertexData<Vector2> vertexData5 = GetVertexData<Vector2>(VertexDataType.UV2);
		vertexData5.AddDataToList(uv, mesh2.vertexCount, mbVerticesCount);
		Vector4[] meshTangents = mesh2.tangents;
		VertexData<Vector4> vertexData6 = GetVertexData<Vector4>(VertexDataType.Tangents);
		vertexData6.AddDataToList(meshTangents, mesh2.vertexCount, mbVerticesCount);
		mesh.mbVertexIndex = mbVerticesCount;
		mesh.verticesCount = mesh2.vertexCount;
		mesh.normalsCount = meshNormals.Length;
		mesh.tangentsCount = meshTangents.Length;
		for (int i = 0; i < mesh2.subMeshCount; i++)
		{
			Material material = array[i];
			int[] triangles = mesh2.GetTriangles(i);
			for (int j = 0; j < triangles.Length; j++)
			{
				triangles[j] += mbVerticesCount;
			}
			Material orCreateBundleMaterial = GetOrCreateBundleMaterial(material);
			LangUtils.AddArray(materials[orCreateBundleMaterial], triangles);
			mesh.submeshes[i] = new Submesh
			{
				material = orCreateBundleMaterial,
				mbTrianglesIndex = materials[orCreateBundleMaterial].Count,
				trianglesCount = triangles.Length
			};
		}
		if ((bundleFlags & BundleFlags.UseSkinning) != BundleFlags.UseSkinning)
		{
			Matrix4x4 matrix4x = mbTransform.worldToLocalMatrix * goMesh.transform.localToWorldMatrix;
			for (int k = mbVerticesCount; k < mbVerticesCount + mesh2.vertexCount; k++)
			{
				vertices.asList[k] = matrix4x.MultiplyPoint3x4(vertices.asList[k]);
				if (mesh.normalsCount > 0)
				{
					normals.asList[k] = matrix4x.MultiplyVector(normals.asList[k]).normalized;
				}
				if (mesh.tangentsCount > 0)
				{
					tangents.asList[k] = matrix4x.MultiplyVector(tangents.asList[k]).normalized;
				}
			}
		}
		mesh.bundleToObjMatrix = goMesh.transform.worldToLocalMatrix * mbTransform.localToWorldMatrix;
		if (lightmapIndex > -1 && lightmapIndex < 255 && uv.Length > 0 && (bundleFlags & BundleFlags.UseSkinning) != BundleFlags.UseSkinning)
		{
			mbMeshRenderer.lightmapIndex = lightmapIndex;
			mbMeshRenderer.lightmapTilingOffset = new Vector4(1f, 1f, 0f, 0f);
			float z = lightmapTilingOffset.z;
			float w = lightmapTilingOffset.w;
			float x = lightmapTilingOffset.x;
			float y = lightmapTilingOffset.y;
			for (int l = mbVerticesCount; l < mbVerticesCount + mesh2.vertexCount; l++)
			{
				Vector2 value = vertexData5.asList[l];
				value.x = z + value.x * x;
				value.y = w + value.y * y;
				vertexData5.asList[l] = value;
			}
		}
		if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning && component.bones.Length != 0)
		{
			List<Transform> list = component.bones.ToList();
			Matrix4x4[] bindposes = mesh2.bindposes;
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			int num;
			for (int m = 0; m < list.Count; m++)
			{
				if (mbBones.Contains(list[m]))
				{
					int value2 = mbBones.IndexOf(list[m]);
					dictionary[m] = value2;
					continue;
				}
				mbBones.Add(list[m]);
				mbBindposes.Add(bindposes[m]);
				num = mbBones.Count - 1;
				dictionary[m] = num;
			}
			VertexData<BoneWeight> vertexData7 = GetVertexData<BoneWeight>(VertexDataType.BoneWeights);
			vertexData7.AddDataToList(mesh2.boneWeights, mesh2.vertexCount, mbVerticesCount);
			for (int n = 0; n < mesh2.vertexCount; n++)
			{
				num = mesh.mbVertexIndex;
				BoneWeight value3 = vertexData7.asList[n + num];
				value3.boneIndex0 = dictionary[value3.boneIndex0];
				value3.boneIndex1 = dictionary[value3.boneIndex1];
				value3.boneIndex2 = dictionary[value3.boneIndex2];
				value3.boneIndex3 = dictionary[value3.boneIndex3];
				vertexData7.asList[n + num] = value3;
			}
			commitFlags |= CommitFlags.RequireBonesCommit;
			commitFlags |= CommitFlags.RequireBindposesCommit;
		}
		if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning)
		{
			UnityEngine.Object.Destroy(component);
		}
		else
		{
			UnityEngine.Object.Destroy(component2);
			UnityEngine.Object.Destroy(component3);
		}
		GC.Collect();
		UnityEngine.Animation component4 = goMesh.GetComponent<UnityEngine.Animation>();
		if (component4 != null)
		{
			UnityEngine.Object.Destroy(component4);
		}
		commitFlags |= CommitFlags.RequireMeshDataCommit;
		bundleFlags |= BundleFlags.ListsChanged;
		mbVerticesCount = vertices.asList.Count;
		return mesh;
	}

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

	private void UpdateMesh(Mesh mesh)
	{
		SyncVertexListsToArrays();
		Matrix4x4 matrix4x = mbTransform.worldToLocalMatrix * mesh.meshTransform.localToWorldMatrix * mesh.bundleToObjMatrix;
		for (int i = mesh.mbVertexIndex; i < mesh.verticesCount + mesh.mbVertexIndex; i++)
		{
			vertices.asArray[i] = matrix4x.MultiplyPoint(vertices.asArray[i]);
			if (mesh.normalsCount > 0)
			{
				normals.asArray[i] = matrix4x.MultiplyVector(normals.asArray[i]);
			}
			if (mesh.tangentsCount > 0)
			{
				tangents.asArray[i] = matrix4x.MultiplyVector(tangents.asArray[i]);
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

	protected VertexData<T> GetVertexData<T>(VertexDataType type)
	{
		return (VertexData<T>)(object)vertexData.Find((VertexData i) => i is VertexData<T> && i.type == type);
	}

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

	private bool MaterialsMatch(Material mat1, Material mat2)
	{
		bool flag = mat1.shader == mat2.shader && mat1.mainTexture == mat2.mainTexture;
		if (mat1.HasProperty("_Color") && mat2.HasProperty("_Color"))
		{
			flag = flag && mat1.GetColor("_Color") == mat2.GetColor("_Color");
		}
		return flag;
	}

	private void CommitChangesToMesh(CommitFlags commitFlags)
	{
		SyncVertexListsToArrays();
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
		if ((commitFlags & CommitFlags.RequireVerticesCommit) == CommitFlags.RequireVerticesCommit && vertices.dataUsedBySomeMaterial)
		{
			mbMesh.vertices = vertices.asArray;
		}
		if ((commitFlags & CommitFlags.RequireTrianglesCommit) == CommitFlags.RequireTrianglesCommit)
		{
			int count = materials.Keys.Count;
			mbMesh.subMeshCount = count;
			int num = 0;
			foreach (Material key in materials.Keys)
			{
				mbMesh.SetTriangles(materials[key].ToArray(), num++);
			}
			mbMesh.RecalculateBounds();
		}
		if ((commitFlags & CommitFlags.RequireMaterialsCommit) == CommitFlags.RequireMaterialsCommit || (commitFlags & CommitFlags.RequireMaterialsUpdate) == CommitFlags.RequireMaterialsUpdate)
		{
			int count2 = materials.Keys.Count;
			int num2 = 0;
			Material[] array = new Material[count2];
			foreach (Material key2 in materials.Keys)
			{
				if (key2.Equals(nullMaterial))
				{
					array[num2] = null;
				}
				else
				{
					array[num2] = key2;
				}
				num2++;
			}
			if ((bundleFlags & BundleFlags.UseSkinning) == BundleFlags.UseSkinning)
			{
				mbSkinnedMeshRenderer.materials = array;
			}
			else
			{
				mbMeshRenderer.materials = array;
			}
		}
		if ((commitFlags & CommitFlags.RequireColorsCommit) == CommitFlags.RequireColorsCommit)
		{
			VertexData<Color> vertexData = GetVertexData<Color>(VertexDataType.Colors);
			if (vertexData.dataUsedBySomeMaterial)
			{
				mbMesh.colors = vertexData.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireUVsCommit) == CommitFlags.RequireUVsCommit)
		{
			VertexData<Vector2> vertexData2 = GetVertexData<Vector2>(VertexDataType.UV);
			if (vertexData2.dataUsedBySomeMaterial)
			{
				mbMesh.uv = vertexData2.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireUVs1Commit) == CommitFlags.RequireUVs1Commit)
		{
			VertexData<Vector2> vertexData3 = GetVertexData<Vector2>(VertexDataType.UV1);
			if (vertexData3.dataUsedBySomeMaterial)
			{
				mbMesh.uv1 = vertexData3.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireUVs2Commit) == CommitFlags.RequireUVs2Commit)
		{
			VertexData<Vector2> vertexData4 = GetVertexData<Vector2>(VertexDataType.UV2);
			if (vertexData4.dataUsedBySomeMaterial)
			{
				mbMesh.uv2 = vertexData4.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireNormalsCommit) == CommitFlags.RequireNormalsCommit)
		{
			VertexData<Vector3> vertexData5 = GetVertexData<Vector3>(VertexDataType.Normals);
			if (vertexData5.dataUsedBySomeMaterial)
			{
				mbMesh.normals = vertexData5.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireTangentsCommit) == CommitFlags.RequireTangentsCommit)
		{
			VertexData<Vector4> vertexData6 = GetVertexData<Vector4>(VertexDataType.Tangents);
			if (vertexData6.dataUsedBySomeMaterial)
			{
				mbMesh.tangents = vertexData6.asArray;
			}
		}
		if ((commitFlags & CommitFlags.RequireBoneWeightsCommit) == CommitFlags.RequireBoneWeightsCommit)
		{
			VertexData<BoneWeight> vertexData7 = GetVertexData<BoneWeight>(VertexDataType.BoneWeights);
			if (vertexData7.dataUsedBySomeMaterial)
			{
				mbMesh.boneWeights = vertexData7.asArray;
			}
		}
		mbMesh.Optimize();
	}

	private bool TransformMatricesNotEqual(Matrix4x4 m1, Matrix4x4 m2)
	{
		return m1 != m2;
	}

	protected abstract class VertexData
	{
		public VertexDataType type;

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

		public int mbVertexIndex;

		public int verticesCount;

		public int normalsCount;

		public int tangentsCount;

		public Matrix4x4 bundleToObjMatrix;

		public Matrix4x4 localToWorldMatrix;
	}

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
		RequireMeshDataCommit = 2045
	}

	[Serializable]
	public struct Submesh
	{
		public int mbTrianglesIndex;

		public int trianglesCount;

		public Material material;
	}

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
