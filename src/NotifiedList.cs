/*
 * Wraps a list so that each edit made through Change is followed by a call to every registered
 * listener with the list. Edits made through Get skip that call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class NotifiedList<T> {

    [JsonProperty]
    private List<T> list;
    private Action<List<T>> acts;

    public T this[int id] => list[id];

    public NotifiedList() {
        list = new List<T>();
    }

    private void NotifyAll() {
        acts?.Invoke(list);
    }

    public int Count => list.Count;

    public List<T> Get() {
        return list;
    }

    public void Register(Action<List<T>> act) {
        // Removing before adding keeps a single subscription when the same delegate registers
        // twice.
        acts -= act;
        acts += act;
    }

    public void UnRegister(Action<List<T>> act) {
        acts -= act;
    }

    public void Change(Action<List<T>> act) {
        act(list);
        NotifyAll();
    }

}
