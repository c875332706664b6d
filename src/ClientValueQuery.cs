/*
 * Answers "query_value" events by resolving each key of the event's dictionary to a live value in
 * the scene and sending the filled dictionary back through Talker under the event's result name.
 * Each key is a colon-separated path: the first segment names a GameObject found with
 * GameObject.Find, and each later segment is either a component on a GameObject or a public field
 * or property read by reflection. For example, "Cube:Transform:position" finds Cube, gets its
 * Transform, then reads position.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClientValueQuery : MonoBehaviour {

    public static FeralEvent EVENT_QUERY_VALUE = new FeralEvent("query_value", "get" );
    
    void Start() {
        EventManager.instance.AddListener(new EventCallback(QueryValue), EVENT_QUERY_VALUE.Name());
    }


    IEnumerator QueryValue(IEvent ievent) {
        FeralEvent fevent = ievent as FeralEvent;

        if (fevent.data == null) {
            GADebug.Error("Received QueryValue without any data!");
        }

        // If data is null, GetDictionaryValues returns an empty dictionary, so a reply is still
        // sent.
        fevent.data = GetDictionaryValues(fevent.data);

        FeralEvent ret = new FeralEvent(fevent.ResultName(), fevent.type, fevent.id, fevent.data);
        Talker.instance.SendMsg(ret);
        yield break;
    }

    /*
     * Fills up a dictionary by querying it's keys! 
     * */
    public static Dictionary<object, object> GetDictionaryValues(Dictionary<object, object> dict) {
        Dictionary<object, object> ret = new Dictionary<object, object>();
        if (dict == null) {
            return ret;
        }
        
        // The incoming values are ignored, and only the keys are used as queries. Non-string keys
        // are dropped from the reply, while failed lookups are kept with a null value.
        foreach (KeyValuePair<object, object> kv in dict) {
            string key = kv.Key as string;
            if (key == null) {
                GADebug.Error("Dictionary key was null!");
                continue;
            }

            object value = GetValueForKey(key);
            ret[key] = value;
            GADebug.Log("Filled dictionary: " + key + " = " + value);
        }
        return ret;
    }

    private static object GetValueForKey(string key) {
        string[] keys = key.Split(':');
        if (keys.Length < 1) {
            GADebug.Error("Cannot get value for key '" + key + "'. Child component or member required.");
            return null;
        }

        // Find the GO itself
        GameObject pGO = GameObject.Find(keys[0]);
        if (pGO == null) {
            GADebug.Error("Couldn't find GameObject named " + keys[0]);
            return null;
        }

        // Dig deeper if required
        object o = pGO;
        // Each segment is applied to the result of the one before; if any step yields null, the
        // whole key resolves to null.
        for (int i = 1; i < keys.Length; ++i) {
            o = GetComponentOrMember(o, keys[i]);
            if (o == null) {
                GADebug.Error("Couldn't find component or member named " + keys[i]);
                return null;
            }
        }

        return o;
    }

    // Get (nested) public members like: obj:trans:x
    private static object GetComponentOrMember(object o, string child) {
        object ret = null;

        // Get component if we have a game object
        GameObject go = o as GameObject;
        if (go != null) {
            // A component match is tried first, so a component name shadows a GameObject member
            // with the same name.
            ret = go.GetComponent(child);
        }

        // Get members if not
        if (ret == null) {
            Type type = o.GetType();
            MemberInfo[] members = type.GetMember(child);

            if (members.Length < 1) {
                return null;
            }

            MemberInfo member = members[0];  // Note: only takes the first one, no overloading
            switch (member.MemberType) {
                case MemberTypes.Field:
                    // Only fields and properties give a value. Methods and other member kinds
                    // leave ret null, which the caller treats as not found.
                    ret = ((FieldInfo)member).GetValue(o); 
                    break;
                case MemberTypes.Property:
                    ret = ((PropertyInfo)member).GetValue(o, null);
                    break;
            }
        }

        return ret;
    }
}
