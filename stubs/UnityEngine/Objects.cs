// Stand-in for Unity's scene objects (Object, GameObject, Component, Transform, RectTransform):
// a plain object tree with no renderer. World position is the parent's position plus the local
// one; rotation and scale are kept but change no position.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Object, == is not overloaded here, so a destroyed object or component still
    /// compares unequal to null; only the internal destroyed flag shows that it is gone.
    /// </summary>
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Clones the whole GameObject that original belongs to, with its children and components.
        /// Fields of the game's components that point into the copied hierarchy point at the
        /// copy's parts; the clone's behaviours wake up.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = GameObjectOf(original);
            var map = new Dictionary<Object, Object>();
            // The clone keeps the original's name, where Unity appends "(Clone)" to it.
            var copy = source.CloneTree(map);
            copy.transform.parent = null;
            copy.isPrefab = false;
            foreach (var component in map.Values.OfType<Component>())
            {
                Remap(component, map);
            }
            foreach (var behaviour in map.Values.OfType<MonoBehaviour>().ToList())
            {
                PlayerLoop.Add(behaviour);
            }
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = Instantiate(original);
            var transform = GameObjectOf(clone).transform;
            transform.position = position;
            transform.localRotation = rotation;
            return clone;
        }

        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once and calls no OnDestroy, whereas Unity defers it to
            // the end of the frame and calls OnDestroy.
            if (obj == null || obj.destroyed) return;
            if (obj is GameObject)
            {
                var gameObject = (GameObject)obj;
                gameObject.transform.parent = null;
                gameObject.DestroyTree();
            }
            else if (obj is Component)
            {
                var component = (Component)obj;
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        private static GameObject GameObjectOf(Object obj)
        {
            return obj as GameObject ?? ((Component)obj).gameObject;
        }

        internal Object CloneMembers()
        {
            // MemberwiseClone copies every field, private and unserialised ones too, while Unity's
            // Instantiate copies only serialised fields and leaves the others at their initial
            // values.
            return (Object)MemberwiseClone();
        }

        private static void Remap(Component component, Dictionary<Object, Object> map)
        {
            // Only the game's own fields are remapped; the stand-ins' own parts are set by CloneTree.
            for (var type = component.GetType(); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(component);
                    Object mapped;
                    if (value is Object && map.TryGetValue((Object)value, out mapped))
                    {
                        field.SetValue(component, mapped);
                    }
                    else if (value is Array && typeof(Object).IsAssignableFrom(value.GetType().GetElementType()))
                    {
                        var array = (Array)((Array)value).Clone();
                        for (int i = 0; i < array.Length; i++)
                        {
                            var item = array.GetValue(i) as Object;
                            if (item != null && map.TryGetValue(item, out mapped)) array.SetValue(mapped, i);
                        }
                        field.SetValue(component, array);
                    }
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        /// <summary>
        /// Stand-in only: a host marks the objects that its scene keeps as prefab assets. They
        /// take no part in the frame loop; their clones do.
        /// </summary>
        public bool isPrefab;

        public GameObject(string name = "GameObject", params Type[] componentTypes)
        {
            this.name = name;
            transform = componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (var type in componentTypes.Where(x => !typeof(Transform).IsAssignableFrom(x)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool InScene
        {
            get { return !destroyed && !isPrefab && (transform.parent == null || transform.parent.gameObject.InScene); }
        }

        public void SetActive(bool value)
        {
            // Only the flag changes; unlike Unity, no OnEnable or OnDisable is called.
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour) PlayerLoop.Add((MonoBehaviour)component);
            return component;
        }

        /// <summary>
        /// Calls the named method, public or not, on every behaviour of this object that has one.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // A behaviour without the method is skipped silently, where Unity by default logs an
            // error when no receiver is found.
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                PlayerLoop.Call(behaviour, methodName);
            }
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = (GameObject)CloneMembers();
            map[this] = copy;
            copy.components = new List<Component>();
            foreach (var component in components)
            {
                var componentCopy = (Component)component.CloneMembers();
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
                map[component] = componentCopy;
            }
            copy.transform = (Transform)map[transform];
            copy.transform.children = new List<Transform>();
            foreach (var child in transform.children)
            {
                var childCopy = child.gameObject.CloneTree(map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        internal void DestroyTree()
        {
            destroyed = true;
            foreach (var component in components) component.destroyed = true;
            foreach (var child in transform.children) child.gameObject.DestroyTree();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// Keeps the world position, as Unity does by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            var worldPosition = position;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            position = worldPosition;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string childName)
        {
            // Matches one direct child by its exact name; Unity's Find also takes a path such as
            // "a/b", which finds nothing here.
            return children.Find(x => x.name == childName);
        }

        public Transform FindChild(string childName)
        {
            return Find(childName);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }
}
