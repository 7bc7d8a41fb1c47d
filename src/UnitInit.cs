/*
 * Builds a unit in two steps. Init creates role, sound and mind, then a human or heli body chosen
 * by the visual type; Place, called afterwards, puts the unit on a spawn node. Humans get
 * navigation and animation events, while helis start hidden and become visible at Place after
 * their mind is sent to the node. A visual type other than HUMAN or HELI leaves _body null.
 */
using UnityEngine;
using System;

public partial class Unit
{
    //----------------------------------------------------
    public void Init(UnitProp prop, ScriptSequence sequence)
    {
        _prop = prop;
        _sequence = sequence;
        _guid = TinyGUID.Get();

        _role = new UnitRole();
        _role.Init(this);

        _sound = new UnitSound();
        _sound.Init(this);

        _mind = new UnitMind();
        _mind.Init(this, _prop.MindType, _sequence);

        switch (prop.Visual.Type)
        {
            case VisualCharacter.VCType.HUMAN: InitHuman(); break;
            case VisualCharacter.VCType.HELI: InitHeli(); break;
        }
    }

    //----------------------------------------------------
    public void InitHuman()
    {
        _body = new UnitBodyHuman();
        // The second argument is false only for Dummy minds here; helis always pass false.
        _body.Init(this, _prop.MindType != UnitMindType.Dummy);
        // Must follow body Init, because the events are added to clips fetched from the human
        // body.
        InitAnimationEvents();
    }

    //----------------------------------------------------
    public void InitHeli()
    {
        _body = new UnitBodyHeli();
        _body.Init(this, false);
        _body.SetVisible(false);
    }

    //----------------------------------------------------
    public void Place(NavigationNode spawnNode, bool isStealthWave)
    {
        switch (_prop.Visual.Type)
        {
            case VisualCharacter.VCType.HUMAN: PlaceHuman(spawnNode, isStealthWave); break;
            case VisualCharacter.VCType.HELI: PlaceHeli(spawnNode); break;
        }
    }

    //----------------------------------------------------
    public void PlaceHuman(NavigationNode spawnNode, bool isStealthWave)
    {
        _navi = new UnitNavi();
        // Only human units get navigation; heli units keep _navi null, and UpdateImpl and
        // RemoveOccupation check for that.
        _navi.Init(this, spawnNode);
        _wasBornInStealthWave = isStealthWave;
        spawnNode.RegisterSpawnUnit();
    }

    //----------------------------------------------------
    public void PlaceHeli(NavigationNode spawnNode)
    {
        // A heli has no navigation, so the spawn node is handed to its mind as a destination.
        _mind.OnDestinationSelected(spawnNode);
        _body.SetVisible(true);
    }

    //----------------------------------------------------
    public void CacheTextures()
    {
        // Requires Init to have created a body.
        _body.CacheTextures();
    }
}
