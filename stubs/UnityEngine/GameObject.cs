/*
 * Plain stand-in for the Unity engine's objects: a GameObject holds components and sits in a tree
 * of Transforms. Nothing is drawn. The loaded scene is the list of root objects, which the host
 * fills and clears.
 */
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies a GameObject with its children and their components into a new root object.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)(Object)((GameObject)(Object)original).Copy(null);
        }

        public static void Destroy(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                gameObject.transform.SetParent(null);
                GameObject.roots.Remove(gameObject);
            }
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Host: the root objects of the loaded scene.
        /// </summary>
        public static readonly List<GameObject> roots = new List<GameObject>();

        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            roots.Add(this);
            Attach(new Transform());
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return component as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Host: a RectTransform takes the place of the object's Transform.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            return (T)Attach(new T());
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !activeSelf)
            {
                return;
            }
            foreach (Component component in components)
            {
                if (component is T)
                {
                    found.Add(component as T);
                }
            }
            foreach (Transform child in transform)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        /// <summary>
        /// Finds an active object by a path of names that starts at a root, such as "Canvas/BackButton".
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Split(new[] { '/' }, 2);
            foreach (GameObject root in roots)
            {
                Transform found = root.name != names[0] ? null : names.Length == 1 ? root.transform : root.transform.Find(names[1]);
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the named method, private or public, on each MonoBehaviour of this object.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in components.ToArray())
            {
                MethodInfo method = component is MonoBehaviour ? component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                if (method != null)
                {
                    method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
                }
            }
        }

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name);
            copy.activeSelf = activeSelf;
            copy.components.Clear();
            foreach (Component component in components)
            {
                copy.Attach(component.Clone());
            }
            copy.transform.SetParent(parent);
            foreach (Transform child in transform)
            {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            if (component is Transform)
            {
                components.Remove(transform);
                transform = (Transform)component;
            }
            components.Add(component);
            return component;
        }
    }
}
