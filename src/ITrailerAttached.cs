/// <summary>
/// Notified with the TrailerBehaviour when a trailer attaches or detaches.
/// </summary>
public interface ITrailerAttached
{
    void OnTrailerAttach(TrailerBehaviour beh);
    void OnTrailerDetach(TrailerBehaviour beh);
}
