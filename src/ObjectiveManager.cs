/*
 * Loads every objective template from the Objectives XML config at Awake, keyed by template name,
 * and builds the Objective subclass that matches a template's type. The built objective is ticked
 * each frame only once the world exists and is ready, and world events are forwarded to it when
 * one exists. The last parameters used are kept so Reset can rebuild the same objective, or the
 * default kill-all one when the default was active or nothing was stored. OnGameplayEnd clears
 * both the objective and the stored parameters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ObjectiveManager : MonoBehaviour
{
    public ObjectiveType ObjectiveType;
    public bool IsObjectiveDefault { get; private set; }
    public Objective Objective { get; private set; }

    private ObjectiveParameters _lastUsedParameters;

    /// <summary>
    /// Maps template name to ObjectiveParameters. Hashtable.Add throws on a repeated name, so
    /// template names in the config must be unique, and a missing name reads back as null.
    /// </summary>
    private readonly Hashtable _parametersSets = new Hashtable();
    
    private void Awake()
    {
        XmlDocument document = Utils.LoadXMLConfigFromAssetBundleAsXML("Objectives");
        XmlNodeList sets = document.SelectNodes("objectives/objective");
        foreach (XmlNode node in sets)
        {
            ObjectiveParameters parameters = new ObjectiveParameters(node);
            _parametersSets.Add(parameters.TemplateName, parameters);
        }    
    }
    
    public void CreateObjectiveByName(string name)
    {
        CreateObjective((ObjectiveParameters)_parametersSets[name]);
        IsObjectiveDefault = false;
    }
    
    public ObjectiveParameters GetParametersByName(string name)
    {
        return (ObjectiveParameters)_parametersSets[name];    
    }
    
    /// <summary>
    /// Returns the first template of the given type in the table's enumeration order, which
    /// Hashtable leaves unspecified. With several templates of one type, which one is returned is
    /// not fixed; the result is null when none match.
    /// </summary>
    public ObjectiveParameters GetParametersByType(ObjectiveType type)
    {
        foreach (string parametersName in _parametersSets.Keys)
        {
            ObjectiveParameters parameters = GetParametersByName(parametersName);
            if (parameters.Type == type)
            {
                return parameters;
            }
        }
        return null;
    }

    public void CreateDefaultObjective()
    {
        ObjectiveParameters parameters = new ObjectiveParameters(global::ObjectiveType.KillAll);
        CreateObjective(parameters);
        // Set after CreateObjective, because CreateObjective always clears the flag.
        IsObjectiveDefault = true;
    }

    public void CreateObjective(ObjectiveParameters parameters)
    {
        // Stored before construction so Reset can rebuild this objective later.
        _lastUsedParameters = parameters;
        switch(parameters.Type)
        {
            case global::ObjectiveType.Assassinate:
                Objective = new ObjectiveAssassinate(parameters);
                break;
            case global::ObjectiveType.KillAll:
                Objective = new ObjectiveKillAll(parameters);
                break;
            case global::ObjectiveType.Bomber:
                Objective = new ObjectiveBomber(parameters);
                break;
			case global::ObjectiveType.Survival:
				Objective = new ObjectiveSurvival(parameters);
                break;
            case global::ObjectiveType.Ghost:
                Objective = new ObjectiveGhost(parameters);                
                break;
            case global::ObjectiveType.Terrorize:
                Objective = new ObjectiveTerrorize(parameters);
                break;
            case global::ObjectiveType.Defuse:
                Objective = new ObjectiveDefuse(parameters);
                break;                
            case global::ObjectiveType.Script:
                Objective = new ObjectiveScript(parameters);
                break;
            case global::ObjectiveType.EndLess:
                Objective = new ObjectiveEndLess(parameters);
                break;
            // An unlisted type leaves Objective as it was.
            default:
                break;
        }
        IsObjectiveDefault = false;
    }

    public void Update()
    {
        if (null == World.Instance || (false == World.Ready) || (null == Objective))
        {
            return;
        }
        
        Objective.Update();
    }
    
    public void OnAllUnitKilledSilent()
    {
        if (null != Objective)
        {
            Objective.OnAllUnitKilledSilent();
        }
    }

    public void OnPlayerCutSceneCompleted(PlayerModel.CutSceneType type)
    {
        if (null != Objective)
        {
            Objective.OnPlayerCutSceneCompleted(type);
        }
    }

    public void Reset()
    {
        // Cleared first, so if the stored type builds nothing, no earlier objective survives the
        // reset.
        Objective = null;

        if (IsObjectiveDefault || (_lastUsedParameters == null))
        {
        	CreateDefaultObjective();            
        }
        else
        {
            CreateObjective(_lastUsedParameters);
            IsObjectiveDefault = false;  
        }
    }
    
    public List<ObjectiveParameters> GetAllObjectiveParameters()
    {
        List<ObjectiveParameters> allParams = new List<ObjectiveParameters>();
        foreach (string objTemplateName in _parametersSets.Keys)
        {
            ObjectiveParameters objParams = GetParametersByName(objTemplateName);
            allParams.Add(objParams);
        }    
        return allParams;
    }

    public void OnGameplayEnd()
    {
        // Clearing the stored parameters makes the next Reset fall back to the default objective.
        Objective = null;
        _lastUsedParameters = null;
    }

}
