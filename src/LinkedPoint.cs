/*
 * Graph node that holds linked neighbour points, an optional argument object, an id set from
 * outside and an event type.
 */
using UnityEngine;

//Linked point.
public class LinkedPoint : MonoBehaviour
{
    public LinkedPoint[] linkedpoints;
    public Object arg;
    private int id;

    public void SetId(int id)
    {
        this.id = id;
    }

    public int getId { get { return id; } }

    public EventType eventType = EventType.None;

    public enum EventType { None, Club, }
}
