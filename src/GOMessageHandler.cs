/*
 * Builds, changes and removes scene GameObjects from events whose data is a dictionary payload,
 * and sets component fields and properties from that payload by reflection. Start makes the first
 * instance the singleton and subscribes the four coroutine handlers to EventManager. Each handler
 * may first buffer the event while processEvents is false, then may hold it under an
 * "actionDependency" until ActionResponse names that id, then waits an optional delay, and only
 * then acts on the object named by "id". Component data flows ProcessComponents →
 * ApplyComponentDictionary → GetMemberInfo → SetMemberValue → GetObjectValue. Any string that
 * cannot be assigned directly is resolved later as a scene object or a loaded resource, and
 * activeProcessCount counts that pending work.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class GOMessageHandler : MonoBehaviour
{

	/// <summary>
	/// Start subscribes to these event names, so a FeralEvent raised under one of them reaches the
	/// matching Go* coroutine.
	/// </summary>
	public static FeralEvent EVENT_GO_ADD = new FeralEvent("goadd","cast");
	public static FeralEvent EVENT_GO_MODIFY = new FeralEvent("gomodify","cast");
	public static FeralEvent EVENT_GO_REMOVE = new FeralEvent("goremove","cast");
	public static FeralEvent EVENT_GO_MULTIPLE = new FeralEvent("gomulti","cast");
	
	/// <summary>
	/// Set by the first handler to run Start; any later handler logs an error and subscribes to
	/// nothing.
	/// </summary>
	public static GOMessageHandler instance = null;
	
	/// <summary>
	/// Goes up while components are being applied or a resource is loading for a member, and down
	/// when that work ends; HasActiveProcesses and GetActiveProcessCount report it.
	/// </summary>
	private int activeProcessCount = 0;
	
	/// <summary>
	/// While false, UpdateQueue stores incoming events in eventQueue, and Update replays them on
	/// the first frame it sees true.
	/// </summary>
	public bool processEvents = true;
	
	/// <summary>
	/// Selects the handler that DistributeEvent starts when a stored or held event is replayed.
	/// </summary>
	public enum ActionEventType
	{
		Add,
		Modify,
		Remove,
		Multi
	}
	
	/// <summary>
	/// An event held back until ActionResponse is called with the id in dependency; data is the
	/// payload with the "actionDependency" key taken out.
	/// </summary>
	public class ActionDependency
	{
		public ActionEventType type;
		public string dependency;
		public Dictionary<object,object> data;
	}
	
	/// <summary>
	/// An event stored while processEvents was false, along with the handler it was meant for.
	/// </summary>
	public class QueuedEvent
	{
		public ActionEventType type;
		public FeralEvent ev;
	}
	
	/// <summary>
	/// Filled by ProcessActionResponse and emptied per dependency id by ActionResponse.
	/// </summary>
	private List<ActionDependency> actionResponseQueue = new List<ActionDependency>();

	private List<QueuedEvent> eventQueue = new List<QueuedEvent>();
	
	/// <summary>
	/// Maps a resolved type path joined to a member name onto the member GetMemberInfo found for
	/// it; only successful lookups are stored.
	/// </summary>
	private Dictionary<string, MemberInfo> memberCache = new Dictionary<string, MemberInfo>();
	
	// Use this for initialization
	void Start ()
	{
		// A second handler stops here, so only the singleton ever receives these events.
		if (instance != null)
		{
			GADebug.Error("Adding another GOMessageHandler to the scene!");
			return;
		}
		instance = this;
		EventManager.instance.AddListener(GoAdd, GOMessageHandler.EVENT_GO_ADD.Name());	
		EventManager.instance.AddListener(GoModify, GOMessageHandler.EVENT_GO_MODIFY.Name());
		EventManager.instance.AddListener(GoRemove, GOMessageHandler.EVENT_GO_REMOVE.Name());
		EventManager.instance.AddListener(GoMulti, GOMessageHandler.EVENT_GO_MULTIPLE.Name());
	}
	
	IEnumerator GoAdd (IEvent ievent)
	{
		FeralEvent fevent = ievent as FeralEvent;
		// While events are paused, the event is stored for Update to replay and nothing else
		// happens now.
		if (UpdateQueue(ActionEventType.Add, fevent))
		{
			yield break;
		}
		Dictionary<object, object> data = fevent.data;
		if (data == null)
		{
			GADebug.Error("Received GoAdd event without any data!");
		}
		
		LogDictionary(data);
		
		// A payload that names an action dependency is held and handled again after
		// ActionResponse; the delay and creation wait until then.
		if (ProcessActionResponse(GOMessageHandler.ActionEventType.Add, data))
		{
			yield break;
		}
		
		// GetDelay returns -1 when no "delay" key is present, so this wait is skipped.
		float delay = GetDelay(data);
		if (delay > 0)
		{
			GADebug.Warning("Delay (" + delay + ") set for " + data["id"] + ". Time=" + Time.time , GADebug.Set.Action);
			yield return new WaitForSeconds(delay);	
			GADebug.Warning("Delay done for " + data["id"] + ". Time=" + Time.time , GADebug.Set.Action);
		}
		
		if (!data.ContainsKey("id"))
		{
			GADebug.Error("GoAdd received without an id key in dictionary!");
			yield break;
		}
		
		// The prefab comes from the bracket prefix of "asset" if that key is present, otherwise
		// from the prefix of "id"; for example "[Crate]box01" gives prefab "Crate" and object name
		// "box01".
		string prefab = null;
		// Get prefab
		if (data.ContainsKey("asset"))
		{
			prefab = GetPrefab((string) data["asset"]);	
		}
		else
		{
			prefab = GetPrefab((string) data["id"]);	
		}
		string id = GetId((string) data["id"]);
		GameObject go = GameObject.Find(id);
		bool existed = go != null;
		// An object that already has the name is reused rather than duplicated, and the later
		// steps apply the payload to it.
		if (go != null)
		{
			GADebug.Warning("GoAdd received for an object that already exists! Using existing object. id=" + id);
		}
		
		// Instantiate prefab
		// Else if no prefab defined, just create empty gameobject
		if (go == null && prefab != null)
		{	
			// With the example above, this asks ResourceSystem for "[Prefabs/Crate]".
			string realPrefab = "[Prefabs/" + prefab + "]";
			object resource = null;
			bool loaded = false;
			
			StartCoroutine(
				ResourceSystem.instance.GetResource(realPrefab, result => { resource = result; loaded = true; })
			);
			
			// The callback can fire in a later frame, so the coroutine checks the flag once per
			// frame until the load has finished, whether or not it succeeded.
			while (!loaded)
			{
				yield return null;	
			}
			
			go = resource == null ? null : Instantiate(resource as UnityEngine.Object) as GameObject;
			
			if (go == null)
			{
				GADebug.Error("Failed to instantiate GameObject! name=" + id + " prefab=" + prefab);
				yield break;
			}
			
			go.name = id;
		}
		else if (go == null)
		{
			// An id with no bracket prefix gives no prefab, so an empty GameObject with that name
			// is created.
			go = new GameObject(id);	
		}
			
		if (go == null)
		{
			GADebug.Error("Failed to instantiate a new gameobject id=" + id);	
		}
		// Set parent
		if (data.ContainsKey("parent") && !HandleParenting((string) data["parent"], ref go))
		{
			// If the parent is not found, only an object made by this event is destroyed; a reused
			// object is left where it was.
			if (!existed)
			{
				Destroy(go);
			}
			yield break;
		}
		ProcessComponents(ref go, data);
		
		yield break;
	}
	
	IEnumerator GoModify (IEvent ievent)
	{
		FeralEvent fevent = ievent as FeralEvent;
		if (UpdateQueue(ActionEventType.Modify, fevent))
		{
			yield break;
		}
		Dictionary<object, object> data = fevent.data;
		if (data == null)
		{
			GADebug.Error("Received GoModify event without any data!");
		}

		LogDictionary(data);
		
		if (ProcessActionResponse(GOMessageHandler.ActionEventType.Modify, data))
		{
			yield break;
		}
		
		float delay = GetDelay(data);
		if (delay > 0)
		{
			GADebug.Warning("Delay (" + delay + ") set for " + data["id"] + ". Time=" + Time.time , GADebug.Set.Action);
			yield return new WaitForSeconds(delay);	
			GADebug.Warning("Delay done for " + data["id"] + ". Time=" + Time.time , GADebug.Set.Action);
		}
		
		if (!data.ContainsKey("id"))
		{
			GADebug.Error("GoModify received without an id key in dictionary!");
			yield break;
		}
		
		string id = GetId((string) data["id"]);
		GameObject go = GameObject.Find(id);
		if (go == null)
		{
			// Modify never creates objects; an unknown id is logged and the event dropped.
			GADebug.Warning("GoModify: Failed to get gameobject id=" + id, GADebug.Set.Action);
			yield break;
		}
		if (data.ContainsKey("parent"))
		{
			// In Modify a missing parent is only logged, and the components are still applied.
			HandleParenting((string) data["parent"], ref go);
		}
		ProcessComponents(ref go, data);
		
		yield break;
	}
	
	IEnumerator GoRemove (IEvent ievent)
	{
		FeralEvent fevent = ievent as FeralEvent;
		if (UpdateQueue(ActionEventType.Remove, fevent))
		{
			yield break;
		}
		Dictionary<object, object> data = fevent.data;
		if (data == null)
		{
			GADebug.Error("Received GoRemove event without any data!");
		}
		
		LogDictionary(data);
		
		if (ProcessActionResponse(GOMessageHandler.ActionEventType.Remove, data))
		{
			yield break;
		}
		
		float delay = GetDelay(data);
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);	
		}
		
		if (!data.ContainsKey("id"))
		{
			GADebug.Error("GoRemove received without an id key in dictionary!");
			yield break;
		}
		
		string id = GetId((string) data["id"]);
		GameObject go = GameObject.Find(id);
		if (go == null)
		{
			GADebug.Warning("GoRemove: Failed to get gameobject id=" + id, GADebug.Set.Action);
			yield break;
		}		
		// With a "components" key only the listed components are destroyed; each key must be a
		// component type name and its value is ignored. With no such key the whole object is
		// destroyed.
		if (data.ContainsKey("components"))
		{
			Dictionary<object,object> components = (Dictionary<object,object>) data["components"];
			foreach (KeyValuePair<object, object> component in components)
			{
				Component c = go.GetComponent( (string) component.Key );
				if (c == null)
				{
					GADebug.Warning("GoRemove: Tried to remove component that gameObject doesn't have! id=" + id + " component=" + component.Key, GADebug.Set.Action);
					continue;
				}
				Destroy(c);
			}
		}
		else
		{
			Destroy(go);	
		}
		yield break;
	}
	
	/// <summary>
	/// Does no work on objects itself; it splits a batch into separate events and raises each one
	/// through EventManager.
	/// </summary>
	IEnumerator GoMulti (IEvent ievent)
	{	
		FeralEvent fevent = ievent as FeralEvent;
		if (UpdateQueue(ActionEventType.Multi, fevent))
		{
			yield break;
		}
		
		Dictionary<object, object> data = fevent.data;
		if (data == null)
		{
			GADebug.Error("Received GoMulti event without any data!");
		}
		
		if (ProcessActionResponse(GOMessageHandler.ActionEventType.Multi, data))
		{
			yield break;
		}
		
		if (!data.ContainsKey("objects"))
		{
			GADebug.Error("GoMulti received without an objects key in dictionary!");
			yield break;
		}
		
		// "objects" must hold an object[]; any other value makes this as-cast null and the batch
		// is skipped quietly.
		object[] events = data["objects"] as object[];
		
		if (events != null)
		{
			foreach (object eventObj in events)
			{	
				Dictionary<object,object> e = eventObj as Dictionary<object,object>;
				if (!e.ContainsKey("_cmd"))
				{
					GADebug.Error("Received GoMulti event element without MSG_KEY_CMD key!");
					continue;
				}
 
				// Each element dictionary must carry "_cmd", "_type" and "_id" strings, and the
				// whole element is sent on as the data of the new event.
				string cmd = (string) e["_cmd"];
				string type = (string) e["_type"];
				string id = (string) e["_id"];
				GADebug.Log("Triggering event cmd=" + cmd + " type=" + type + " id=" + id , GADebug.Set.Action);
				FeralEvent fe = new FeralEvent(cmd, type, id, e);
				EventManager.instance.TriggerEvent(fe);
			}
		}
		
	}
	
	/// <summary>
	/// Does nothing unless the full-package debug setting is on; nested dictionaries are logged by
	/// recursion before their own key line.
	/// </summary>
	void LogDictionary(Dictionary<object, object> data)
	{
		if (!Configuration.cfg.DebugGOMessagePackagesFull)
		{
			return;
		}
		if (data.ContainsKey("id"))
		{
			GADebug.Warning("LogDictionary. id=" + data["id"], GADebug.Set.ActionPackagesFull);
		}
		foreach (object key in data.Keys)
		{
			object val = data[key];
			if (val != null && val.GetType() == typeof(Dictionary<object,object>))
			{
				LogDictionary(val as Dictionary<object,object>);
			}
			GADebug.Log("\t\t" + key + " = " + val, GADebug.Set.ActionPackagesFull);
		}
	}
	
	/// <summary>
	/// Returns true when the event was stored for later, which tells the calling handler to stop.
	/// </summary>
	public bool UpdateQueue(ActionEventType eventType, FeralEvent ev)
	{
		if (processEvents)
		{
			return false;
		}
		QueuedEvent qe = new QueuedEvent();
		qe.type = eventType;
		qe.ev = ev;
		eventQueue.Add(qe);
		return true;
	}
	
	public bool HasQueuedEvents()
	{
		return (eventQueue.Count > 0);	
	}
	
	public bool HasActiveProcesses()
	{
		return (activeProcessCount > 0);	
	}
	public int GetActiveProcessCount()
	{
		return activeProcessCount;	
	}
	/// <summary>
	/// Replays stored events in the order they arrived. processEvents is true by now, so
	/// UpdateQueue stores nothing while the list is being walked, and the list can be cleared after
	/// the loop.
	/// </summary>
	public void Update()
	{
		if (!processEvents)
		{
			return;
		}
		if (eventQueue.Count > 0)	
		{
			foreach (QueuedEvent qe in eventQueue)
			{
				DistributeEvent(qe.type, qe.ev, true);
			}
			eventQueue.Clear();
		}
	}
	
	/// <summary>
	/// The value must be a boxed uint giving milliseconds; for example 1500 becomes 1.5 seconds.
	/// </summary>
	public float GetDelay (Dictionary<object,object> data)
	{
		if (data.ContainsKey("delay"))
		{
			return (uint) data["delay"]/1000.0f;	
		}
		return -1;
	}
	
	/// <summary>
	/// Returns the text between a leading "[" and the first "]", for example "Crate" from
	/// "[Crate]box01", and null when there is no leading "[".
	/// </summary>
	protected string GetPrefab (string id)
	{
		if (id.StartsWith("["))
		{
			return id.Substring(1, id.IndexOf("]")-1);	
		}
		return null;
	}
	
	/// <summary>
	/// Removes a leading "[...]" prefix, for example "[Crate]box01" becomes "box01"; an id without
	/// the prefix comes back unchanged.
	/// </summary>
	protected string GetId (string id)
	{
		if (id.StartsWith("["))
		{
			id = id.Substring( id.IndexOf("]")+1);	
		}
		return id;
	}
	
	/// <summary>
	/// On success the object's local position, rotation and scale are reset under the new parent.
	/// On failure it returns false and leaves the object untouched.
	/// </summary>
	protected bool HandleParenting (string parentName, ref GameObject go)
	{
		GameObject parent = Utils.FindGameObjectFromHierarchyString(parentName);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
			go.transform.localRotation = Quaternion.identity;
		    go.transform.localPosition = Vector3.zero;
		    go.transform.localScale = Vector3.one;
		}
		else
		{
			GADebug.Warning("No parent " + parentName + " exists for object " + go.name, GADebug.Set.Action);
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Each key in "components" is a component type name, which may have a child path in front of
	/// it, and each value is a dictionary of member names to values. go is a ref parameter, so the
	/// caller's variable ends up on the last child walked to.
	/// </summary>
	protected void ProcessComponents (ref GameObject go, Dictionary<object,object> data)
	{
		activeProcessCount ++;
		GADebug.Log("id : " + go.name, GADebug.Set.ActionPackages);
		GADebug.Log("parent : " + go.transform.parent, GADebug.Set.ActionPackages);
		
		GameObject rootGO = go;
		
		if (data.ContainsKey("components"))
		{

			Dictionary<object,object> components = (Dictionary<object,object>) data["components"];
			foreach (KeyValuePair<object, object> component in components)
			{
				// If the component is specified as parent:child then find the correct child
				go = rootGO;
				string cName = (string) component.Key;
				GADebug.Log("\tcomponent : " + cName , GADebug.Set.ActionPackages);
				// For example "Arm:Hand:Light" finds "Arm" under the root, then "Hand" under Arm,
				// then uses the Light component on Hand.
				string[] cTokens = cName.Split(':');
				if (cTokens.Length > 1)
				{
					for (int n = 0; n < cTokens.Length-1; n++)
					{
						GameObject child = FindChild(go, cTokens[n]);
						if (child == null)
						{
							GADebug.Error("No child named " + cTokens[n] + " in GameObject " + go.name);
							// A missing child ends the whole call, so components listed after it
							// are not applied; the counter is lowered first to keep it balanced.
							activeProcessCount --;
							return;	
						}
						go = child;
						cName = cTokens[n+1];
					}
				}
				
				// An existing component is updated in place; otherwise one is added by its type
				// name.
				Component c = go.GetComponent(cName);
				if (c == null)
				{
					c = go.AddComponent(cName);
					if (c == null)
					{
						GADebug.Error("Couldn't add component named " + cName);
						continue;
					}
				}
				
				ApplyComponentDictionary(c, cName, (Dictionary<object,object>) component.Value);
			}
		}
		activeProcessCount --;
	}
	
	/// <summary>
	/// GetComponentsInChildren includes the root itself and the whole subtree, so this finds a
	/// descendant at any depth and the first name match wins.
	/// </summary>
	protected GameObject FindChild (GameObject root, string name)
	{
		Transform[] children = root.GetComponentsInChildren<Transform>();
		foreach (Transform child in children)
		{
			if (child.gameObject.name == name)
			{
				return child.gameObject;	
			}
		}
		return null;
	}
	
	/// <summary>
	/// Member keys may be paths such as "settings:speed". Each token except the last is read from
	/// the current object, and the last is set on the object reached. objName follows the runtime
	/// type's short name so that GetMemberInfo can resolve each step.
	/// </summary>
	protected void ApplyComponentDictionary(object c, string componentName, Dictionary<object, object> componentData)
	{
		if (componentData == null)
		{ return; }
		foreach (KeyValuePair<object, object> member in componentData)
		{	
			string memberName = (string) member.Key;
			object obj = c;
			string objName = componentName;
			
			string[] tokens = memberName.Split(':');
			if (tokens.Length > 1)
			{
				for (int n = 0; n < tokens.Length-1; n++)
				{
					MemberInfo info = GetMemberInfo(objName, tokens[n]);
					if (info != null)
					{
						switch (info.MemberType)
						{
							case MemberTypes.Property:
								obj = (info as PropertyInfo).GetValue(obj, null);
								break;
							case MemberTypes.Field:
								obj = (info as FieldInfo).GetValue(obj);
								break;
							default:
								GADebug.Warning("Unknown membertype: " + info.MemberType);
								break;
						}
						objName = obj.GetType().Name;
						memberName = tokens[n+1];
					}
					else
					{
						GADebug.Warning("Couldn't find a member named " + tokens[n] + " from " + objName);	
					}
				}
			}
			GADebug.Log("\t\t" + memberName + " : " + member.Value, GADebug.Set.ActionPackages);
			MemberInfo objInfo = GetMemberInfo(objName, memberName);
					
			SetMemberValue(obj, objInfo, member.Value);	
		}
	}
	
	/// <summary>
	/// Returns without doing anything if the member, the target or the value is null; otherwise it
	/// converts the value with GetObjectValue before assigning it.
	/// </summary>
	protected void SetMemberValue(object o, MemberInfo member, object val)
	{
		if (member == null)
		{
			GADebug.Warning("Failed to set member '" + member + "' with value '" + val + "' because member is null.", GADebug.Set.Action);
			return;
		}
		if (o == null)
		{
			GADebug.Warning("Failed to set member for object '" + o + "' because o is null.", GADebug.Set.Action);
			return;
		}
		if (val == null)
		{
			GADebug.Warning("Failed to set member '" + member + "' with value '" + val + "' because val is null.", GADebug.Set.Action);
			return;	
		}
		
		object realVal = GetObjectValue(member, val);
		MemberTypes memberType = member.MemberType;
		Type type = null;
		if (memberType == MemberTypes.Field)
		{
			type =(member as FieldInfo).FieldType;
		}
		else if (memberType == MemberTypes.Property)
		{
			type =(member as PropertyInfo).PropertyType;	
		}
					
		// Special case for Array of custom objects
		Type objType = realVal.GetType();
		// An array member whose value did not convert to a primitive array is treated as an array
		// of dictionaries. Each one becomes a new element object filled recursively; for example
		// two dictionaries for a Waypoint[] member produce a Waypoint[2].
		if (type.IsArray && objType != typeof(float[]) && objType != typeof(string[]) && objType != typeof(int[]))
		{
			ArrayList instObjs = new ArrayList();
			object[] valArray = val as object[];
			foreach (Dictionary<object, object> objData in valArray)
			{
				object arrObj = InstantiateObject(type.GetElementType());
				ApplyComponentDictionary(arrObj, arrObj.GetType().Name, objData);
				instObjs.Add(arrObj);
			}
			realVal = instObjs.ToArray(type.GetElementType());
			GADebug.Log("Object value array created. Length=" + (realVal as Array).Length + " memberName=" + member.Name , GADebug.Set.Action);
		}

		bool isProp = member.MemberType == MemberTypes.Property;
		try
		{
			if (isProp)
			{
				(member as PropertyInfo).SetValue(o, realVal, null);
			}
			else
			{
				(member as FieldInfo).SetValue(o, realVal);
			}
		}
		catch (ArgumentException)
		{
			if (realVal.GetType() != typeof(string))
			{
				GADebug.Error("Failed to cast value to string for object/resource assignment! object=" + o + " value=" + realVal);
				return;
			}
			StartCoroutine(SetResourceToMember(member, o, (string)realVal, isProp));
		}
	}
	
	/// <summary>
	/// Raises activeProcessCount for the whole lookup, so pollers see work pending until the
	/// resource arrives.
	/// </summary>
	protected IEnumerator SetResourceToMember(MemberInfo member, object o, string resourceName, bool isProp)
	{
		activeProcessCount ++;
		object resource = null;
							
		// Check if a Gameobject exists in the scene with that name. This first if is just a special case.
		GameObject go = GameObject.Find(resourceName);
		if (go != null)
		{
			string typeName = string.Empty;
			Type targetType;
			
			if (isProp)
			{
				targetType = (member as PropertyInfo).PropertyType;
				typeName = targetType.Name;
			}
			else
			{
				targetType = (member as FieldInfo).FieldType;
				typeName =  targetType.Name;
			}
			
			if (targetType != typeof(GameObject))
			{
				GADebug.Log("Getting component " + typeName + " for member " + member.Name + ". DeclaringType=" + member.DeclaringType, GADebug.Set.Action);
				resource = go.GetComponent(typeName);	
			}
			else
			{
				GADebug.Log("Setting " + go + " for member " + member.Name, GADebug.Set.Action);
				resource = go;	
			}
		}
		else
		{
			// The coroutine waits here until ResourceSystem's callback has delivered the result.
			yield return StartCoroutine(
				ResourceSystem.instance.GetResource(resourceName, result => resource = result)
			);
		}
		
		activeProcessCount --;
		if (resource == null)
		{
			GADebug.Warning("Couldn't load resource: component=" + o.GetType().Name + " resource=" + resourceName + " member=" + member.Name);
			yield break;	
		}
		
		if (isProp)
		{
			(member as PropertyInfo).SetValue(o, resource, null);
		}
		else
		{
			(member as FieldInfo).SetValue(o, resource);
		}
		yield break;
	}
	
	/// <summary>
	/// ScriptableObjects have to be made with CreateInstance; any other type goes through Activator
	/// and so needs a parameterless constructor.
	/// </summary>
	protected object InstantiateObject(Type type)
	{
		// Special case for ScriptableObject
		if (type.IsSubclassOf(typeof(ScriptableObject)))
		{
			return ScriptableObject.CreateInstance( type );
		}
		else
		{
			return Activator.CreateInstance(type);
		}
	}
	
	public MemberInfo GetMemberInfo(string objectName, string memberName)
	{
		MemberInfo member = null;
		// The type name is tried as given, then as "UnityEngine.<name>" in the UnityEngine
		// assembly, then in Assembly-CSharp-firstpass; the loop stops at the first type found.
		string[,] assemblies = { 
									{ string.Empty, string.Empty }, 
									{ "UnityEngine.", ", UnityEngine" },
									{ string.Empty, ", Assembly-CSharp-firstpass" }
								};
		Type t = null;
		string objPath = string.Empty;
		for (int n = 0; n < assemblies.GetLength(0) && t == null; n++)
		{
			objPath = assemblies[n,0] + objectName + assemblies[n,1] ;
			t = Type.GetType(objPath);
		}

		if (t == null)
		{
			GADebug.Warning("Couldn't find Type for component named " + objectName);
			return null;	
		}
		
		// The key uses the resolved path, so for example "Light" found in UnityEngine is cached as
		// "UnityEngine.Light, UnityEngineintensity".
		string cacheKey = objPath + memberName;
		if (memberCache.ContainsKey(cacheKey))
		{
			member = memberCache[cacheKey];	
		}
		else
		{
			// Only the first member with that name is used; a miss is not cached and is looked up
			// again on every call.
			MemberInfo[] members = t.GetMember(memberName);
			if (members.Length > 0)
			{
				member = members[0];	
				memberCache[cacheKey] = members[0];
				GADebug.Log("GetMemberInfo Cache Miss for '" + cacheKey + "'", GADebug.Set.ActionMemberCache);
			}
			else
			{
				GADebug.Warning("GOMessageHandler couldn't find " + objectName + "." + memberName, GADebug.Set.Action);	
			}
		}
		return member;
	}
	
	/// <summary>
	/// Converts payload values to the member's type: floats arrive as boxed int or double, ints as
	/// int or uint, and vectors and colours as object[] of doubles. For example [1.0, 0.5, 0.0,
	/// 1.0] becomes Color(1, 0.5, 0, 1).
	/// </summary>
	protected object GetObjectValue( MemberInfo member, object value)
	{
		Type t = null;
		if (member.MemberType == MemberTypes.Field)
		{
			t =(member as FieldInfo).FieldType;
		}
		else if (member.MemberType == MemberTypes.Property)
		{
			t =(member as PropertyInfo).PropertyType;	
		}
		
		if (t == null)
		{ return value; }
		List<float> floatsOut = null;
		try
		{
			if (t == typeof(float))
			{
				if (value.GetType() == typeof(int))
				{
					return (float) (int) value;
				}
				return (float) (double) value;
			}
			else if (t == typeof(float[]))
			{
				return ParseFloatArray(value).ToArray();	
			}
			else if (t == typeof(string[]))
			{
				return ParseStringArray(value).ToArray();	
			}
			else if (t == typeof(int[]))
			{
				return ParseIntArray(value).ToArray();	
			}
			else if (t == typeof(int))
			{
				if (value.GetType() == typeof(uint))
				{
					return (int)((uint)value);
				}
				return (int) value;
				
			}
			else if (t == typeof(Vector2))
			{
				floatsOut = ParseFloatArray(value);
				return new Vector2(floatsOut[0], floatsOut[1]);	
			}
			else if (t == typeof(Vector3))
			{
				floatsOut = ParseFloatArray(value);
				return new Vector3(floatsOut[0], floatsOut[1], floatsOut[2]);	
			}
			else if (t == typeof(Vector4))
			{	
				floatsOut = ParseFloatArray(value);
				return new Vector4(floatsOut[0], floatsOut[1], floatsOut[2], floatsOut[3]);	
			}
			else if (t == typeof(Color))
			{	
				floatsOut = ParseFloatArray(value);
				return new Color(floatsOut[0], floatsOut[1], floatsOut[2], floatsOut[3]);	
			}
			else if (t == typeof(DVector2))
			{	
				floatsOut = ParseFloatArray(value);
				return new DVector2(floatsOut[0], floatsOut[1]);	
			}
		}
		catch (Exception)
		{
			// Any conversion failure, including a null list from a parse helper, ends up here, and
			// the raw value is returned for SetMemberValue to try.
			GADebug.Error("Failed to cast object! Member=" + member.Name + " MemberType=" + t
							+ " Object=" + value + " ObjectType=" + value.GetType());	
		}
		// Types without a case here, including strings and references, are passed through
		// unchanged.
		return value;
	}
	
	/// <summary>
	/// Each element must be a boxed double, and anything that is not an object[] returns null; for
	/// example [2.0, 3.5] gives [2, 3.5].
	/// </summary>
	public List<float> ParseFloatArray (object data)
	{
		if (data.GetType() != typeof(object[]))
		{
			GADebug.Error("Tried to parse real array without array as values.");
			return null;	
		}
		List<float> retVal = new List<float>();
		ArrayList array = new ArrayList(data as object[]);
		foreach (object objVal in array)
		{
			retVal.Add((float) (double) objVal);	
		}
		return retVal;
	}
	
	public List<string> ParseStringArray (object data)
	{
		if (data.GetType() != typeof(object[]))
		{
			GADebug.Error("Tried to parse real array without array as values.");
			return null;	
		}
		List<string> retVal = new List<string>();
		ArrayList array = new ArrayList(data as object[]);
		foreach (object objVal in array)
		{
			retVal.Add( (string) objVal);	
		}
		return retVal;
	}
	
	/// <summary>
	/// Each element may be a boxed uint or int, and either is stored as int.
	/// </summary>
	public List<int> ParseIntArray (object data)
	{
		if (data.GetType() != typeof(object[]))
		{
			GADebug.Error("Tried to parse int array without array as values.");
			return null;	
		}
		List<int> retVal = new List<int>();
		ArrayList array = new ArrayList(data as object[]);
		foreach (object objVal in array)
		{
			if (objVal.GetType() == typeof(uint))
			{
				retVal.Add((int) (uint) objVal );	
			}
			else
			{
				retVal.Add( (int) objVal);	
			}
		}
		return retVal;
	}
	
	/// <summary>
	/// Removes the dependency key before the payload is stored, so when ActionResponse replays it
	/// this check returns false and the handler continues.
	/// </summary>
	public bool ProcessActionResponse (ActionEventType eventType, Dictionary<object,object> data)
	{
		if (data.ContainsKey("actionDependency"))
		{
			GADebug.Log("New actionDependency: " + (string) data["id"] + " with dependency for " + data["actionDependency"], GADebug.Set.Action);
			ActionDependency dep = new ActionDependency();
			dep.type = eventType;
			dep.dependency = (string) data["actionDependency"];
			data.Remove("actionDependency");
			dep.data = data;
			actionResponseQueue.Add(dep);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Takes every event waiting on this action id out of the list and replays each one, in the
	/// order it was held, as a new coroutine.
	/// </summary>
	public void ActionResponse (string actionId)
	{
		List<ActionDependency> resps = actionResponseQueue.FindAll(dep => dep.dependency == actionId);
		actionResponseQueue.RemoveAll(dep => dep.dependency == actionId);
		if (resps != null)
		{
			foreach (ActionDependency resp in resps)
			{
				GADebug.Log("Found dependency response for " + actionId + ": id=" + (string) resp.data["id"], GADebug.Set.Action);
				FeralEvent e = new FeralEvent();
				e.data = resp.data;
				DistributeEvent(resp.type, e, true);
			}
		}
	}
	
	/// <summary>
	/// Sends an event straight to the handler for its type; with startCoroutine true the handler
	/// runs as a Unity coroutine on this component.
	/// </summary>
	public void DistributeEvent (ActionEventType eventType, FeralEvent ev, bool startCoroutine)
	{
		switch (eventType)
		{
			case ActionEventType.Add:
				if (startCoroutine)
				{
					StartCoroutine(GoAdd(ev));
				}
				else
				{
					GoAdd(ev);	
				}
				break;
			case ActionEventType.Modify:
				if (startCoroutine)
				{
					StartCoroutine(GoModify(ev));
				}
				else
				{
					GoModify(ev);
				}
				break;
			case ActionEventType.Remove:
				if (startCoroutine)
				{
					StartCoroutine(GoRemove(ev));
				}
				else
				{
					GoRemove(ev);	
				}
				break;
			case ActionEventType.Multi:
				if (startCoroutine)
				{
					StartCoroutine(GoMulti(ev));
				}
				else
				{
					GoMulti(ev);	
				}
				break;
		}
	}
	
}
