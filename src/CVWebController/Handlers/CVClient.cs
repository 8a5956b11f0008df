/*
 * Builds client-management requests (releasing a client's license, deleting a client, deleting a
 * client group), XML-encodes each one and hands it to a new CVWebHandlerQAPI as a "qoperation
 * execute" command. Each method writes a debug log line before sending. Each returns the Qcommand
 * result as an untyped object.
 */
using GALLANIX.WebServer.Services;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Handlers
{
    public class CVClient
    {
        public object ReleaseClientLicense(int nLoggedInUserId, int nLocaleId, int nClientId, string sClientName)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Releasing the license of client [{0}]...", nClientId));

            // The client is identified in the request by both its id and its name, taken as given.
            AppMsg.ReleaseLicenseReq releaseLicenseReq = new AppMsg.ReleaseLicenseReq()
            {
                clientEntity = new CvEntitiesMsg.ClientEntity() { clientId = nClientId, clientName = sClientName }
            };

            string sXmlReq = XMLEncoder.encode(releaseLicenseReq);
            return new CVWebHandlerQAPI().Qcommand(sXmlReq, "qoperation execute");
        }

        public object DeleteClient(AppMsg.Associations association, int nLoggedInUserId, int nLocaleId)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Deleting client...");

            string sXmlReq = XMLEncoder.encode(new AppMsg.DeleteClientRequest() { association = association });
            return new CVWebHandlerQAPI().Qcommand(sXmlReq, "qoperation execute");
        }

        public object DeleteClientGroup(CvEntitiesMsg.ClientGroupEntity clientGroupEntity, int nLoggedInUserId, int nLocaleId)
        {
            // clientGroupEntity is dereferenced here for the log message, so a null argument
            // throws before any request is built.
            Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Deleting client group [{0}]...", clientGroupEntity.clientGroupId));

            string sXmlReq = XMLEncoder.encode(new AppMsg.DeleteClientGroupRequest() { clientGroup = clientGroupEntity });
            return new CVWebHandlerQAPI().Qcommand(sXmlReq, "qoperation execute");
        }
    }
}
