/*
 * Parsed form of one scripted unit sequence from XML: the sequence's name and wave, the unit to
 * spawn with its flags, the spawn node name, and an ordered list of tasks. After all tasks are
 * parsed, they are linked into a chain through their next attribute. Start makes the first task in
 * document order current, and NextTask follows the links, leaving CurrentTask null after a task
 * that has no next. Spawn and target node names are resolved through World.NavNodeManager only
 * when requested, with two special spawn names for random stealth and random attack nodes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Component = UnityEngine.Component;
using Debug = System.Diagnostics.Debug;

public class ScriptSequence
{
    // for xml name
    public string Name;
    
    // for xml wave
    public int Wave;
    
    // for xml unit
    public string UnitTypeName;
    public string UnitName;
    public bool Invulnerable;
    public bool Brave = false;
    
    private readonly List<Task> _tasks = new List<Task>();
    private Task _currentTask;

    private ScriptSequence(XmlNode root)
    {
        XmlAttribute nameAttr = root.Attributes["name"];
        Name = nameAttr != null ? nameAttr.Value : null;
        
        XmlAttribute waveAttr = root.Attributes["wave"];
        // A missing wave attribute gives -1, which ScriptSequenceManager does not count as a wave,
        // since its count starts at 1.
        Wave = (waveAttr != null) ? int.Parse(waveAttr.Value) : -1;
        
        ParseUnit(root["unit"]);
        
        XmlNode spawnNode = root["spawn"];
        SpawnNodeName = XmlHelper.GetStringAttribute(spawnNode, "node");
        
        XmlNodeList tasksNodes = root.SelectNodes("task");
        foreach (XmlNode taskNode in tasksNodes)
        {
            _tasks.Add(Task.FromXmlNode(taskNode));
        }
        
        LinkTasks();
    }

    public int TaskCount {
        get { return _tasks.Count; }
    }
    
    public Task CurrentTask {
        get { return _currentTask; }
    }

    public void Start()
    {
        // Needs at least one task; an empty list throws here.
        _currentTask = _tasks[0];
    }

    public void NextTask()
    {
        // Must be called after Start; at a task with no next, the current task becomes null.
        _currentTask = _currentTask.Next;
    }
    
    public string SpawnNodeName
    {
        get; private set;
    }

    public NavigationNode GetSpawnNode()
    {
        NavigationNode spawn = null;
        // "random stealth" and "random attack" pick spawn nodes from the manager's own selection;
        // any other value is looked up by node name.
        switch(SpawnNodeName)
        {
        case "random stealth":
            spawn = World.NavNodeManager.GetRandomStealthSpawnNodeGround(false);
            break;
        case "random attack":
            spawn = World.NavNodeManager.GetAttackSpawnNodeLoop();
            break;
        default:
            spawn = World.NavNodeManager.NodeByName(SpawnNodeName);
            break;
        }
        
        return spawn;
    }

    public static ScriptSequence FromXmlNode(XmlNode root)
    {
        return new ScriptSequence(root);
    }

    private void ParseUnit(XmlNode unitNode)
    {
        UnitTypeName = XmlHelper.GetStringAttribute(unitNode, "type");

        XmlAttribute nameAttr = unitNode.Attributes["name"];
        UnitName = nameAttr != null ? nameAttr.Value : null;

        XmlAttribute invulnerableAttr = unitNode.Attributes["invulnerable"];
        // Only the exact value "yes" sets the flag; a missing attribute or any other text leaves
        // it false, and the same rule applies to brave.
        Invulnerable = invulnerableAttr != null && invulnerableAttr.Value.Equals("yes");

        XmlAttribute braveAttr = unitNode.Attributes["brave"];
        Brave = (braveAttr != null) && braveAttr.Value.Equals("yes");
    }

    private void LinkTasks()
    {
        if (_tasks.Count <= 0)
            return;
        
        foreach (Task task in _tasks) {
            if (task.NextTaskName == null)
                continue;
            
            // The search skips the task itself. When several tasks share the name, the first in
            // document order wins, and a name with no match makes the [0] index below throw.
            List<Task> nextTask = _tasks.FindAll(t => t != task && t.Name.Equals(task.NextTaskName));
            task.Next = nextTask[0];
        }
    }
    
    public class Task {
        public string Name;
        public string Type;
        public string Target;
        public string Value;
        
        public string NextTaskName;
        public Task Next;

        public static Task FromXmlNode(XmlNode root)
        {
            Task task = new Task();
            task.Name = XmlHelper.GetStringAttribute(root, "name");
            task.Type = XmlHelper.GetStringAttribute(root, "type");
            
            XmlAttribute targetAttr = root.Attributes["target"];
            task.Target = targetAttr != null ? targetAttr.Value : null;
            
            XmlAttribute valueAttr = root.Attributes["value"];
            task.Value = valueAttr != null ? valueAttr.Value : null;
            
            XmlAttribute nextAttr = root.Attributes["next"];
            if (nextAttr != null)
                task.NextTaskName = nextAttr.Value;
            
            return task;
        }

        public NavigationNode GetTargetNode()
        {
            NavigationNode targetNode = null;
            
            // Every target is looked up by node name.
            switch(Target)
            {
            default:
                targetNode = World.NavNodeManager.NodeByName(Target);
                break;
            }
            
            return targetNode;
        }
        
        public float GetRotationAngle(Unit unit)
        {
            float angle = 0f;
            switch(Target)
            {
            case "current node":
                // "current node" measures the unsigned angle (0..180 degrees) between the unit's
                // forward and its node's forward; other targets start from 0.
                Vector3 nodeForward = unit.GetNavi().CurrentNode.transform.forward;
                Vector3 targetForward = unit.transform.forward;
                angle = Vector3.Angle(targetForward, nodeForward);
                break;
            default:
                break;
            }
            
            if (Value != null)
            {
                // Value is an extra angle, parsed with invariant culture and added before
                // AngleController corrects the sum.
                angle += float.Parse(Value, System.Globalization.CultureInfo.InvariantCulture);
                angle = AngleController.CorrectAngle(angle);
            } 
            
            return angle;
        }
    }
}
