/*
 * Fetches distributed system data: the list of client groups, one client group by id, and the
 * access nodes for an app type. Each method builds a request message, XML-encodes it and sends it
 * through a new CVWebHandlerQAPI as a "qoperation execute" command. It then narrows the untyped
 * result to the expected response type.
 */
using GALLANIX.WebServer.Services;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Handlers
{
    public class DistSystemWebHandler
    {
        public AppMsg.GetDistributedSystemClientGroupInfoListResp GetDistributedSystemClientGroupInfoList(int nLoggedInUserId)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Getting distributed system client groups...");

            // The request is sent with no fields set.
            string sXmlReq = XMLEncoder.encode(new AppMsg.GetDistributedSystemClientGroupInfoListReq());
            // Because of the as cast, a result of any other type comes back as null rather than
            // throwing.
            return new CVWebHandlerQAPI().Qcommand(sXmlReq, "qoperation execute") as AppMsg.GetDistributedSystemClientGroupInfoListResp;
        }

        public AppMsg.GetDistributedSystemClientGroupInfoResp GetDistributedSystemClientGroupInfo(int nLoggedInUserId, int nClientGroupId)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Getting distributed system client group [{0}]...", nClientGroupId));

            string sXmlReq = XMLEncoder.encode(new AppMsg.GetDistributedSystemClientGroupInfoReq() { clientGroupId = nClientGroupId });
            return new CVWebHandlerQAPI().Qcommand(sXmlReq, "qoperation execute") as AppMsg.GetDistributedSystemClientGroupInfoResp;
        }

        public AppMsg.MemberServers GetDistributedSystemAccessNodes(int nLoggedInUserId, int nAppTypeId)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Getting access nodes for [{0}]...", nAppTypeId));

            string sXmlReq = XMLEncoder.encode(new AppMsg.GetDistributedSystemAccessNodesReq() { appTypeId = nAppTypeId });
            // The result is expected to be a MemberServers message, and any other type yields
            // null.
            return new CVWebHandlerQAPI().Qcommand(sXmlReq, "qoperation execute") as AppMsg.MemberServers;
        }
    }
}
