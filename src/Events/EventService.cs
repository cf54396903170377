using ap.installer.Utils;
using Newtonsoft.Json;

namespace ap.installer.Events
{
    /// <summary>
    /// Sends the result of an install, update or uninstall to the event service.
    /// </summary>
    class EventService
    {
        internal static EventService Instance { get; } = new EventService();

        /// <summary>
        /// Posts the model as JSON, in the same envelope as RestUtils.SendReport:
        /// url?Type=type&amp;ProductID=ap&amp;EventVersion=1 with body {"Data": model}.
        /// </summary>
        internal void SendInstallStateEvent(string type, string url, object model)
        {
            RestUtils.SendPostRequest(string.Format("{0}?Type={1}&ProductID=ap&EventVersion=1", url, type),
                                      string.Format("{{\"Data\": {0}}}", JsonConvert.SerializeObject(model)));
        }
    }
}
