using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ContractKillerHost
{
    // The scenes' root objects, as the scene files would hold them: an object name and the game's components on it.
    public static class Scenes
    {
        public class Root
        {
            public string Name;
            public string[] Components;
            public string Tag;
            public Root[] Children = new Root[0];
            public Action<GameObject> Fields;

            public Root(string name, params string[] components)
            {
                Name = name;
                Components = components;
            }
        }

        public static readonly List<KeyValuePair<string, Root[]>> Table = new List<KeyValuePair<string, Root[]>>
        {
            Scene("Boot",
                new Root("BootPopup", "Popup")
                {
                    Children = new[]
                    {
                        new Root("Shadow"),
                        new Root("TitleText", "SpriteText"),
                        new Root("CustomText", "SpriteText"),
                        new Root("OKButton", "UIButton", "CompositeButton") { Children = new[] { new Root("Caption", "SpriteText") } },
                        new Root("CloseButton", "UIButton"),
                    }
                },
                new Root("Boot", "Boot", "BootDevice")),
            Scene("GUI",
                new Root("GUI_Camera", "Camera") { Tag = "MainCamera" },
                new Root("GUI_Manager", "GUIManager"),
                new Root("Music", "Music", "MusicManager")
                {
                    Fields = music => music.GetComponent<Music>().SourceClips = new[] { Clip("Assets/Sounds/Music/menu_theme") }
                },
                new Root("SafeHouseScene", "SafeHouseScene"),
                new Root("ArrowController")),
            Scene("TutorialSequence",
                new Root("TutorialSequence", "TutorialSequence")),
            Scene("PostGameplayEvents",
                new Root("Main Camera", "Camera", "Music", "PostGameplayEvents")
                {
                    Tag = "MainCamera",
                    Fields = camera => camera.GetComponent<Music>().SourceClips = new[] { Clip("Assets/Sounds/Music/menu_theme") }
                }),
            Scene("TutorialStore",
                new Root("GUI_Camera", "Camera") { Tag = "MainCamera" },
                new Root("GUI_Manager", "GUIManager"),
                new Root("Music", "Music", "MusicManager")
                {
                    Fields = music => music.GetComponent<Music>().SourceClips = new[] { Clip("Assets/Sounds/Music/menu_theme") }
                },
                new Root("ArrowController")),
            Scene("Skype",
                new Root("Skype_Camera", "Camera"),
                new Root("Fader", "MeshRenderer", "HUD_Fader"),
                new Root("Subs Label", "SpriteText"),
                new Root("Skype", "AudioSource", "Skype")),
            Scene("SkypeMovieScene",
                new Root("SkypeMovie", "SkypeMovie")),
            Scene("SkypeSinglePictureScene",
                new Root("SkypeSinglePicture", "SkypeSinglePicture")),
            Scene("SkypeSlideShowScene",
                new Root("LiveReport"),
                new Root("SkypeSlideShow", "MeshRenderer", "SimpleSprite", "SkypeSlideShow")),
            Scene("SkypeDialogScene",
                new Root("SkypeDialogExample", "SkypeDialogExample")),
            Scene("HUD",
                new Root("HUD")
                {
                    Fields = holder =>
                    {
                        GameObject Prefab(string name) => (GameObject)Resources.Placeholder(name, typeof(GameObject));
                        GameObject hud = (GameObject)UnityEngine.Object.Instantiate(Resources.Placeholder("HUD_Camera", typeof(GameObject)));
                        hud.name = "HUD_Camera";
                        hud.transform.parent = holder.transform;
                        Transform sectors = hud.transform.Find("TimerPanel/Sectors");
                        for (int i = 0; i < 12; i++)
                        {
                            new GameObject("Sector" + i).transform.parent = sectors;
                        }
                        hud.transform.Find("TimerPanel").GetComponent<HUD_MissionTime>().AlertSound = Clip("Assets/Sounds/HUD/timer_alert");
                        HUD_HitDirection hitDirection = hud.transform.Find("HitDirection").GetComponent<HUD_HitDirection>();
                        hitDirection.Arrow = hud.transform.Find("HitDirection/Arrow").GetComponent<PackedSprite>();
                        hitDirection.Blood = hud.transform.Find("HitDirection/Blood").GetComponent<PackedSprite>();
                        foreach (string part in new[] { "MeleeKillMarker", "MeleeKillButton", "MeleeKillSkullIcon" })
                        {
                            hud.transform.Find("MeleeKill/" + part);
                        }
                        hud.transform.Find("MeleeKill").gameObject.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[66], uv = new Vector2[66] };
                        hud.transform.Find("MeleeKill").GetComponent<HUD_MeleeKill>();
                        HUD_UnitTags tags = hud.transform.Find("UnitTags").GetComponent<HUD_UnitTags>();
                        tags.ScaredPrefab = Prefab("ScaredTag");
                        tags.LastUnitPrefab = Prefab("LastUnitTag");
                        tags.SymbolPrefab = Prefab("SymbolTag");
                        foreach (string part in new[] { "Bar", "Panel" })
                        {
                            tags.SymbolPrefab.transform.Find("HealthBar/" + part).GetComponent<PackedSprite>().SetSize(64f, 8f);
                            hud.transform.Find("MissionObjectTags/EnemyHealthBar/" + part).GetComponent<PackedSprite>().SetSize(64f, 8f);
                        }
                        hud.transform.Find("MissionObjectTags/EnemyHealthBar").gameObject.AddComponent<HUD_EnemyHealthBar>();
                        GameObject xpTag = new GameObject("XPSymbolTag", typeof(AutoTag));
                        new GameObject("Text", typeof(SpriteText)).transform.parent = xpTag.transform;
                        xpTag.transform.parent = holder.transform;
                        xpTag.SetActive(false);
                        tags.XPSymbolPrefab = xpTag;
                        foreach (System.Xml.XmlNode weapon in Utils.LoadXMLConfigFromAssetBundleAsXML("Weapons").SelectNodes("//weapon[@model]"))
                        {
                            Animation animation = ((GameObject)Zenmetor.AssetBundles.AssetBundles.Load(weapon.Attributes["model"].Value)).animation;
                            foreach (string clip in new[] { "draw", "idle", "reload", "shoot", "zoom_shoot", "zoom_in", "zoom_out", "zoom_idle" })
                            {
                                AnimationClip animationClip = new AnimationClip { name = clip, wrapMode = clip.EndsWith("idle") ? WrapMode.Loop : WrapMode.Once };
                                if (clip == "zoom_in" || clip == "zoom_out")
                                {
                                    animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", AnimationCurve.Linear(0f, 0f, 0.25f, -0.05f));
                                }
                                animation.AddClip(animationClip, clip);
                            }
                        }
                        hud.transform.Find("MissionObjectTags").GetComponent<HUD_MissionObjects>().MissionTagPrefab = Prefab("MissionTag");
                        hud.transform.Find("PlantBombButton").gameObject.SetActive(false);
                        hud.transform.Find("DefuseButton").gameObject.SetActive(false);
                        hud.transform.Find("HealthBar").GetComponent<PackedSprite>().SetSize(128f, 16f);
                        hud.transform.Find("ArmorBar").GetComponent<PackedSprite>().SetSize(128f, 8f);
                        hud.AddComponent<Camera>();
                        hud.AddComponent<UIManager>();
                        hud.AddComponent<HUD_GestureRecognizer>();
                        HUD_ThrowAttack attack = hud.AddComponent<HUD_ThrowAttack>();
                        attack._knifeKillButton = Prefab("KnifeKillButton");
                        attack._grenadeKillButton = Prefab("GrenadeKillButton");
                        hud.transform.Find("Phone");
                        HUD_Controls controls = hud.AddComponent<HUD_Controls>();
                        controls.ButtonPressSound = Clip("Assets/Sounds/HUD/button_press");
                        controls.CoverButtonSound = Clip("Assets/Sounds/HUD/cover_button");
                        controls.FireButtonReleasedSound = Clip("Assets/Sounds/HUD/fire_button_released");
                        controls.MoveToCoverSound = Clip("Assets/Sounds/HUD/move_to_cover");
                        controls.OnBuySound = Clip("Assets/Sounds/HUD/buy");
                        controls.OnUseMedkitSound = Clip("Assets/Sounds/HUD/use_medkit");
                        controls.OnMeleeWeaponDestroyedSounds = new[] { Clip("Assets/Sounds/HUD/melee_weapon_destroyed") };
                        controls.OnArmorDestroyedSounds = new[] { Clip("Assets/Sounds/HUD/armor_destroyed") };
                    }
                }),
            Scene("Chinatown", Location("chinatown", Tutorial2(Zone(1)), Zone(2), Zone(3, true)).Concat(new[] { new Root("TutorialHittingCutScene") }).ToArray()),
            Scene("Docks", Location("docks", Zone(1), Zone(2), Zone(3, true))),
            Scene("Compound", Location("compound", Zone(1), Zone(2, true))),
        };

        // A location scene: World, the player points' controller, the GlobalForward marker, the ground, the skybox camera and the zones "ZoneNN".
        static Root[] Location(string location, params Root[] zones)
        {
            List<Root> roots = new List<Root>
            {
                new Root("World", "World")
                {
                    Fields = world =>
                    {
                        World component = world.GetComponent<World>();
                        component.AmbientSoundClip = Clip("Assets/Sounds/Locations/" + location + "_ambient");
                        component.PeaceTimeSoundClip = Clip("Assets/Sounds/Music/" + location + "_peace");
                        component.WarTimeSoundClip = Clip("Assets/Sounds/Music/" + location + "_war");
                        ((GameObject)Resources.Load("Camera/MainCamera")).tag = "MainCamera";
                        Transform player = ((GameObject)Resources.Load("PlayerController")).transform;
                        foreach (string camera in new[] { "1stPersonCamera", "3rdPersonCamera", "SeatLeftCamera", "SeatRightCamera", "SeatCenterCamera", "StandLeftCamera", "StandRightCamera" })
                        {
                            Transform cameraTransform = player.Find("CameraContainer/" + camera);
                            cameraTransform.GetComponent<Camera>();
                            if (camera != "1stPersonCamera")
                            {
                                bool run = camera == "3rdPersonCamera";
                                cameraTransform.localPosition = new Vector3(camera.Contains("Right") ? -0.5f : 0.5f, 1.5f, run ? -1.5f : 1.5f);
                                cameraTransform.localRotation = Quaternion.Euler(0f, run ? 0f : 180f, 0f);
                            }
                        }
                        ((GameObject)Zenmetor.AssetBundles.AssetBundles.Load("Assets/Characters/Player/Player.fbx")).transform.Find("Bip01 Head").localPosition = new Vector3(0f, 1.6f, 0f);
                        Missile rocket = ((GameObject)Zenmetor.AssetBundles.AssetBundles.Load("Assets/Characters/Weapons/Rocket/Rocket.prefab")).GetComponent<Missile>();
                        rocket.Speed = 15f;
                        rocket.ExplosiveObject = (GameObject)Resources.Load("Particles/Explosion_big");
                        Animation enemy = ((GameObject)Zenmetor.AssetBundles.AssetBundles.Load("Assets/Characters/Enemies/Animations/Enemy.fbx")).GetComponent<Animation>();
                        foreach (string clip in new[] { "grenade_stand", "grenade_sit" })
                        {
                            enemy.AddClip(new AnimationClip { name = clip }, clip);
                        }
                    }
                },
                new Root("PlayerPointsController", "PlayerPointsController"),
                new Root("GlobalForward") { Tag = "GlobalForward" },
                new Root("Ground", "BoxCollider")
                {
                    Fields = ground =>
                    {
                        ground.layer = LayerMask.NameToLayer("Location");
                        BoxCollider box = ground.GetComponent<BoxCollider>();
                        box.size = new Vector3(500f, 2f, 500f);
                        box.center = new Vector3(0f, -1f, 0f);
                    }
                },
                new Root("Skybox") { Children = new[] { new Root("SkyboxCamera", "Camera", "SkyboxCamera") } },
            };
            roots.AddRange(zones);
            return roots.ToArray();
        }

        // A zone: enemy fire nodes on fronts 1-4 (left ones behind cover, right ones open) and the exit, two spawn sets (their stealth guards face the exit, backs to the player's way in) and the shared scripted set, player points on fronts 1-3
        // (spawn, covers and the objective points: Bomb, Cover, Defuse, Final, FinalGhost), or a single sniper point.
        static Root Zone(int number, bool sniper = false)
        {
            NavigationNode.NodeType fire = NavigationNode.NodeType.Fire, spawn = NavigationNode.NodeType.Spawn;
            Root[] points = sniper
                ? new[] { Point("SniperPoint", PlayerPoint.EType.Spawn, 1, 0, 0) }
                : new[]
                {
                    Point("PlayerSpawn", PlayerPoint.EType.Spawn, 1, 0, 0),
                    Point("Cover_1a", PlayerPoint.EType.Attack, 1, -3, 7),
                    Point("Cover_1b", PlayerPoint.EType.Attack, 1, 3, 7),
                    Point("Bomb_2", PlayerPoint.EType.Attack, 2, -3, 17, PlayerPoint.EObjectiveType.Bomb),
                    Point("Defuse_2", PlayerPoint.EType.Attack, 2, 3, 17, PlayerPoint.EObjectiveType.Defuse),
                    Point("Detonate_3", PlayerPoint.EType.Attack, 3, -3, 27, PlayerPoint.EObjectiveType.Cover),
                    Point("Final_3", PlayerPoint.EType.Attack, 3, 3, 27, PlayerPoint.EObjectiveType.Final),
                    Point("Ghost_3", PlayerPoint.EType.Attack, 3, 0, 30, PlayerPoint.EObjectiveType.FinalGhost),
                };
            return new Root(string.Format("Zone{0:D2}", number), "GameZone")
            {
                Children = new[]
                {
                    new Root("FirePoints", "NavigationPath")
                    {
                        Children = new[]
                        {
                            Node("Fire_1a", fire, 1, -4, 12, intro: true), Node("Fire_1b", fire, 1, 4, 12),
                            Node("Fire_2a", fire, 2, -7, 22), Node("Fire_2b", fire, 2, 7, 22),
                            Node("Fire_3a", fire, 3, -4, 32), Node("Fire_3b", fire, 3, 4, 32),
                            Node("Fire_4a", fire, 4, -7, 42), Node("Fire_4b", fire, 4, 7, 42),
                            Node("Exit", NavigationNode.NodeType.Exit, 4, 0, 55),
                        }.Concat(sniper ? new Root[0] : new[]
                        {
                            Node("Sniper_4", spawn, 4, 0, 62, sniper: true),
                            Node("SniperFire_4a", fire, 4, -6, 58, sniper: true), Node("SniperFire_4b", fire, 4, 6, 58, sniper: true),
                        }).ToArray()
                    },
                    new Root("Sets")
                    {
                        Children = new[]
                        {
                            new Root("Set01", "NavigationPath")
                            {
                                Children = new[]
                                {
                                    Node("Stealth_2", spawn, 2, -6, 24, stealth: true, yaw: 0f), Node("Stealth_3", spawn, 3, 6, 34, stealth: true, yaw: 0f),
                                    Node("Stealth_2b", spawn, 2, 6, 26, stealth: true, yaw: 0f), Node("Stealth_3b", spawn, 3, -6, 36, stealth: true, yaw: 0f),
                                    Node("Stealth_4", spawn, 4, 0, 44, stealth: true, yaw: 0f),
                                    Node("Target_3", spawn, 3, 0, 36, stealth: true, assassinate: true),
                                    Node("Target_3b", spawn, 3, -3, 38, stealth: true, assassinate: true), Node("Target_3c", spawn, 3, 3, 38, stealth: true, assassinate: true),
                                    Node("Attack_4a", spawn, 4, -8, 50), Node("Attack_4b", spawn, 4, 8, 50),
                                }
                            },
                            new Root("Set02", "NavigationPath")
                            {
                                Children = new[]
                                {
                                    Node("Stealth_2", spawn, 2, 6, 24, stealth: true, yaw: 0f), Node("Stealth_3", spawn, 3, -6, 34, stealth: true, yaw: 0f),
                                    Node("Stealth_2b", spawn, 2, -6, 26, stealth: true, yaw: 0f), Node("Stealth_3b", spawn, 3, 6, 36, stealth: true, yaw: 0f),
                                    Node("Stealth_4", spawn, 4, 0, 46, stealth: true, yaw: 0f),
                                    Node("Target_3", spawn, 3, 0, 38, stealth: true, assassinate: true),
                                    Node("Target_3b", spawn, 3, -3, 40, stealth: true, assassinate: true), Node("Target_3c", spawn, 3, 3, 40, stealth: true, assassinate: true),
                                    Node("Attack_4a", spawn, 4, -6, 52), Node("Attack_4b", spawn, 4, 6, 52),
                                }
                            },
                            new Root("Shared", "NavigationPath") { Children = new[] { Node("Script_4", spawn, 4, 0, 50) } },
                        }
                    },
                    new Root("HeliBossPoints")
                    {
                        Children = new[]
                        {
                            Node("HeliSpawn", spawn, 4, 0, 70, y: 15), Node("Heli_1", NavigationNode.NodeType.Walk, 3, -8, 30, y: 12),
                            Node("Heli_2", NavigationNode.NodeType.Walk, 3, 8, 30, y: 12), Node("Heli_3", NavigationNode.NodeType.Walk, 4, 0, 40, y: 14),
                        }
                    },
                    new Root("BombTarget"),
                    new Root("BombExplosionPosition"),
                    new Root("PlayerPoints", "PlayerPointsTags")
                    {
                        Children = points,
                        Fields = holder =>
                        {
                            GameObject tag = (GameObject)Resources.Placeholder("PlayerPointTag", typeof(GameObject));
                            foreach (string part in new[] { "Circle", "Arrow", "ArrowDanger", "Blocked" })
                            {
                                tag.transform.Find(part).GetComponent<MeshRenderer>();
                            }
                            holder.GetComponent<PlayerPointsTags>().TagObjectPrefab = tag;
                            PlayerPoint[] all = holder.GetComponentsInChildren<PlayerPoint>();
                            foreach (PlayerPoint a in all)
                            {
                                foreach (PlayerPoint b in all)
                                {
                                    if (a != b && a.Type != PlayerPoint.EType.Spawn && b.Type != PlayerPoint.EType.Spawn && Mathf.Abs(a.Front - b.Front) <= 1)
                                    {
                                        a.AddLinkedPoint(b);
                                    }
                                }
                            }
                            if (all.Length > 1)
                            {
                                all[0].AddLinkedPoint(all[1]);
                                all[0].AddLinkedPoint(all[2]);
                                PlayerPoint bomb = holder.transform.Find("Bomb_2").GetComponent<PlayerPoint>();
                                bomb.ExplosionScenePath = "Assets/Locations/Prefabs/BombExplosion.prefab";
                                bomb.ExplosionTime = 1f;
                                bomb.DestroyingSceneObject = holder.transform.parent.Find("BombTarget").gameObject;
                                bomb.ExplosionPosition = holder.transform.parent.Find("BombExplosionPosition").gameObject;
                                GameObject explosion = (GameObject)Zenmetor.AssetBundles.AssetBundles.Load(bomb.ExplosionScenePath);
                                explosion.transform.Find("target");
                                explosion.transform.Find("Camera01");
                                explosion.GetComponent<Animation>().clip = explosion.animation.clip ?? new AnimationClip { name = "Explosion" };
                            }
                        }
                    },
                },
                Fields = zone =>
                {
                    zone.GetComponent<GameZone>().VisibleObjects = new List<GameObject>();
                    NavigationNode[] nodes = zone.GetComponentsInChildren<NavigationNode>();
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        for (int j = 0; j < nodes.Length; j++)
                        {
                            NavigationNode a = nodes[i], b = nodes[j];
                            if (a == b || Mathf.Abs(a.Front - b.Front) > 1 || a.Sniper != b.Sniper)
                            {
                                continue;
                            }
                            if (a.transform.parent == b.transform.parent && i < j)
                            {
                                a.AddLinkedNode(b);
                            }
                            else if (a.transform.parent.name != "FirePoints" && b.transform.parent.name == "FirePoints")
                            {
                                a.m_linkedNodes.Add(b);
                            }
                        }
                    }
                }
            };
        }

        // Tutorial 2's spots in its zone. Its script's nodes (kept for scripted missions only): two guards beyond 25 m (sight) of the others, two in
        // knife range of the spawn and out of each other's sight, the melee target 2.5 m ahead of Cover_1b with its back to the player; the escape point on front 4.
        static Root Tutorial2(Root zone)
        {
            Root Child(Root parent, string name) => Array.Find(parent.Children, child => child.Name == name);
            Root shared = Child(Child(zone, "Sets"), "Shared");
            NavigationNode.NodeType spawn = NavigationNode.NodeType.Spawn;
            shared.Children = new List<Root>(shared.Children)
            {
                Node("Guard_1", spawn, 4, -10, 40, stealth: true), Node("Guard_2", spawn, 4, 10, 40, stealth: true),
                Node("Guard_3", spawn, 1, -10, 8, stealth: true), Node("Guard_4", spawn, 1, 10, 8, stealth: true),
                Node("Melee_1", spawn, 1, 3, 9.5f, stealth: true, yaw: 0f),
            }.ToArray();
            Root points = Child(zone, "PlayerPoints");
            points.Children = new List<Root>(points.Children) { Point("z04_PlayerPoint_cover_02_escape", PlayerPoint.EType.Attack, 4, 3, 37) }.ToArray();
            return zone;
        }

        static Root Node(string name, NavigationNode.NodeType type, int front, float x, float z, bool stealth = false, bool assassinate = false, bool intro = false, float yaw = 180f, bool sniper = false, float y = 0f)
        {
            return new Root(name, "NavigationNode")
            {
                Fields = go =>
                {
                    go.transform.position = new Vector3(x, y, z);
                    go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
                    NavigationNode node = go.GetComponent<NavigationNode>();
                    node.m_nodeType = type;
                    node.Front = front;
                    node.Stealth = stealth;
                    node.AssasinateSpawn = assassinate;
                    node.UseAsMissionIntro = intro;
                    node.Sniper = sniper;
                    node.m_nodeCoverType = type == NavigationNode.NodeType.Fire && x < 0 ? NavigationNode.NodeCoverType.SitLeft : NavigationNode.NodeCoverType.None;
                }
            };
        }

        static Root Point(string name, PlayerPoint.EType type, int front, float x, float z, PlayerPoint.EObjectiveType? objective = null)
        {
            return new Root(name, "PlayerPoint")
            {
                Children = new[] { new Root("Camera", "Camera", "CameraBehaviour")
                {
                    Fields = camera =>
                    {
                        camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
                        camera.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                    }
                } },
                Fields = go =>
                {
                    go.transform.position = new Vector3(x, 0f, z);
                    go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                    PlayerPoint point = go.GetComponent<PlayerPoint>();
                    point.Type = type;
                    point.Front = front;
                    point.IsObjective = objective.HasValue;
                    point.ObjectiveType = objective ?? PlayerPoint.EObjectiveType.Cover;
                    point.CoverType = x < 0 ? PlayerPoint.ECoverType.Sitting_left : PlayerPoint.ECoverType.Sitting_right;
                }
            };
        }

        static AudioClip Clip(string path)
        {
            return (AudioClip)Resources.Placeholder(path, typeof(AudioClip));
        }

        static KeyValuePair<string, Root[]> Scene(string name, params Root[] roots)
        {
            return new KeyValuePair<string, Root[]>(name, roots);
        }

        public static void Register()
        {
            Resources.ClipLengths["Assets/Sounds/Weapons/flashbang_tinnitus_rev1_1.wav"] = 3f;
            EngineLoop.ClearScenes();
            foreach (KeyValuePair<string, Root[]> scene in Table)
            {
                Root[] roots = scene.Value;
                EngineLoop.RegisterScene(scene.Key, () => Build(roots));
            }
        }

        static void Build(Root[] roots, Transform parent = null)
        {
            foreach (Root root in roots)
            {
                GameObject gameObject = new GameObject(root.Name);
                gameObject.transform.parent = parent;
                Build(root.Children, gameObject.transform);
                if (root.Tag != null)
                {
                    gameObject.tag = root.Tag;
                }
                foreach (string componentName in root.Components)
                {
                    Type type = FindType(componentName);
                    if (type == null)
                    {
                        Debug.LogError("Host: no component type " + componentName);
                        continue;
                    }
                    gameObject.AddComponent(type);
                }
                if (root.Fields != null)
                {
                    root.Fields(gameObject);
                }
            }
        }

        public static Type FindType(string name)
        {
            Type found = Type.GetType(name + ", ContractKiller") ?? Type.GetType(name + ", Stubs") ?? Type.GetType("UnityEngine." + name + ", Stubs");
            if (found != null)
            {
                return found;
            }
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
