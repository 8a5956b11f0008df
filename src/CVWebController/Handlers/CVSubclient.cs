/*
 * Encodes a caller-built subclient properties request and sends it as a "qoperation execute"
 * command, returning the untyped result.
 */
using GALLANIX.WebServer.Services;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Handlers
{
    public class CVSubclient
    {
        public object GetAllSubclientsForClient(AppMsg.GetSubClientPropertiesRequest subClientReq)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Getting the subclients of a client...");

            // The request is encoded exactly as the caller built it, with no fields added or
            // checked.
            string sXmlReq = XMLEncoder.encode(subClientReq);
            return new CVWebHandlerQAPI().Qcommand(sXmlReq, "qoperation execute");
        }
    }
}
