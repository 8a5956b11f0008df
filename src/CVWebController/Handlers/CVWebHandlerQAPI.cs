using CommServeStandIn;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public class CVWebHandlerQAPI
    {
        /// <summary>
        /// Sends an XML request to the CommServe and hands back its reply
        /// </summary>
        public object Qcommand(string sXmlReq, string cmdType)
        {
            // cmdType only labels this debug log line; CommServe receives sXmlReq alone.
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Running " + cmdType + "...");
            return CommServe.Execute(sXmlReq);
        }
    }
}
