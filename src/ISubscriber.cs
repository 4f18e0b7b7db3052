/// <summary>
/// Generic subscriber that receives a value of type T through OnUpdate.
/// </summary>
public interface ISubscriber<T>
{
    void OnUpdate(T obj);
}
