// Stand-in for UnityEngine (not the real engine): the object model of GameObjects, components and transforms.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
public class Object {
	string _name;

	public virtual string name {
		get { return _name; }
		set { _name = value; }
	}

	// Nothing is drawn, so destroying only takes a GameObject out of its parent's children.
	public static void Destroy(Object obj) {
		// Unity also calls OnDestroy, destroys the children and components with the object and
		// makes it compare equal to null afterwards; none of that happens here.
		GameObject go = obj as GameObject;
		if (go != null) {
			go.transform.SetParent(null);
		}
	}

	/// <summary>
	/// Does nothing here; in Unity it keeps the object alive across scene loads.
	/// </summary>
	public static void DontDestroyOnLoad(Object target) {
	}
}

public class Component : Object {
	GameObject _gameObject;

	public GameObject gameObject {
		get { return _gameObject; }
	}

	public Transform transform {
		get { return _gameObject == null ? null : _gameObject.transform; }
	}

	public override string name {
		get { return _gameObject == null ? base.name : _gameObject.name; }
		set { if (_gameObject == null) base.name = value; else _gameObject.name = value; }
	}

	public T GetComponent<T>() where T : class {
		return _gameObject == null ? null : _gameObject.GetComponent<T>();
	}

	internal void attach(GameObject gameObject) {
		_gameObject = gameObject;
	}
}

public class Behaviour : Component {
}

public class MonoBehaviour : Behaviour {
}

public class Transform : Component {
	Vector3 _position;
	Vector3 _eulerAngles;
	Transform _parent;
	List<Transform> _children = new List<Transform>();

	public Vector3 position {
		// Stored as given here, so reparenting or moving a parent never changes it; in Unity the
		// position is in world space and combines every parent's transform.
		get { return _position; }
		set { _position = value; }
	}

	public Vector3 eulerAngles {
		get { return _eulerAngles; }
		set { _eulerAngles = value; }
	}

	public Transform parent {
		get { return _parent; }
		set { SetParent(value); }
	}

	internal List<Transform> children {
		get { return _children; }
	}

	public void SetParent(Transform parent) {
		if (_parent != null) {
			_parent._children.Remove(this);
		}
		_parent = parent;
		if (_parent != null) {
			_parent._children.Add(this);
		}
	}
}

public class GameObject : Object {
	Transform _transform;
	List<Component> _components = new List<Component>();

	public GameObject(string name) {
		this.name = name;
		_transform = new Transform();
		_transform.attach(this);
		_components.Add(_transform);
	}

	public Transform transform {
		get { return _transform; }
	}

	// Like Unity, the new component's Awake (of any access) runs before AddComponent returns.
	public T AddComponent<T>() where T : Component {
		T component = (T)Activator.CreateInstance(typeof(T), true);
		component.attach(this);
		_components.Add(component);
		MethodInfo awake = findAwake(typeof(T));
		if (awake != null) {
			try {
				awake.Invoke(component, null);
			} catch (TargetInvocationException e) {
				// An exception from Awake leaves AddComponent here; Unity logs it and still
				// returns the new component.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
		return component;
	}

	public T GetComponent<T>() where T : class {
		foreach (Component c in _components) {
			T t = c as T;
			if (t != null) {
				return t;
			}
		}
		return null;
	}

	public T GetComponentInChildren<T>() where T : class {
		T t = GetComponent<T>();
		if (t != null) {
			return t;
		}
		foreach (Transform child in _transform.children) {
			t = child.gameObject.GetComponentInChildren<T>();
			if (t != null) {
				return t;
			}
		}
		return null;
	}

	static MethodInfo findAwake(Type type) {
		BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type t = type; t != null && t != typeof(Component); t = t.BaseType) {
			MethodInfo m = t.GetMethod("Awake", flags, null, Type.EmptyTypes, null);
			if (m != null) {
				return m;
			}
		}
		return null;
	}
}

public class Sprite : Object {
	Rect _textureRect;

	internal Sprite(Rect textureRect) {
		_textureRect = textureRect;
	}

	public Rect textureRect {
		get { return _textureRect; }
	}
}

public class PolygonCollider2D : Behaviour {
	List<Vector2[]> _paths = new List<Vector2[]>();

	public int pathCount {
		get { return _paths.Count; }
	}

	public Vector2[] GetPath(int index) {
		return (Vector2[])_paths[index].Clone();
	}

	internal void addPath(Vector2[] path) {
		_paths.Add(path);
	}
}

public class Camera : Behaviour {
	static Camera _main;

	Color _backgroundColor = Color.black;

	public static Camera main {
		get {
			// Made on first use here; Unity returns the first enabled camera tagged MainCamera, or
			// null when the scene has none.
			if (_main == null) {
				_main = new GameObject("Main Camera").AddComponent<Camera>();
			}
			return _main;
		}
	}

	public Color backgroundColor {
		get { return _backgroundColor; }
		set { _backgroundColor = value; }
	}
}

public static class Application {
	static string _persistentDataPath = "save";

	public static bool isPlaying {
		get { return true; }
	}

	// The host sets this to the save folder.
	public static string persistentDataPath {
		get { return _persistentDataPath; }
		set { _persistentDataPath = value; }
	}
}

[AttributeUsage(AttributeTargets.Class)]
public class ExecuteInEditMode : Attribute {
}

[AttributeUsage(AttributeTargets.Class)]
public class AddComponentMenu : Attribute {
	string _menuName;

	public AddComponentMenu(string menuName) {
		_menuName = menuName;
	}
}
}
