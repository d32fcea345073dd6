/// <summary>
/// Something that acts once per turn (locust, fly, timer bomb...). ActorManager sets Manager when
/// the actor is added and calls Play in its collection's turn.
/// </summary>
public interface IActor
{
    ActorManager Manager { get; set; }
    void Play();
}
