// Engine stand-in: UnityWebRequestAsyncOperation, the yieldable handle of a sent request; done once its response is in.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        // Reads the request's volatile done flag, which the background task sets last.
        internal override bool Poll() => request.isDone;
    }
}
