/*
 * Plain stand-in for the Unity engine's components. Transforms keep local values only, with no
 * world-space maths; renderers, colliders and animators keep what is set on them so a host can
 * show it.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        private List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles;

        /// <summary>
        /// With no world space here, this is the local position.
        /// </summary>
        public Vector3 position
        {
            get { return localPosition; }
            set { localPosition = value; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        /// <summary>
        /// worldPositionStays is ignored here, so local values never change when an object is
        /// reparented. Unity, given true, adjusts them to keep the world position.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            if (parentTransform == null)
            {
                GameObject.roots.Remove(gameObject);
            }
            else
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = parent;
            if (parent == null)
            {
                GameObject.roots.Add(gameObject);
            }
            else
            {
                parent.children.Add(this);
            }
        }

        /// <summary>
        /// Follows a path of child names, inactive children included; null when one is absent.
        /// </summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string name in path.Split('/'))
            {
                current = current.children.Find(child => child.gameObject.name == name);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        internal override Component Clone()
        {
            Transform copy = (Transform)base.Clone();
            copy.children = new List<Transform>();
            copy.parentTransform = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public float speed = 1;

        /// <summary>
        /// Host: the state last played.
        /// </summary>
        public string currentState { get; private set; }

        /// <summary>
        /// Here only the name is stored for the host to print, and nothing is animated, whereas
        /// Unity actually plays the state.
        /// </summary>
        public void Play(string stateName)
        {
            currentState = stateName;
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(name, out value) && value;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Renderer : Behaviour
    {
    }

    public class Collider : Behaviour
    {
    }
}
