using System.Collections.Generic;
using UnityEngine;

// Used for keeping track of a class of objects which need to be
// regularly sorted out for removal from the collection
public class TypedObjectTracker<T> where T : Object {
    public TypedObjectTracker() {}

    // If produced for foreach looping, always call BringOutTheDead()
    // first to clear the list of any dead objects.
    public List<T> Objects {
        get { return _objects; }
    }
    
    public void BringOutTheDead() {
        // Unity's null comparison matches destroyed objects as well as true nulls.
        _objects.RemoveAll((o) => {return o == null;});
    }
    
    public void Track(T obj) {
        _objects.Add(obj);
    }
    private List<T> _objects = new List<T>();
}
