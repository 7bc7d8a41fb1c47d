/*
 * Picks the mission's zone from the scene, destroys every other zone, initialises the kept one and
 * records the highest enemy front in it. Init does this in one pass, creating a default objective
 * first when none exists.
 */
using UnityEngine;

public class GameplayManager
{
    public void Init()
    {        
        SetupZonesAndFronts();
    }
    
    public GameZone Zone { get; private set; }

    public int MaxFront { get; private set; }

    public int FloorCount { get; set; }
	
    private void SetupZonesAndFronts()
    {
        if (Singleton.Objective == null)
        {
            Singleton.ObjectiveManager.CreateDefaultObjective();
        }

		Object[] zones = GameObject.FindObjectsOfType(typeof(GameZone));
       
        int currentMissionZoneID = 0;
        
        if (Singleton.MissionManager.ActiveMission != null)
        {
            currentMissionZoneID += Singleton.MissionManager.ActiveMission.ZoneNum;
        }
        
        // Example: ZoneNum 3 gives "Zone03", and no active mission gives "Zone00". If no object
        // has that name, the first zone found is kept.
        string currentZoneName = string.Format("Zone{0:D2}", currentMissionZoneID);
        Object currentZone = null;
                
        foreach (Object level in zones)
        {
            if (level.name == currentZoneName)
            {
                currentZone = level;
                break;
			}
        }
        
        if (currentZone == null)
        {
            currentZone = zones[0];
        }
        
        foreach (Object level in zones)
        {
            if (level != currentZone)
            {
                GameObject.DestroyImmediate(((GameZone)level).gameObject);
			}
		}
		
		Zone = currentZone as GameZone;		
        
	    Zone.Init();

        CalcMaxFront();
    }

    private void CalcMaxFront()
    {
        // Starting at 0 means negative fronts never raise it; fronts 0, 2, 1 give 2.
        MaxFront = 0;
        foreach (NavigationNode node in Zone.EnemyPoints.Nodes)
        {
            if (node.Front > MaxFront)
            {
                MaxFront = node.Front;
            }
        }
    }

    public void Destroy()
    {
        Zone = null;
    }
}
