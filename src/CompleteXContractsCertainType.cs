/*
 * Counts completed missions of one objective type since the challenge began, using the total
 * stored at reset as the baseline; the type name comes from the XML specific field.
 */
using System;
using UnityEngine;

public class CompleteXContractsCertainType : Challenge 
{
	public ObjectiveType objectiveType;

	//-------------------------------------------------
    public override int GetProgress()
    {
        return Singleton.Stats.GetCompletedMissionsByType(objectiveType) - InitialValue;
    }

    //-------------------------------------------------
    protected override void SetSpecificData(string data)
    {
        objectiveType = (ObjectiveType)Enum.Parse(typeof(ObjectiveType), data);
    }
}
