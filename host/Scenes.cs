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
        };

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
            }
        }

        public static Type FindType(string name)
        {
            Type found = Type.GetType(name + ", ContractKiller") ?? Type.GetType(name + ", Stubs");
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
