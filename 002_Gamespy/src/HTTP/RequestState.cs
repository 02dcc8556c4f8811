/*
 * Names the three stages a request can be in: waiting, reading and done.
 */
namespace HTTP
{
    public enum RequestState
    {
        Waiting,
        Reading,
        Done
    }
}
