using System;
using System.Collections.Generic;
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
                        new Root("OKButton", "UIButton", "CompositeButton"),
                        new Root("CloseButton", "UIButton"),
                    }
                },
                new Root("Boot", "Boot", "BootDevice")),
            Scene("GUI",
                new Root("GUI_Camera", "Camera"),
                new Root("GUI_Manager", "GUIManager"),
                new Root("Music", "Music", "MusicManager")
                {
                    Fields = music => music.GetComponent<Music>().SourceClips = new[] { Clip("Assets/Sounds/Music/menu_theme") }
                },
                new Root("SafeHouseScene", "SafeHouseScene")),
        };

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
