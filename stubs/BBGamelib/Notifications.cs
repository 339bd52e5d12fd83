// Stand-in for BBGamelib (not the real engine): the notification center, synchronous and safe to change while it dispatches.
using System;
using System.Collections.Generic;

namespace BBGamelib {
public class NSNotificationCenter {
	private class Registration {
		public object observer;
		public Action<NSNotification> selector;
		public string name;
		public object sender;
		public bool removed;
	}

	private static readonly NSNotificationCenter _default = new NSNotificationCenter();

	public static NSNotificationCenter defaultCenter {
		get { return _default; }
	}

	private List<Registration> _registrations = new List<Registration>();

	public void addObserver(object observer, Action<NSNotification> selector, string name, object sender = null) {
		Registration r = new Registration();
		r.observer = observer;
		r.selector = selector;
		r.name = name;
		r.sender = sender;
		_registrations.Add(r);
	}

	public void removeObserver(object observer) {
		for (int i = _registrations.Count - 1; i >= 0; i--) {
			Registration r = _registrations[i];
			if (ReferenceEquals(r.observer, observer)) {
				r.removed = true;
				_registrations.RemoveAt(i);
			}
		}
	}

	public void postNotification(string name, object sender) {
		postNotification(name, sender, null);
	}

	public void postNotification(string name, object sender, NSDictionary userInfo) {
		NSNotification notification = new NSNotification(name, sender, userInfo);
		Registration[] snapshot = _registrations.ToArray();
		foreach (Registration r in snapshot) {
			if (r.removed || r.name != name)
				continue;
			if (r.sender != null && !ReferenceEquals(r.sender, sender))
				continue;
			r.selector(notification);
		}
	}
}

public class NSNotification {
	public string name { get; private set; }
	public object @object { get; private set; }
	public NSDictionary userInfo { get; private set; }

	public NSNotification(string name, object sender, NSDictionary userInfo) {
		this.name = name;
		@object = sender;
		this.userInfo = userInfo;
	}
}

public class NSDictionary {
	private Dictionary<string, object> _entries = new Dictionary<string, object>();

	public static NSDictionary DictionaryWithObjectsAndKeys(params object[] valueKeyPairs) {
		NSDictionary dict = new NSDictionary();
		for (int i = 0; i + 1 < valueKeyPairs.Length; i += 2)
			dict._entries[(string)valueKeyPairs[i + 1]] = valueKeyPairs[i];
		return dict;
	}

	public object this[string key] {
		get {
			object value;
			_entries.TryGetValue(key, out value);
			return value;
		}
	}

	public T objectForKey<T>(string key) {
		object value;
		if (_entries.TryGetValue(key, out value) && value is T)
			return (T)value;
		return default(T);
	}
}

}
