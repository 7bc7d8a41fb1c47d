/*
 * Sets up a play zone when Init is called: an "EnemyPoints" NavigationPath child is created, and
 * each floor's "FirePoints" path and one randomly chosen path from "Sets" are merged into it.
 * Those source objects are then destroyed. The floor count goes to World.Gameplay. During the
 * tutorial, player points marked as hidden are removed. The zone then initializes its player point
 * tags and looks up its helicopter spawn point and target zone. When culling is enabled, it
 * destroys root objects that are not in the visible list. EnemyPoints and the helicopter
 * properties stay null until Init runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameZone : MonoBehaviour
{
	public NavigationPath EnemyPoints { get; private set; }
	public HelicopterSpawnPoint HeliSpawnPoint { get; private set; }
	public HelicopterTargetZone HeliTargetZone { get; private set; }

	/// <summary>
	/// Looked up globally with GameObject.Find, so the first scene object with this name is the one
	/// whose children get culled.
	/// </summary>
	public const string ZONE_OBJECTS_ROOT = "Root";

	public bool _useCulling;

	// Используется только для удаления потенциально невидимых объектов.
	public List<GameObject> VisibleObjects;
	const string HELIBOSS_POINTS_OBJECT_NAME = "HeliBossPoints";

	public void Init()
	{
		// Must exist before the floor loop, because PrepareFirePoints and PrepareSetPoints move
		// their points into it.
		EnemyPoints = CreateEnemyPoints();

		int floorCount = GetFloorCount();
		// With no "Floor00" child, the zone itself acts as floor 0 and its own "FirePoints" and
		// "Sets" are used; the count is forced to 1 so gameplay still sees one floor.
		if (floorCount <= 0)
		{
			floorCount = 1;
			PrepareFirePoints(transform, 0);
			PrepareSetPoints(transform, 0);
		}
		else
		{
			for (int floor = 0; floor < floorCount; floor++)
			{
				Transform floorTransform = transform.Find(FloorNameFromNumber(floor));
				PrepareFirePoints(floorTransform, floor);
				PrepareSetPoints(floorTransform, floor);
			}
		}
		World.Gameplay.FloorCount = floorCount;

		// Initialized only after every floor has been merged, so it sees all moved points.
		EnemyPoints.Init();

		CheckTutorialPoints();

		InitPlayerPoints();
		InitHelicopterSpawnPoint();
		InitHelicopterTargetZone();

		if (_useCulling)
			HideInvisibleObjects();
	}

	void OnDestroy()
	{
		VisibleObjects.Clear();
		VisibleObjects = null;
		EnemyPoints = null;
	}

	void CheckTutorialPoints()
	{
		if (!Singleton.Tutorial.InProgress)
			return;
		// Two passes, so every hidden point drops its links before any hidden point is destroyed.
		PlayerPoint[] playerPointsArray = GetComponentsInChildren<PlayerPoint>();
		foreach (PlayerPoint point in playerPointsArray)
		{
			if (point.HideInTutorial)
			{
				point.RemoveAllLinks();
			}
		}
		foreach (PlayerPoint point in playerPointsArray)
		{
			if (point.HideInTutorial)
			{
				// Only the PlayerPoint component is destroyed, not its GameObject.
				DestroyImmediate(point);
			}
		}
	}

	void InitPlayerPoints()
	{
		PlayerPointsTags tagsInGameZone = GetComponentInChildren<PlayerPointsTags>();
		tagsInGameZone.Init();
	}

	NavigationPath CreateEnemyPoints()
	{
		GameObject go = new GameObject("EnemyPoints");
		go.transform.parent = transform;
		NavigationPath np = go.AddComponent<NavigationPath>();
		return np;
	}

	void InitHelicopterSpawnPoint()
	{
		HeliSpawnPoint = GetComponentInChildren<HelicopterSpawnPoint>();
	}

	void InitHelicopterTargetZone()
	{
		HeliTargetZone = GetComponentInChildren<HelicopterTargetZone>();
	}

	static string FloorNameFromNumber(int floorNumber)
	{
		// Two-digit suffix, so floor 3 gives "Floor03".
		string result = "Floor" + floorNumber.ToString("00");
		return result;
	}

	int GetFloorCount()
	{
		int floorCount = 0;
		// Stops at the first gap: with Floor00, Floor01 and Floor03 present, the count is 2.
		while (null != transform.Find(FloorNameFromNumber(floorCount)))
			floorCount++;
		return floorCount;
	}

	void PrepareFirePoints(Transform tran, int floor)
	{
		Transform firePointsTran = tran.Find("FirePoints");
		NavigationPath firePoints = firePointsTran.GetComponent<NavigationPath>();
		firePoints.MovePointsToPath(EnemyPoints, floor);
		// Destroyed immediately so the emptied source object is gone before the next floor is
		// processed.
		DestroyImmediate(firePoints.gameObject);
	}

	void PrepareSetPoints(Transform tran, int floor)
	{
		Transform setPointsTran = tran.Find("Sets");
		List<NavigationPath> setPoints = new List<NavigationPath>(setPointsTran.GetComponentsInChildren<NavigationPath>());
		// The "Shared" set is excluded from the random pick; it is merged as well only when an
		// active mission has a non-empty Script.
		NavigationPath sharedSet = setPoints.Find(delegate (NavigationPath s) { return s.name.Equals("Shared"); });
		if (sharedSet != null)
		{
			setPoints.Remove(sharedSet);
		}
		// The upper bound is exclusive, so three sets give an index from 0 to 2.
		int randomIndex = UnityEngine.Random.Range(0, setPoints.Count);
		setPoints[randomIndex].MovePointsToPath(EnemyPoints, floor);
		if (sharedSet != null && Singleton.MissionManager.ActiveMission != null && Singleton.MissionManager.ActiveMission.Script.Length > 0)
		{
			sharedSet.MovePointsToPath(EnemyPoints, floor);
		}
		DestroyImmediate(setPointsTran.gameObject);
	}

	void HideInvisibleObjects()
	{
		// Remove hidden GameZone objects.
		GameObject zoneObjects = GameObject.Find(ZONE_OBJECTS_ROOT);
		// Children missing from VisibleObjects are destroyed, and any child's "FX" object is
		// destroyed when quality FX is off; Destroy is deferred, so iteration is not disturbed.
		foreach (Transform child in zoneObjects.transform)
		{
			if (!VisibleObjects.Contains(child.gameObject))
				Destroy(child.gameObject);
            if (!Singleton.Quality.FX)
            {
                Transform fxs = child.Find("FX");
                if (fxs != null)
                    Destroy(fxs.gameObject);
            }
		}
	}

	/// <summary>
	/// Returns one entry per direct child of "HeliBossPoints", in child order, or an empty list
	/// when that holder is absent; a child without a NavigationNode adds null.
	/// </summary>
	public List<NavigationNode> GetHeliBossNodes()
	{
		List<NavigationNode> ret = new List<NavigationNode>();
		Transform heliBossPointHolder = transform.Find(HELIBOSS_POINTS_OBJECT_NAME);
		if (heliBossPointHolder != null)
		{
			foreach (Transform trans in heliBossPointHolder)
			{
				ret.Add(trans.GetComponent<NavigationNode>());
			}
		}
		return ret;
	}
}
