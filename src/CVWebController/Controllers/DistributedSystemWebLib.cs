/*
 * Manages distributed-system client groups by sending XML qoperation commands and calling client
 * and subclient handlers. SetDistSystemClientGroupInfoWrapper first validates every app entry. It
 * then creates the group if it has no id, creates, updates or deletes one pseudo-client per entry,
 * and finally either associates the new clients with the group or deletes the group once every
 * entry is a delete. DeleteDistributedSystemClientGroup and the backup and restore entry points
 * instead load the stored group info and act on each app in list order, stopping at the first
 * failure. Most remote calls are encoded with XMLEncoder and sent through RunQCommand, which turns
 * error-bearing generic replies into a false result. One GenericResp is passed by ref through the
 * helpers, and SetErrorMsg appends to its message and overwrites its code, so callers see every
 * failure text in call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using System.Net;

using XmlManagedMsg;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// Holds no fields of its own; each call builds its own request objects and handler instances,
    /// so the methods share no state between calls.
    /// </summary>
    public class DistSystemWebLib : CVControllerBase
    {
        /// <summary>
        /// Hands the service provider to CVControllerBase; nothing else is set up here.
        /// </summary>
        public DistSystemWebLib(IServiceProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// Applies a batch of per-app operations to one distributed-system client group and returns
        /// the outcome in response.response. It runs in phases: validate every app entry, resolve
        /// or create the group id, create, update or delete per entry, associate newly created
        /// clients with the group, then delete the group if every entry was a delete. Most failures
        /// return early with errorCode set to an HTTP status value. A failed subclient content
        /// update is held back so the other entries and the association still run first.
        /// </summary>
        public AppMsg.SetDistributedSystemClientGroupInfoResp SetDistSystemClientGroupInfoWrapper(AppMsg.SetDistributedSystemClientGroupInfoReq request, int nLoggedInUserId, int nLocaleId)
        {
            AppMsg.SetDistributedSystemClientGroupInfoResp response = new AppMsg.SetDistributedSystemClientGroupInfoResp();
            // This object is the one response.response refers to and the one the helpers receive
            // by ref, so any message a helper writes ends up in the returned response.
            AppMsg.GenericResp genericResp = new AppMsg.GenericResp();

            // Starts as success; only SetErrorMsg changes the code or appends to the message
            // afterwards.
            genericResp.errorCode = 0;
            genericResp.errorMessage = "";
            response.response = genericResp;

            int nClientId = 0;
            int nClientGroupId = 0;
            string sClientName = "";
            int nAppTypeId = 0;
            // Starts false, so an absent or empty app-info list is never treated as validated;
            // only a fully checked entry sets it true.
            bool bAppInfoListValidated = false;
            bool bClientDeleted = false;
            int nInstanceId = 0;
            string sInstanceName = "";
            // Collects each pseudo-client created in this call; the group association at the end
            // is sent only for these, not for updated or deleted clients.
            List<CvEntitiesMsg.ClientEntity> listClientGroupAssociation = new List<CvEntitiesMsg.ClientEntity>();
            CvEntitiesMsg.PlanEntity planEntity = new CvEntitiesMsg.PlanEntity();
            // Stays true unless some subclient content update fails; that failure is reported only
            // after the loop and the association have run.
            bool bSubclientUpdateStatus = true;

            try
            {
                // The request, its group info and the client group inside it must all be present;
                // the conditions rely on short-circuit order because each later one dereferences a
                // member checked just before it.
                if (request == null || !request.isdistSystemClientGroupInfoSet || !request.distSystemClientGroupInfo.isclientGroupSet)
                {
                    SetErrorMsg(response.response, "Request is not valid.", HttpStatusCode.BadRequest);
                    return response;
                }

                string sContent = "";

                // The first pass only validates, and nothing is created until every entry has
                // passed, so a bad entry late in the list returns before any client or group
                // exists.
                if (request.distSystemClientGroupInfo.isdistributedSystemAppInfoListSet)
                {
                    foreach (AppMsg.DistributedSystemAppInfo distributedSystemAppInfo in request.distSystemClientGroupInfo.distributedSystemAppInfoList)
                    {
                        // An entry needs a positive application id; an entry without one ends
                        // validation without a message of its own, so only the generic message
                        // further down is reported.
                        if (distributedSystemAppInfo.isappTypeSet && distributedSystemAppInfo.appType.isapplicationIdSet && distributedSystemAppInfo.appType.applicationId > 0)
                        {
                            if (distributedSystemAppInfo.isoperationTypeSet)
                            {
                                // Any operation other than create acts on an existing client and
                                // therefore needs a positive client id.
                                if (distributedSystemAppInfo.operationType != CommonMsg.OperationType.eCreate)
                                {
                                    if (!distributedSystemAppInfo.appType.isclientIdSet || !(distributedSystemAppInfo.appType.clientId > 0))
                                    {
                                        SetErrorMsg(response.response, "ClientId cannot be null.", HttpStatusCode.InternalServerError);
                                        bAppInfoListValidated = false;
                                        break;
                                    }
                                }
                                else if (distributedSystemAppInfo.operationType == CommonMsg.OperationType.eCreate || distributedSystemAppInfo.operationType == CommonMsg.OperationType.eUpdate)
                                {
                                    // For a create, the new client needs a plan with a positive id
                                    // and an access node with a positive client id.
                                    if (!distributedSystemAppInfo.isplanEntitySet || !(distributedSystemAppInfo.planEntity.planId > 0))
                                    {
                                        SetErrorMsg(response.response, "planId cannot be null.", HttpStatusCode.InternalServerError);
                                        bAppInfoListValidated = false;
                                        break;
                                    }

                                    if (!distributedSystemAppInfo.isaccessNodeSet || !(distributedSystemAppInfo.accessNode.clientId > 0))
                                    {
                                        SetErrorMsg(response.response, "Access Node cannot be null.", HttpStatusCode.InternalServerError);
                                        bAppInfoListValidated = false;
                                        break;
                                    }
                                }
                            }
                            
                            // The content to protect depends on the app id: 81 reads the "Database
                            // Name" property and 301 reads "Website Name". GetPropertyValue
                            // returns an empty string when the property is missing, and the check
                            // below rejects that.
                            if (distributedSystemAppInfo.appType.applicationId == 81)
                            {
                                sContent = GetPropertyValue(distributedSystemAppInfo.properties, "Database Name");
                            }
                            else if (distributedSystemAppInfo.appType.applicationId == 301)
                            {
                                sContent = GetPropertyValue(distributedSystemAppInfo.properties, "Website Name");
                            }

                            if (string.IsNullOrWhiteSpace(sContent))
                            {
                                SetErrorMsg(response.response, "Content cannot be null.", HttpStatusCode.InternalServerError);
                                bAppInfoListValidated = false;
                                break;
                            }

                            // Set per entry, so after the loop the flag is true only if no entry
                            // broke out and the last entry passed.
                            bAppInfoListValidated = true;
                        }
                        else
                        {
                            bAppInfoListValidated = false;
                            break;
                        }
                    }
                }

                // Also reached after a break above, and then this generic text is appended after
                // the specific one. For a missing client id, errorMessage becomes "ClientId cannot
                // be null. App info required to process this request was not received. " and
                // errorCode ends as 400, because the last call sets the status.
                if (!bAppInfoListValidated)
                {
                    SetErrorMsg(response.response, "App info required to process this request was not received.", HttpStatusCode.BadRequest);
                    return response;
                }

                // A set, non-zero id refers to an existing group; zero or unset means the group
                // must be created from the supplied group name.
                if (request.distSystemClientGroupInfo.clientGroup.isclientGroupIdSet)
                {
                    nClientGroupId = request.distSystemClientGroupInfo.clientGroup.clientGroupId;
                }

                if (nClientGroupId == 0)
                {
                    if (!request.distSystemClientGroupInfo.clientGroup.isclientGroupNameSet)
                    {
                        SetErrorMsg(response.response, "Request is not valid. Client group name cannot be null.", HttpStatusCode.InternalServerError);
                        return response;
                    }

                    // On success the new id is written back into the request's clientGroup.
                    // UpdateClientGroupInfo later sends that same clientGroup object and has to
                    // address the new group.
                    if (!CreateClientGroup(out nClientGroupId, ref genericResp, request.distSystemClientGroupInfo))
                    {
                        SetErrorMsg(response.response, "Failed to create a client group.", System.Net.HttpStatusCode.InternalServerError);
                        return response;
                    }

                    //We have got clientGroupId from the client response
                    request.distSystemClientGroupInfo.clientGroup.clientGroupId = nClientGroupId;
                }

                // A final guard so that no per-app work runs without a group id.
                if (nClientGroupId == 0)
                {
                    SetErrorMsg(response.response, "Failed to get ClientGroupId.", System.Net.HttpStatusCode.InternalServerError);
                    return response;
                }

                // The second pass does the work. Each iteration resets client id, name, content
                // and plan, so no values from the previous entry carry over.
                foreach (AppMsg.DistributedSystemAppInfo distributedSystemAppInfo in request.distSystemClientGroupInfo.distributedSystemAppInfoList)
                {
                    nClientId = 0;
                    sClientName = "";
                    sContent = "";
                    // Entries whose operation type is not set keep eUnSetOpType and are skipped
                    // below.
                    CommonMsg.OperationType operationType = CommonMsg.OperationType.eUnSetOpType;
                    planEntity = new CvEntitiesMsg.PlanEntity();

                    if (distributedSystemAppInfo.isoperationTypeSet)
                    {
                        operationType = distributedSystemAppInfo.operationType;
                    }

                    // Skipped entries still had to pass validation, which checks only their app id
                    // and content when no operation type is given.
                    if (operationType != CommonMsg.OperationType.eUnSetOpType)
                    {
                        nAppTypeId = distributedSystemAppInfo.appType.applicationId;

                        // Create has no client yet, so the client id stays 0 until
                        // CreatePseudoClient fills it in.
                        if (operationType != CommonMsg.OperationType.eCreate)
                        {
                            nClientId = distributedSystemAppInfo.appType.clientId;
                        }
                        
                        // Only the plan id is copied into a fresh PlanEntity, which
                        // UpdateSubClientProperties then attaches to the default subclient.
                        planEntity.planId = distributedSystemAppInfo.planEntity.planId;

                        // Content is looked up again with the same rules as in validation, this
                        // time from an sContent that was reset for this entry.
                        if (nAppTypeId == 81)
                        {
                            sContent = GetPropertyValue(distributedSystemAppInfo.properties, "Database Name");
                        }
                        else if (nAppTypeId == 301)
                        {
                            sContent = GetPropertyValue(distributedSystemAppInfo.properties, "Website Name");
                        }

                        switch (operationType)
                        {
                            case CommonMsg.OperationType.eCreate:
                                // The client is created first because the instance and subclient
                                // steps below both need its id and generated name.
                                if (!CreatePseudoClient(out nClientId, out sClientName, nAppTypeId, ref genericResp, distributedSystemAppInfo))
                                {
                                    SetErrorMsg(response.response, string.Format("Failed to create a client for {0}.", nAppTypeId), System.Net.HttpStatusCode.InternalServerError);
                                    return response;
                                }

                                CvEntitiesMsg.ClientEntity clientEntity = new CvEntitiesMsg.ClientEntity()
                                {
                                    clientId = nClientId,
                                    clientName = sClientName
                                };

                                // Recorded as soon as the client exists, so if the subclient
                                // content update below fails, the client is still associated with
                                // the group at the end.
                                listClientGroupAssociation.Add(clientEntity);

                                // Only app id 81 gets an explicit instance, created on the new
                                // client before its subclient is updated.
                                if (nAppTypeId == 81)
                                {
                                    if (!CreateInstance(out nInstanceId, out sInstanceName, nClientId, sClientName, nAppTypeId, ref genericResp, distributedSystemAppInfo))
                                    {
                                        SetErrorMsg(response.response, string.Format("Failed to create an instance for {0}.", nAppTypeId), System.Net.HttpStatusCode.InternalServerError);
                                        return response;
                                    }
                                }

                                // A content failure does not abort the request. The error is
                                // recorded, the flag is cleared and continue moves to the next
                                // entry, so the remaining entries and the group association still
                                // run before the failure is returned.
                                if (!UpdateSubClientProperties(nClientId, nLoggedInUserId, nLocaleId, sContent, ref genericResp, distributedSystemAppInfo, nAppTypeId, planEntity))
                                {
                                    SetErrorMsg(response.response, string.Format("Failed to set content for {0}.", nAppTypeId), System.Net.HttpStatusCode.InternalServerError);
                                    bSubclientUpdateStatus = false;
                                    continue;
                                }

                                break;
                            case CommonMsg.OperationType.eUpdate:
                                // Update first pushes the agent properties and then the subclient
                                // content and plan, both for the client id taken from the entry.
                                if (!SetAgentProperties(ref genericResp, distributedSystemAppInfo, nAppTypeId))
                                {
                                    SetErrorMsg(response.response, string.Format("Failed to set agent info for {0}.", nAppTypeId), System.Net.HttpStatusCode.InternalServerError);
                                    return response;
                                }

                                if (!UpdateSubClientProperties(nClientId, nLoggedInUserId, nLocaleId, sContent, ref genericResp, distributedSystemAppInfo, nAppTypeId, planEntity))
                                {
                                    SetErrorMsg(response.response, string.Format("Failed to set content for {0}.", nAppTypeId), System.Net.HttpStatusCode.InternalServerError);
                                    bSubclientUpdateStatus = false;
                                    continue;
                                }

                                break;
                            case CommonMsg.OperationType.eDelete:
                                // Delete releases the client's license and removes the client;
                                // unlike create and update, it does not touch subclients.
                                if (!DeleteClient(ref genericResp, distributedSystemAppInfo, nLoggedInUserId, nLocaleId))
                                {
                                    SetErrorMsg(response.response, string.Format("Failed to delete a client for {0}.", nAppTypeId), System.Net.HttpStatusCode.InternalServerError);
                                    return response;
                                }

                                bClientDeleted = true;
                                break;
                        }
                    }
                }

                //Update client group association
                //Do this only if any client is created.
                if (listClientGroupAssociation.Count > 0)
                {
                    // Adds every client created above to the group in one call; it is skipped when
                    // nothing was created.
                    if (!UpdateClientGroupInfo(ref genericResp, listClientGroupAssociation, request.distSystemClientGroupInfo))
                    {
                        SetErrorMsg(response.response, "Failed to update client group info.", System.Net.HttpStatusCode.InternalServerError);
                        return response;
                    }
                }

                // Reported only now so that a content failure on one entry does not stop the
                // others. By this point the message holds each per-entry text followed by this
                // one.
                if (!bSubclientUpdateStatus)
                {
                    SetErrorMsg(response.response, "Failed to update subclient info.", System.Net.HttpStatusCode.InternalServerError);
                    return response;
                }

                // Deleting the group is considered only when at least one client was removed in
                // this call.
                if (bClientDeleted)
                {
                    // Nullable so that "no entries seen" stays distinct from true and false. It
                    // ends true only if every entry is a delete: [delete, delete] gives true,
                    // while [delete, update] stops at false.
                    bool? bDeleteClientGroupFlag = null;

                    //Delete the client group only if every app info is a delete operation
                    foreach (AppMsg.DistributedSystemAppInfo distributedSystemAppInfo in request.distSystemClientGroupInfo.distributedSystemAppInfoList)
                    {
                        if (distributedSystemAppInfo.isoperationTypeSet && distributedSystemAppInfo.operationType == CommonMsg.OperationType.eDelete)
                        {
                            bDeleteClientGroupFlag = true;
                        }
                        else
                        {
                            bDeleteClientGroupFlag = false;
                            break;
                        }
                    }

                    // Short-circuit evaluation means DeleteClientGroup runs only when the flag is
                    // true; it uses the group id resolved above.
                    if (bDeleteClientGroupFlag != null && bDeleteClientGroupFlag == true && !DeleteClientGroup(ref genericResp, nClientGroupId, nLoggedInUserId, nLocaleId))
                    {
                        SetErrorMsg(response.response, string.Format("Failed to delete a client group {0}.", nClientGroupId), System.Net.HttpStatusCode.InternalServerError);
                        return response;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception is logged and rethrown as HandlerException with status
                // 500, code 1 and the exception's message, so the caller gets a handler error
                // instead of a partly filled response.
                Logger.Write(Severity.LOG_LEVEL_ERROR, ex);
                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, 1, ex.Message, null);
            }

            return response;
        }

        /// <summary>
        /// Sends a qoperation that creates the group as a distributed-system group and returns its
        /// new id through nClientGroupId. It returns true only when the reply is a
        /// PerformClientGroupResp carrying a non-zero group id. Any other reply shape returns false
        /// without a message and leaves the caller to report it, while messages from RunQCommand
        /// land in genericResp.
        /// </summary>
        private bool CreateClientGroup(out int nClientGroupId, ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemClientGroupInfo distributedSystemClientGroupInfo)
        {
            nClientGroupId = 0;
            string sXmlReq = "";
            object respObject;

            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Creating client group...");

            AppMsg.PerformClientGroupReq performClientGroupReq = new AppMsg.PerformClientGroupReq();
            AppMsg.ClientGroupInfo clientGroupInfo = new AppMsg.ClientGroupInfo();

            performClientGroupReq.clientGroupOperationType = AppMsg.ClientGroupOperationType.eCREATE;
            
            // Passes the caller's clientGroup object as is, so the name and any other fields from
            // the request are what the server receives.
            clientGroupInfo.clientGroup = distributedSystemClientGroupInfo.clientGroup;
            clientGroupInfo.isDistributedSystemClientGroup = true;

            performClientGroupReq.clientGroupDetail = clientGroupInfo;

            sXmlReq = XMLEncoder.encode(performClientGroupReq);

            if (RunQCommand(out respObject, ref genericResp, sXmlReq))
            {
                // RunQCommand returns true for any reply that is not an error-bearing generic
                // response, so the concrete type still has to be checked here.
                if (respObject is AppMsg.PerformClientGroupResp)
                {
                    AppMsg.PerformClientGroupResp perfClientGroupResp = (AppMsg.PerformClientGroupResp)respObject;

                    if (perfClientGroupResp.isclientGroupDetailSet && perfClientGroupResp.clientGroupDetail.isclientGroupSet && perfClientGroupResp.clientGroupDetail.clientGroup.isclientGroupIdSet)
                    {
                        nClientGroupId = perfClientGroupResp.clientGroupDetail.clientGroup.clientGroupId;
                        // A reply that sets the id to 0 counts as a failure, since every later
                        // step needs a real group id.
                        if (nClientGroupId == 0)
                        {
                            SetErrorMsg(genericResp, "Failed to get ClientGroupId.", System.Net.HttpStatusCode.InternalServerError);
                            return false;
                        }

                        Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Successfully created a client group [{0}]. Will proceed with further operations.", nClientGroupId));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Associates the clients created in this call with the group using the eADDASSOC
        /// operation. Success is a plain AppMsg.GenericResp reply; RunQCommand has already turned
        /// one with a positive error code into false, so a GenericResp reaching the type check
        /// means success. Any other reply type returns false.
        /// </summary>
        private bool UpdateClientGroupInfo(ref AppMsg.GenericResp genericResp, List<CvEntitiesMsg.ClientEntity> listClientGroupAssociation, AppMsg.DistributedSystemClientGroupInfo distributedSystemClientGroupInfo)
        {
            string sXmlReq = "";
            object respObject;

            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Updating client group info...");

            AppMsg.PerformClientGroupReq performClientGroupReq = new AppMsg.PerformClientGroupReq();
            AppMsg.ClientGroupInfo clientGroupInfo = new AppMsg.ClientGroupInfo();

            performClientGroupReq.clientGroupOperationType = AppMsg.ClientGroupOperationType.eADDASSOC;

            // Uses the request's clientGroup, which by this point holds the resolved or newly
            // created id.
            clientGroupInfo.clientGroup = distributedSystemClientGroupInfo.clientGroup;
            clientGroupInfo.isDistributedSystemClientGroup = true;
            clientGroupInfo.associatedClients = listClientGroupAssociation;

            performClientGroupReq.clientGroupDetail = clientGroupInfo;

            sXmlReq = XMLEncoder.encode(performClientGroupReq);

            if (RunQCommand(out respObject, ref genericResp, sXmlReq))
            {
                if (respObject is AppMsg.GenericResp)
                {
                    Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Successfully updated client group info for [{0}]. Will proceed with further operations.", distributedSystemClientGroupInfo.clientGroup.clientGroupId));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes a group through CVClient directly rather than through a qoperation, on behalf of
        /// the given user and locale. Two reply shapes count. For a DeleteClientGroupResponse, only
        /// the first per-entity result is inspected and a null or empty list counts as success; a
        /// GenericResp succeeds unless its error code is positive. Any other reply returns false,
        /// and a server error string, when present, is appended to genericResp.
        /// </summary>
        private bool DeleteClientGroup(ref AppMsg.GenericResp genericResp, int nClientGroupId, int nLoggedInUserId, int nLocaleId)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Deleting a client group ...");
            CVClient cvClient = new CVClient();

            CvEntitiesMsg.ClientGroupEntity clientGroupEntity = new CvEntitiesMsg.ClientGroupEntity()
            {
                clientGroupId = nClientGroupId
            };

            object respObject = cvClient.DeleteClientGroup(clientGroupEntity, nLoggedInUserId, nLocaleId);
            Logger.Write(Severity.LOG_LEVEL_DEBUG, respObject.ToString());

            if (respObject is AppMsg.DeleteClientGroupResponse)
            {
                AppMsg.DeleteClientGroupResponse deleteClientGroupResp = (AppMsg.DeleteClientGroupResponse)respObject;
                if (deleteClientGroupResp.response != null && deleteClientGroupResp.response.Count > 0)
                {
                    if (deleteClientGroupResp.response[0].errorCode > 0)
                    {
                        if (!string.IsNullOrEmpty(deleteClientGroupResp.response[0].errorString))
                        {
                            SetErrorMsg(genericResp, deleteClientGroupResp.response[0].errorString);
                        }

                        return false;
                    }
                }

                Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Successfully deleted a client group[{0}].", nClientGroupId));
                return true;
            }
            else if (respObject is AppMsg.GenericResp)
            {
                AppMsg.GenericResp genResp = (AppMsg.GenericResp)respObject;
                if (genResp.errorCode > 0)
                {
                    if (!string.IsNullOrEmpty(genResp.errorMessage))
                    {
                        SetErrorMsg(genericResp, genResp.errorMessage);
                    }

                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes a whole group: it loads the stored app entries, deletes each entry's client in
        /// list order, then deletes the group. The first failure returns with its message appended;
        /// clients deleted before it stay deleted and the group is kept. Returns the GenericResp
        /// itself, with errorCode 0 on success.
        /// </summary>
        public AppMsg.GenericResp DeleteDistributedSystemClientGroup(int nClientGroupId, int nLoggedInUserId, int nLocaleId)
        {
            AppMsg.GenericResp genericResp = new AppMsg.GenericResp();

            genericResp.errorCode = 0;
            genericResp.errorMessage = "";

            try
            {
                // The stored group definition is fetched for this user, so the client ids to
                // delete come from the server rather than from the caller.
                DistSystemWebHandler distributedSystemWebHandler = new DistSystemWebHandler();

                AppMsg.GetDistributedSystemClientGroupInfoResp distributedSystemClientGroupInfo = distributedSystemWebHandler.GetDistributedSystemClientGroupInfo(nLoggedInUserId, nClientGroupId);
                
                // Without group info nothing is deleted and the failure is reported with status
                // 400.
                if (distributedSystemClientGroupInfo == null || !distributedSystemClientGroupInfo.isdistSystemClientGroupInfoSet)
                {
                    SetErrorMsg(genericResp, "Failed to get client group info.", System.Net.HttpStatusCode.BadRequest);
                    return genericResp;
                }

                foreach (AppMsg.DistributedSystemAppInfo distributedSystemAppInfo in distributedSystemClientGroupInfo.distSystemClientGroupInfo.distributedSystemAppInfoList)
                {
                    //Delete client
                    if (!DeleteClient(ref genericResp, distributedSystemAppInfo, nLoggedInUserId, nLocaleId))
                    {
                        SetErrorMsg(genericResp, string.Format("Failed to delete a client for {0}.", distributedSystemAppInfo.appType.applicationId), System.Net.HttpStatusCode.InternalServerError);
                        return genericResp;
                    }
                }

                //Delete client group
                if (!DeleteClientGroup(ref genericResp, nClientGroupId, nLoggedInUserId, nLocaleId))
                {
                    SetErrorMsg(genericResp, string.Format("Failed to delete a client group {0}.", nClientGroupId), System.Net.HttpStatusCode.InternalServerError);
                    return genericResp;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.LOG_LEVEL_ERROR, ex);
                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, 1, ex.Message, null);
            }

            return genericResp;
        }

        /// <summary>
        /// Registers a new pseudo-client for one app entry and returns its id and generated name.
        /// For app id 81 the request is built as an Azure SQL virtual-server client; any other id
        /// is sent as a distributed-system client carrying the whole app entry. Returns true only
        /// for a CreatePseudoClientResponse whose entity has a non-zero client id.
        /// </summary>
        private bool CreatePseudoClient(out int nClientId, out string sClientName, int nAppTypeId, ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo)
        {
            nClientId = 0;
            sClientName = "";
            string sXmlReq = "";
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Creating a pseudo client ...");

            AppMsg.CreatePseudoClientRequest createPseudoClientReq = new AppMsg.CreatePseudoClientRequest();
            object respObject;

            AppMsg.PseudoClientsInfo pseudoClientsInfo = new AppMsg.PseudoClientsInfo();
            // The name is "DS" followed by a new GUID in its default hyphenated form, 38
            // characters in all, so each create gets a distinct name. The same name also serves as
            // the Azure server name and later as the instance's client name.
            sClientName = "DS" + System.Guid.NewGuid().ToString();

            CvEntitiesMsg.GenericEntity entity = new CvEntitiesMsg.GenericEntity();
            entity.clientName = sClientName;

            createPseudoClientReq.entity = entity;

            if (nAppTypeId == 81)
            {
                if (!BuildAzureSQLPseudoClientCreateReq(ref pseudoClientsInfo, sClientName, nAppTypeId, distributedSystemAppInfo))
                {
                    SetErrorMsg(genericResp, "Failed to get an Azure SQL pseudo client info", System.Net.HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                pseudoClientsInfo.clientType = AppMsg.ClientType.eDist_Sys_VSA;
                pseudoClientsInfo.distributedSystemProperties = distributedSystemAppInfo;
            }

            // The plan is attached only when the entry carries one; validation already required a
            // positive plan id for create.
            if (distributedSystemAppInfo.isplanEntitySet)
            {
                pseudoClientsInfo.plan = distributedSystemAppInfo.planEntity;
            }

            createPseudoClientReq.clientInfo = pseudoClientsInfo;
            sXmlReq = XMLEncoder.encode(createPseudoClientReq);

            if (RunQCommand(out respObject, ref genericResp, sXmlReq))
            {
                if (respObject is AppMsg.CreatePseudoClientResponse)
                {
                    AppMsg.CreatePseudoClientResponse createPseudoClientResp = (AppMsg.CreatePseudoClientResponse)respObject;
                    // A reply without a response body fails with no message of its own; the caller
                    // then adds "Failed to create a client for ...".
                    if (!createPseudoClientResp.isresponseSet)
                    {
                        return false;
                    }

                    // A positive server error code fails the call, and the server's error string
                    // is passed on only when it is set and not empty.
                    if (createPseudoClientResp.response.errorCode > 0)
                    {
                        if (createPseudoClientResp.response.iserrorStringSet && !string.IsNullOrEmpty(createPseudoClientResp.response.errorString))
                        {
                            SetErrorMsg(genericResp, createPseudoClientResp.response.errorString);
                        }

                        return false;
                    }

                    if (createPseudoClientResp.response.isentitySet && createPseudoClientResp.response.entity.isclientIdSet)
                    {
                        nClientId = createPseudoClientResp.response.entity.clientId;
                        if (nClientId == 0)
                        {
                            SetErrorMsg(genericResp, "Failed to get ClientId.", System.Net.HttpStatusCode.InternalServerError);
                            return false;
                        }

                        Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Successfully created a client [{0}]. Will proceed with further operations.", nClientId));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills pseudoClientsInfo for an Azure SQL virtual-server client: the client type, one app
        /// type with the given id, the access node as the only member server, and Azure resource
        /// details from the app entry. sServerName is the generated client name. Property and
        /// credential lookups fall back to an empty string and an empty UserPassword, so missing
        /// inputs reach the server as blanks instead of failing here. Always returns true.
        /// </summary>
        private bool BuildAzureSQLPseudoClientCreateReq(ref AppMsg.PseudoClientsInfo pseudoClientsInfo, string sServerName, int nAppTypeId, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Creating a pseudo client for sql");

            //PseudoClient creation Request
            pseudoClientsInfo.clientType = AppMsg.ClientType.eAzureSQL_VM;

            AppMsg.VirtualServerPseudoClientProperties virtualServerPseudoClientProp = new AppMsg.VirtualServerPseudoClientProperties()
            {
                appTypes = new List<CvEntitiesMsg.IDAEntity>()
                {
                    new CvEntitiesMsg.IDAEntity()
                    {
                        applicationId = nAppTypeId
                    }
                },
                virtualServerInstanceInfo = new AppMsg.VirtualServerInstance()
                {
                    vsInstanceType = CommonMsg.VSVendor.eMicrosoftSQLAzureServer,
                    associatedClients = new AppMsg.MemberServers()
                    {
                        memberServers = new List<AppMsg.MemberServer>()
                        {
                            new AppMsg.MemberServer()
                            {
                                // The access node named in the entry becomes the only member
                                // server; validation required its client id to be positive for
                                // create.
                                client = new CvEntitiesMsg.GenericEntity()
                                {
                                    clientId = distributedSystemAppInfo.accessNode.clientId,
                                    clientName = distributedSystemAppInfo.accessNode.clientName
                                }
                            }
                        }
                    },
                    azureResourceManager = new AppMsg.AzureResourceManager()
                    {
                        serverName = sServerName,
                        subscriptionId = GetPropertyValue(distributedSystemAppInfo.properties, "Azure Subscription Id"),
                        tenantId = GetPropertyValue(distributedSystemAppInfo.properties, "Azure Tenant Id"),
                        credentials = GetCredential(distributedSystemAppInfo.credentials, "Cloud User ID", "Cloud User Password")
                    }
                }
            };

            pseudoClientsInfo.virtualServerClientProperties = virtualServerPseudoClientProp;
            return true;
        }

        /// <summary>
        /// Pushes agent-level settings for an existing client's app, identified by the entry's
        /// appType. For app id 81 the settings are the Azure details from
        /// GetAzureSQLAgentProperties; for other ids the whole app entry is sent as
        /// distributed-system properties. Success is a SetAgentPropertiesResponse whose per-entity
        /// results all have code 0, or a plain GenericResp that RunQCommand did not flag as an
        /// error.
        /// </summary>
        private bool SetAgentProperties(ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo, int nAppTypeId)
        {
            string sXmlReq = "";
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Updating agent info ...");

            AppMsg.SetAgentPropertiesRequest setAgentPropertiesReq = new AppMsg.SetAgentPropertiesRequest();
            object respObject;

            AppMsg.IDAInfo agentProperties = new AppMsg.IDAInfo();
            agentProperties.idaEntity = distributedSystemAppInfo.appType;

            if (nAppTypeId == 81)
            {
                if (!GetAzureSQLAgentProperties(ref agentProperties, distributedSystemAppInfo))
                {
                    SetErrorMsg(genericResp, "Failed to get an Azure SQL agent properties", System.Net.HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                agentProperties.distributedSystemProperties = distributedSystemAppInfo;
            }

            setAgentPropertiesReq.agentProperties = agentProperties;
            sXmlReq = XMLEncoder.encode(setAgentPropertiesReq);

            if(RunQCommand(out respObject, ref genericResp, sXmlReq))
            {
                if (respObject is AppMsg.SetAgentPropertiesResponse)
                {
                    AppMsg.SetAgentPropertiesResponse setAgentPropertiesResp = (AppMsg.SetAgentPropertiesResponse)respObject;
                    // Any non-zero per-entity code fails here, negative ones included, and the
                    // first failing entity's error string is appended.
                    foreach (AppMsg.GenericEntityResponse genericEntityResp in setAgentPropertiesResp.response)
                    {
                        if (genericEntityResp.errorCode != 0)
                        {
                            SetErrorMsg(genericResp, genericEntityResp.errorString);
                            return false;
                        }
                    }

                    Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Successfully updated agent info for [{0}]. Will proceed with further operations.", distributedSystemAppInfo.appType.applicationId));

                    return true;
                }
                else if (respObject is AppMsg.GenericResp)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the agent's Azure settings from the entry: tenant, subscription and storage
        /// connection string from the properties, plus two credential pairs, one for the cloud
        /// account and one for the SQL instance. Missing values become empty strings or an empty
        /// UserPassword. Always returns true.
        /// </summary>
        private bool GetAzureSQLAgentProperties(ref AppMsg.IDAInfo agentProperties, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo)
        {
            AppMsg.SQL61Prop sql61Prop = new AppMsg.SQL61Prop()
            {
                azureInfo = new AppMsg.AzureInfo()
                {
                    azureTenantId = GetPropertyValue(distributedSystemAppInfo.properties, "Azure Tenant Id"),
                    azureSubscriptionId = GetPropertyValue(distributedSystemAppInfo.properties, "Azure Subscription Id"),
                    azureStorageConnectionString = GetPropertyValue(distributedSystemAppInfo.properties, "Azure Storage Connection String"),
                    azureCredentials = GetCredential(distributedSystemAppInfo.credentials, "Cloud User ID", "Cloud User Password"),
                    azureSqlInstanceCredentials = GetCredential(distributedSystemAppInfo.credentials, "Azure SQL Instance Username", "Azure SQL Instance Password")
                }
            };

            agentProperties.sql61Prop = sql61Prop;
            return true;
        }

        /// <summary>
        /// Removes the client named by the entry's appType.clientId. It first releases the client's
        /// license, then deletes the client through CVClient with a one-entity association. The
        /// result of the release call is not inspected, so deletion is attempted either way.
        /// Replies are judged as in DeleteClientGroup: only the first result of a
        /// DeleteClientResponse counts, a GenericResp passes unless its code is positive, and any
        /// other reply fails.
        /// </summary>
        private bool DeleteClient(ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo, int nLoggedInUserId, int nLocaleId)
        {
            object respObject;
            int nClientId = 0;
            string sClientName = "";
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Deleting a client ...");
            
            CVClient cvClient = new CVClient();

            nClientId = distributedSystemAppInfo.appType.clientId;
            // The client name is optional for the license release; without it an empty string is
            // passed.
            if (distributedSystemAppInfo.appType.isclientNameSet)
            {
                sClientName = distributedSystemAppInfo.appType.clientName;
            }

            // The license is released before the delete call, using the same user and locale.
            cvClient.ReleaseClientLicense(nLoggedInUserId, nLocaleId, nClientId, sClientName);

            AppMsg.Associations association = new AppMsg.Associations();

            CvEntitiesMsg.GenericEntity entity = new CvEntitiesMsg.GenericEntity();
            entity.entityType = 3;
            entity.clientId = nClientId;

            association.entity = new List<CvEntitiesMsg.GenericEntity>()
            {
                entity
            };

            respObject = cvClient.DeleteClient(association, nLoggedInUserId, nLocaleId);

            if (respObject is AppMsg.DeleteClientResponse)
            {
                AppMsg.DeleteClientResponse deleteClientResp = (AppMsg.DeleteClientResponse)respObject;
                if(deleteClientResp.response != null && deleteClientResp.response.Count > 0)
                {
                    if(deleteClientResp.response[0].errorCode > 0)
                    {
                        if(!string.IsNullOrEmpty(deleteClientResp.response[0].errorString))
                        {
                            SetErrorMsg(genericResp, deleteClientResp.response[0].errorString);
                        }

                        return false;
                    }
                }

                Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Successfully deleted a client [{0}]. Will proceed with further operations.", nClientId));
                return true;
            }
            else if (respObject is AppMsg.GenericResp)
            {
                AppMsg.GenericResp genResp = (AppMsg.GenericResp)respObject;
                if (genResp.errorCode > 0)
                {
                    if (!string.IsNullOrEmpty(genResp.errorMessage))
                    {
                        SetErrorMsg(genericResp, genResp.errorMessage);
                    }

                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the SQL Server instance on a newly created client; it is called only for app id
        /// 81. The instance name comes from the "SQL Server Name" property, and the server type is
        /// the Azure database engine with VSS off and native Azure authentication. The Azure
        /// details, credentials and the entry's plan id and name are attached. Returns true only
        /// when the reply carries a non-zero instance id, which is passed back through nInstanceId.
        /// </summary>
        private bool CreateInstance(out int nInstanceId, out string sInstanceName, int nClientId, string sClientName, int nAppTypeId, ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo)
        {
            nInstanceId = 0;
            sInstanceName = "";
            string sXmlReq = "";
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Creating an instance ...");

            AppMsg.CreateInstanceRequest createInsReq = new AppMsg.CreateInstanceRequest()
            {
                instanceProperties = new AppMsg.InstanceInformation()
                {
                    instance = new CvEntitiesMsg.InstanceEntity()
                    {
                        _type_ = CvEntitiesMsg.EntityType.eINSTANCE,
                        appName = "SQL Server",
                        applicationId = nAppTypeId,
                        clientId = nClientId,
                        clientName = sClientName,
                        instanceName = GetPropertyValue(distributedSystemAppInfo.properties, "SQL Server Name")
                    },
                    mssqlInstance = new AppMsg.MSSQLInstance()
                    {
                        serverType = "Azure DataBase Engine",
                        useVss = false,
                        azureInfo = new AppMsg.AzureInfo()
                        {
                            azureAuthenticationMethod = AppMsg.AzureAuthenticationMethod.eNative,
                            azureTenantId = GetPropertyValue(distributedSystemAppInfo.properties, "Azure Tenant Id"),
                            azureSubscriptionId = GetPropertyValue(distributedSystemAppInfo.properties, "Azure Subscription Id"),
                            azureStorageConnectionString = GetPropertyValue(distributedSystemAppInfo.properties, "Azure Storage Connection String"),
                            azureCredentials = GetCredential(distributedSystemAppInfo.credentials, "Cloud User ID", "Cloud User Password"),
                            azureSqlInstanceCredentials = GetCredential(distributedSystemAppInfo.credentials, "Azure SQL Instance Username", "Azure SQL Instance Password")
                        }
                    },
                    planEntity = new CvEntitiesMsg.PlanEntity()
                    {
                        planId = distributedSystemAppInfo.planEntity.planId,
                        planName = distributedSystemAppInfo.planEntity.planName
                    }
                }
            };

            object respObject;

            sXmlReq = XMLEncoder.encode(createInsReq);

            if (RunQCommand(out respObject, ref genericResp, sXmlReq))
            {
                if (respObject is AppMsg.CreateInstanceResponse)
                {
                    AppMsg.CreateInstanceResponse createInsResp = (AppMsg.CreateInstanceResponse)respObject;

                    // A reply without a response body counts as failure without a message; the
                    // caller adds its own.
                    if (!createInsResp.isresponseSet)
                    {
                        return false;
                    }

                    if (createInsResp.response.errorCode > 0)
                    {
                        if (createInsResp.response.iserrorStringSet && !string.IsNullOrEmpty(createInsResp.response.errorString))
                        {
                            SetErrorMsg(genericResp, createInsResp.response.errorString);
                        }

                        return false;
                    }

                    if (createInsResp.isresponseSet && createInsResp.response.isentitySet && createInsResp.response.entity.isinstanceIdSet)
                    {
                        nInstanceId = createInsResp.response.entity.instanceId;
                        if (nInstanceId == 0)
                        {
                            SetErrorMsg(genericResp, "Failed to get an instanceId.", System.Net.HttpStatusCode.InternalServerError);
                            return false;
                        }

                        Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Successfully created an instance [{0}]. Will proceed with further operations.", nInstanceId));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Points a client's default subclient at the given content and plan. It lists all
        /// subclients of the client through CVSubclient, takes the first one flagged as default,
        /// and sends an update built by BuildUpdateSubclientPropRequest through RunQCommand. It
        /// fails with a message when the listing is null, reports a positive error, or has no
        /// default subclient. The update succeeds on an UpdateSubClientPropertiesResponse whose
        /// first result has no positive error code, or on a plain GenericResp that RunQCommand did
        /// not flag.
        /// </summary>
        public bool UpdateSubClientProperties(int nClientId, int nLoggedInUserId, int nLocaleId, string sContent, ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo, int nAppTypeId, CvEntitiesMsg.PlanEntity planEntity)
        {
            object respObject;
            string sXmlReq = "";
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Updating subclient info.");
            CVSubclient cvSubClientHandler = new CVSubclient();

            AppMsg.GetSubClientPropertiesRequest subClientReq = new AppMsg.GetSubClientPropertiesRequest()
            {
                association = new AppMsg.Associations()
                {
                    entity = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        new CvEntitiesMsg.GenericEntity()
                        {
                            entityType = 3,
                            clientId = nClientId
                        }
                    }
                }
            };

            respObject = cvSubClientHandler.GetAllSubclientsForClient(subClientReq);

            AppMsg.GetSubClientPropertiesResponse subclientPropResp = null;

            // The listing goes through CVSubclient, not RunQCommand, so the null reply has to be
            // checked here.
            if(respObject == null)
            {
                SetErrorMsg(genericResp, "Failed to get Subclient information.", System.Net.HttpStatusCode.InternalServerError);
                return false;
            }
            
            // Only the first listed error is examined. A reply of any other type leaves
            // subclientPropResp null, and the default-subclient search below then turns that into
            // a failure.
            if (respObject is AppMsg.GetSubClientPropertiesResponse)
            {
                subclientPropResp = (AppMsg.GetSubClientPropertiesResponse)respObject;
                if (subclientPropResp.errors != null && subclientPropResp.errors.Count > 0)
                {
                    if (subclientPropResp.errors[0].errorCode > 0)
                    {
                        if (!string.IsNullOrEmpty(subclientPropResp.errors[0].errorString))
                        {
                            SetErrorMsg(genericResp, subclientPropResp.errors[0].errorString);
                        }

                        return false;
                    }
                }
            }

            CvEntitiesMsg.SubClientEntity subclientEntity = null;
            if ((subclientPropResp != null) && subclientPropResp.issubClientPropertiesSet)
            {
                foreach (AppMsg.SubClientInfo subclientInfo in subclientPropResp.subClientProperties)
                {
                    if (subclientInfo.iscommonPropertiesSet)
                    {
                        AppMsg.SubClientCommonProp subClientCommonProp = subclientInfo.commonProperties;

                        //Pickup Default Subclient always
                        if (subClientCommonProp.isisDefaultSubclientSet && subClientCommonProp.isDefaultSubclient && subclientInfo.issubClientEntitySet)
                        {
                            // The first default subclient wins. Its entity, including its ids and
                            // application id, is reused as the update target.
                            subclientEntity = subclientInfo.subClientEntity;
                            break;
                        }
                    }
                }
            }

            if(subclientEntity == null)
            {
                SetErrorMsg(genericResp, "Failed to get Subclient information.", System.Net.HttpStatusCode.InternalServerError);
                return false;
            }

            //Build update subclient prop request
            sXmlReq = XMLEncoder.encode(BuildUpdateSubclientPropRequest(subclientEntity, sContent, planEntity));

            if(RunQCommand(out respObject, ref genericResp, sXmlReq))
            {
                if (respObject is AppMsg.UpdateSubClientPropertiesResponse)
                {
                    AppMsg.UpdateSubClientPropertiesResponse updateSubclientPropResponse = (AppMsg.UpdateSubClientPropertiesResponse)respObject;
                    if (updateSubclientPropResponse.response != null && updateSubclientPropResponse.response.Count > 0)
                    {
                        if (updateSubclientPropResponse.response[0].errorCode > 0)
                        {
                            if (!string.IsNullOrEmpty(updateSubclientPropResponse.response[0].errorString))
                            {
                                SetErrorMsg(genericResp, updateSubclientPropResponse.response[0].errorString);
                            }

                            return false;
                        }
                    }

                    Logger.Write(Severity.LOG_LEVEL_DEBUG, string.Format("Successfully updated content for [{0}]. ", subclientEntity.subclientId));
                    return true;
                }
                else if (respObject is AppMsg.GenericResp)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the update request for one subclient, always setting the plan. For a subclient
        /// whose application id is 81, auto-discovery is turned off and one database entry named
        /// sContent is sent with list operation eADD; for example, sContent "SalesDb" yields a
        /// single SubClientContents whose databaseName is "SalesDb". For any other application id
        /// only the plan is sent and sContent is not used. The association names the subclient by
        /// id with entity type eSUBCLIENT.
        /// </summary>
        public AppMsg.UpdateSubClientPropertiesRequest BuildUpdateSubclientPropRequest(CvEntitiesMsg.SubClientEntity subclientEntity, string sContent, CvEntitiesMsg.PlanEntity planEntity)
        {
            AppMsg.SubClientInfo subclientInfo = new AppMsg.SubClientInfo();
            subclientInfo.subClientEntity = subclientEntity;
            subclientInfo.planEntity = planEntity;

            // The branch depends on the application id that the subclient listing returned, not on
            // the app id the caller passed in.
            if (subclientEntity.applicationId == 81)
            {
                subclientInfo.mssqlSubClientProp = new AppMsg.MSSQLSubclientProp()
                {
                    disableAutoDiscovery = true
                };

                subclientInfo.content = new List<AppMsg.SubClientContents>()
                {
                    new AppMsg.SubClientContents()
                    {
                        mssqlDbContent = new AppMsg.MSSQLDBInfo()
                        {
                            databaseName = sContent
                        }
                    }
                };

                subclientInfo.contentOperationType = AppMsg.ListOperationType.eADD;
            }

            AppMsg.UpdateSubClientPropertiesRequest updateSubclientPropReq = new AppMsg.UpdateSubClientPropertiesRequest()
            {
                subClientProperties = subclientInfo,
                association = new AppMsg.Associations()
                {
                    entity = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        new CvEntitiesMsg.GenericEntity()
                        {
                            _type_ = CvEntitiesMsg.EntityType.eSUBCLIENT,
                            subclientId = subclientEntity.subclientId
                        }
                    }
                }
            };

            return updateSubclientPropReq;
        }

        /// <summary>
        /// Queues a full backup for every app in the group through the shared task driver.
        /// </summary>
        public AppMsg.GenericResp BackupDistributedSystemClientGroup(int nClientGroupId, int nLoggedInUserId, int nCurrentLocaleId)
        {
            return CreateTasksForDistSystemClientGroup(nClientGroupId, nLoggedInUserId, nCurrentLocaleId, bBackup: true);
        }

        /// <summary>
        /// Queues a restore for every app in the group: database-level SQL restore for app id 81
        /// and in-place subclient restore for other ids.
        /// </summary>
        public AppMsg.GenericResp RestoreDistributedSystemClientGroup(int nClientGroupId, int nLoggedInUserId, int nCurrentLocaleId)
        {
            return CreateTasksForDistSystemClientGroup(nClientGroupId, nLoggedInUserId, nCurrentLocaleId, bRestore: true);
        }

        /// <summary>
        /// Shared driver for backup and restore. It validates the stored group info, then builds
        /// and submits one task per app entry in list order. It stops at the first failure, so jobs
        /// already submitted for earlier entries keep going while the response reports the error.
        /// With both flags false it fails on the first entry because no request gets built; with an
        /// empty app list it submits nothing and returns errorCode 0.
        /// </summary>
        public AppMsg.GenericResp CreateTasksForDistSystemClientGroup(int nClientGroupId, int nLoggedInUserId, int nCurrentLocaleId, bool bBackup = false, bool bRestore = false)
        {
            AppMsg.GenericResp genericResp = new AppMsg.GenericResp();

            genericResp.errorCode = 0;
            genericResp.errorMessage = "";

            try
            {
                // The validated group info comes back through the out parameter, so the task loop
                // uses the same data that passed the checks.
                if (!ValidateDistSystemClientGroupInfoForTaskReq(out AppMsg.GetDistributedSystemClientGroupInfoResp distributedSystemClientGroupInfo, ref genericResp, nClientGroupId, nLoggedInUserId))
                {
                    SetErrorMsg(genericResp, string.Format("Failed to get client group info for {0}.", nClientGroupId), System.Net.HttpStatusCode.InternalServerError);
                    return genericResp;
                }

                foreach (AppMsg.DistributedSystemAppInfo distributedSystemAppInfo in distributedSystemClientGroupInfo.distSystemClientGroupInfo.distributedSystemAppInfoList)
                {
                    if (!CreateTaskForDistSystemApp(ref genericResp, distributedSystemAppInfo, distributedSystemAppInfo.appType.applicationId, nLoggedInUserId, bBackup: bBackup, bRestore: bRestore))
                    {
                        SetErrorMsg(genericResp, string.Format("Failed to create a task for {0}.", distributedSystemAppInfo.appType.applicationId), System.Net.HttpStatusCode.InternalServerError);
                        return genericResp;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.LOG_LEVEL_ERROR, ex);
                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, 1, ex.Message, null);
            }

            return genericResp;
        }

        /// <summary>
        /// Builds the task request for one app and submits it. Backup wins when both flags are set,
        /// and the backup path reads the app id from the entry instead of nAppTypeId. Restore uses
        /// the SQL database-level request for app id 81 and the in-place subclient restore for
        /// every other id.
        /// </summary>
        public bool CreateTaskForDistSystemApp(ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo, int nAppTypeId, int nLoggedInUserId, bool bBackup, bool bRestore)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Creating task ...");
            // Stays null unless a builder below replaces it through its ref parameter.
            TMMsgMsg.CreateTaskReq createTaskReq = null;

            if (bBackup)
            {
                if (!BuildBackupTaskReq(ref createTaskReq, ref genericResp, distributedSystemAppInfo, distributedSystemAppInfo.appType.applicationId))
                {
                    SetErrorMsg(genericResp, string.Format("Failed to create a backup task for {0}.", distributedSystemAppInfo.appType.applicationId), System.Net.HttpStatusCode.InternalServerError);
                    return false;
                }
            }
            else if (bRestore)
            {
                if (nAppTypeId == 81)
                {
                    if (!BuildSQLRestoreTaskReq(ref createTaskReq, ref genericResp, distributedSystemAppInfo, nAppTypeId, nLoggedInUserId))
                    {
                        SetErrorMsg(genericResp, "Failed to get SQL restore request.", System.Net.HttpStatusCode.InternalServerError);
                        return false;
                    }
                }
                else
                {
                    if (!BuildRestoreTaskReq(ref createTaskReq, ref genericResp, distributedSystemAppInfo, nAppTypeId, nLoggedInUserId))
                    {
                        SetErrorMsg(genericResp, "Failed to get restore request.", System.Net.HttpStatusCode.InternalServerError);
                        return false;
                    }
                }
            }

            // Covers the case where neither flag is set and the request stays null; this returns
            // false without adding a message.
            if (createTaskReq == null || !createTaskReq.istaskInfoSet)
            {
                return false;
            }

            return CreateTask(ref genericResp, createTaskReq);
        }

        /// <summary>
        /// Builds a task that starts one normal full backup of the entry's subclient, identified by
        /// the client, subclient, backupset and instance ids stored in the entry. It does not write
        /// genericResp and always returns true.
        /// </summary>
        public bool BuildBackupTaskReq(ref TMMsgMsg.CreateTaskReq createTaskReq, ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo, int nAppTypeId)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Creating a backup task req...");
            createTaskReq = new TMMsgMsg.CreateTaskReq()
            {
                taskInfo = new TMMsgMsg.TaskInfo()
                {
                    task = new TMMsgMsg.Task()
                    {
                        taskType = TMMsgMsg.TaskType.eINITIATE
                    },
                    associations = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        new CvEntitiesMsg.GenericEntity()
                        {
                            _type_ = CvEntitiesMsg.EntityType.eSUBCLIENT,
                            applicationId = nAppTypeId,
                            clientId = distributedSystemAppInfo.appType.clientId,
                            subclientId = distributedSystemAppInfo.subClientEntity.subclientId,
                            backupsetId = distributedSystemAppInfo.subClientEntity.backupsetId,
                            instanceId = distributedSystemAppInfo.subClientEntity.instanceId
                        }
                    },
                    subTasks = new List<TMMsgMsg.SubTaskInfo>()
                    {
                        new TMMsgMsg.SubTaskInfo()
                        {
                            subTask = new TMMsgMsg.SubTask()
                            {
                                subTaskType = TMMsgMsg.SubTaskType.eNORMAL,
                                operationType = TMMsgMsg.TaskOperationType.eBACKUP
                            },
                            options = new TMMsgMsg.JobOption()
                            {
                                backupOpts = new TMMsgMsg.BackupOption()
                                {
                                    backupLevel = TMMsgMsg.BackupLevel.eFULL
                                }
                            }
                        }
                    }
                }
            };

            return true;
        }

        /// <summary>
        /// Builds a database-level SQL restore of the database named by the entry's "Database Name"
        /// property, onto the same client and instance it came from. It first asks the server for
        /// that database's restore options, then turns each returned device item into the device
        /// and deviceInfo strings. The access node, when set, becomes the proxy client. Fails with
        /// a message when the options call fails or returns no device items.
        /// </summary>
        public bool BuildSQLRestoreTaskReq(ref TMMsgMsg.CreateTaskReq createTaskReq, ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo, int nAppTypeId, int nLoggedInUserId)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Creating restore task ...");

            // These three lists become the SQL restore option lists; each device item adds one
            // string to device and one to deviceInfo.
            List<string> device = new List<string>();
            List<string> deviceInfo = new List<string>();
            List<string> database = new List<string>();
            // Stays 0 when the entry has no access node client id, and that 0 is then sent as the
            // proxy client id.
            int nProxyClientId = 0;
            ApiMsg.GetSQLRestoreOptionsResponse getSQLRestoreOptionsResp;

            // The same name serves as both the backed-up source and the restore target, so the
            // restore writes back over the original database name.
            string sDatabaseName = GetPropertyValue(distributedSystemAppInfo.properties, "Database Name");

            if (!GetSQLRestoreOptions(out getSQLRestoreOptionsResp, ref genericResp, sDatabaseName, distributedSystemAppInfo, distributedSystemAppInfo.appType.applicationId, nLoggedInUserId) || getSQLRestoreOptionsResp == null || !getSQLRestoreOptionsResp.issqlDbdeviceItemSet)
            {
                SetErrorMsg(genericResp, string.Format("Failed to get SQL restore options for {0}.", distributedSystemAppInfo.appType.applicationId), System.Net.HttpStatusCode.InternalServerError);
                return false;
            }

            // This single-entry list is passed as both database and restoreSource below, so the
            // two options share one list instance.
            database.Add(sDatabaseName);

            if(distributedSystemAppInfo.isaccessNodeSet && distributedSystemAppInfo.accessNode.isclientIdSet)
            {
                nProxyClientId = distributedSystemAppInfo.accessNode.clientId;
            }
            
            foreach (ApiMsg.SQLDbDevicesItem sqlDbDeviceInfo in getSQLRestoreOptionsResp.sqlDbdeviceItem)
            {
                // With source database "db1", logical name "db1_data" and file name "db1.mdf",
                // sFileName is "\db1.mdf" and the device entry is
                // "|db1|#12!db1|#12!db1_data|#12!\db1.mdf|#12!\db1.mdf", with the file name
                // appearing twice.
                string sFileName = "\\" + sqlDbDeviceInfo.fileName;
                device.Add("|" + string.Join("|#12!", new string[] { sqlDbDeviceInfo.sqlDBInfo.databaseName, sDatabaseName, sqlDbDeviceInfo.logicalFileName, sFileName, sFileName }));
                // Each deviceInfo entry has eight tab-separated fields plus a trailing tab:
                // database id, source name, device id, a single space, file name, logical name,
                // maximum size and target name. For database id 7, device id 1 and size 1024 it is
                // "7\tdb1\t1\t \t\db1.mdf\tdb1_data\t1024\tdb1\t".
                deviceInfo.Add(string.Join("\t", new string[] { sqlDbDeviceInfo.sqlDBInfo.databaseId.ToString(), sqlDbDeviceInfo.sqlDBInfo.databaseName, sqlDbDeviceInfo.id.ToString(), " ", sFileName, sqlDbDeviceInfo.logicalFileName, sqlDbDeviceInfo.fileMaxSize.ToString(), sDatabaseName }) + "\t");
            }

            createTaskReq = new TMMsgMsg.CreateTaskReq()
            {
                taskInfo = new TMMsgMsg.TaskInfo()
                {
                    task = new TMMsgMsg.Task()
                    {
                        taskType = TMMsgMsg.TaskType.eINITIATE,
                        initiatedFrom = TMMsgMsg.InitFromType.eCOMMCELL
                    },
                    associations = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        new CvEntitiesMsg.GenericEntity()
                        {
                            // Unlike the backup and generic restore requests, the association here
                            // is typed as an instance, though it still carries the subclient and
                            // backupset ids.
                            _type_ = CvEntitiesMsg.EntityType.eINSTANCE,
                            applicationId = nAppTypeId,
                            clientId = distributedSystemAppInfo.appType.clientId,
                            subclientId = distributedSystemAppInfo.subClientEntity.subclientId,
                            backupsetId = distributedSystemAppInfo.subClientEntity.backupsetId,
                            instanceId = distributedSystemAppInfo.subClientEntity.instanceId
                        }
                    },
                    subTasks = new List<TMMsgMsg.SubTaskInfo>()
                    {
                        new TMMsgMsg.SubTaskInfo()
                        {
                            // The SQL options overwrite the existing database, drop open
                            // connections to it, turn off point-in-time restore and use the device
                            // lists built above; the destination is the same client and instance.
                            subTask = new TMMsgMsg.SubTask()
                            {
                                subTaskType = TMMsgMsg.SubTaskType.eRESTORE,
                                operationType = TMMsgMsg.TaskOperationType.eRESTORE
                            },
                            options = new TMMsgMsg.JobOption()
                            {
                                restoreOptions = new TMMsgMsg.RestoreOption()
                                {
                                    browseOption = new TMMsgMsg.BrowseOption()
                                    {
                                        commCellId = 2,
                                        backupset = new CvEntitiesMsg.BackupSetEntity()
                                        {
                                            clientId = distributedSystemAppInfo.appType.clientId,
                                        },
                                        mediaOption = new TMMsgMsg.MediaBrowseOption()
                                        {
                                            copyPrecedence = new TMMsgMsg.CopyPrecedence()
                                            {
                                                copyPrecedenceApplicable = false
                                            }

                                        }
                                    },
                                    destination = new TMMsgMsg.RestoreDestination()
                                    {
                                        destClient = new CvEntitiesMsg.ClientEntity()
                                        {
                                            clientId = distributedSystemAppInfo.appType.clientId
                                        },
                                        destinationInstance = new CvEntitiesMsg.InstanceEntity()
                                        {
                                            applicationId = nAppTypeId,
                                            clientId = distributedSystemAppInfo.appType.clientId,
                                            instanceId = distributedSystemAppInfo.subClientEntity.instanceId
                                        }
                                    },
                                    sqlServerRstOption = new TMMsgMsg.SqlServerRstOption()
                                    {
                                        overWrite = true,
                                        dropConnectionsToDatabase = true,
                                        allowDatabaseOverwrite = true,
                                        pointOfTimeRst = false,
                                        sqlRestoreType = TMMsgMsg.SqlRestoreType.eDatabaseLevel,
                                        device = device,
                                        deviceInfo = deviceInfo,
                                        database = database,
                                        restoreSource = database,
                                        proxyClient = new CvEntitiesMsg.GenericEntity()
                                        {
                                            clientId = nProxyClientId
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            return true;
        }

        /// <summary>
        /// Asks the server, as the logged-in user, which backed-up device files make up the named
        /// database on the entry's source instance for a database restore. It returns true with the
        /// reply in getSQLRestoreOptionsResp only when the reply has the expected type; otherwise
        /// the out value stays null.
        /// </summary>
        public bool GetSQLRestoreOptions(out ApiMsg.GetSQLRestoreOptionsResponse getSQLRestoreOptionsResp, ref AppMsg.GenericResp genericResp, string sDatabaseName, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo, int nAppTypeId, int nLoggedInUserId)
        {
            string sXmlReq = "";
            getSQLRestoreOptionsResp = null;

            sXmlReq = XMLEncoder.encode(new ApiMsg.GetSQLRestoreOptionsRequest()
            {
                userId = nLoggedInUserId,
                sourceInstanceId = distributedSystemAppInfo.subClientEntity.instanceId,
                restoreType = ApiMsg.MSSQLRestoreOperationType.eDATABASE_RST,
                restoreDbType = 0,
                selectedDatabases = new List<AppMsg.SQLDatabaseInfo>()
                {
                    new AppMsg.SQLDatabaseInfo()
                    {
                        databaseName = sDatabaseName
                    }
                }
            });

            // The typed reply is not checked for error fields here; the caller also requires
            // device items to be present before using it.
            if (RunQCommand(out object respObject, ref genericResp, sXmlReq))
            {
                if (respObject is ApiMsg.GetSQLRestoreOptionsResponse)
                {
                    getSQLRestoreOptionsResp = (ApiMsg.GetSQLRestoreOptionsResponse)respObject;
                    
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds an in-place restore of the entry's subclient onto the same client, backupset and
        /// subclient. It uses one stream, overwrites existing files, restores ACLs, and browses the
        /// backupset with a time range whose from and to times are both 0. Always returns true.
        /// </summary>
        public bool BuildRestoreTaskReq(ref TMMsgMsg.CreateTaskReq createTaskReq, ref AppMsg.GenericResp genericResp, AppMsg.DistributedSystemAppInfo distributedSystemAppInfo, int nAppTypeId, int nLoggedInUserId)
        {
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Creating restore task ...");

            createTaskReq = new TMMsgMsg.CreateTaskReq()
            {
                taskInfo = new TMMsgMsg.TaskInfo()
                {
                    task = new TMMsgMsg.Task()
                    {
                        taskType = TMMsgMsg.TaskType.eINITIATE,
                        initiatedFrom = TMMsgMsg.InitFromType.eCOMMCELL
                    },
                    associations = new List<CvEntitiesMsg.GenericEntity>()
                    {
                        new CvEntitiesMsg.GenericEntity()
                        {
                            _type_ = CvEntitiesMsg.EntityType.eSUBCLIENT,
                            applicationId = nAppTypeId,
                            clientId = distributedSystemAppInfo.appType.clientId,
                            subclientId = distributedSystemAppInfo.subClientEntity.subclientId,
                            backupsetId = distributedSystemAppInfo.subClientEntity.backupsetId,
                            instanceId = distributedSystemAppInfo.subClientEntity.instanceId
                        }
                    },
                    subTasks = new List<TMMsgMsg.SubTaskInfo>()
                    {
                        new TMMsgMsg.SubTaskInfo()
                        {
                            subTask = new TMMsgMsg.SubTask()
                            {
                                subTaskType = TMMsgMsg.SubTaskType.eRESTORE,
                                operationType = TMMsgMsg.TaskOperationType.eRESTORE
                            },
                            options = new TMMsgMsg.JobOption()
                            {
                                restoreOptions = new TMMsgMsg.RestoreOption()
                                {
                                    commonOptions = new TMMsgMsg.RestoreCommonOptions()
                                    {
                                        overwriteFiles = true,
                                        preserveLevel = 1,
                                        stripLevel = 0,
                                        restoreACLs = true,
                                        isFromBrowseBackup = true
                                    },
                                    browseOption = new TMMsgMsg.BrowseOption()
                                    {
                                        commCellId = 2,
                                        browseJobCommCellId = 2,
                                        backupset = new CvEntitiesMsg.BackupSetEntity()
                                        {
                                            clientId = distributedSystemAppInfo.appType.clientId,
                                            backupsetId = distributedSystemAppInfo.subClientEntity.backupsetId
                                        },
                                        mediaOption = new TMMsgMsg.MediaBrowseOption()
                                        {
                                            copyPrecedence = new TMMsgMsg.CopyPrecedence()
                                            {
                                                copyPrecedenceApplicable = false
                                            }

                                        },
                                        timeRange = new CvEntitiesMsg.CVTimeRange()
                                        {
                                            _type_ = CvEntitiesMsg.EntityType.eTIME_RANGES,
                                            fromTime = 0,
                                            toTime = 0
                                        }

                                    },
                                    destination = new TMMsgMsg.RestoreDestination()
                                    {
                                        destClient = new CvEntitiesMsg.ClientEntity()
                                        {
                                            clientId = distributedSystemAppInfo.appType.clientId
                                        },
                                        inPlace = true,
                                        noOfStreams = 1,
                                        destinationSubclient = new CvEntitiesMsg.SubClientEntity()
                                        {
                                            _type_ = CvEntitiesMsg.EntityType.eSUBCLIENT,
                                            applicationId = nAppTypeId,
                                            clientId = distributedSystemAppInfo.appType.clientId,
                                            subclientId = distributedSystemAppInfo.subClientEntity.subclientId,
                                            backupsetId = distributedSystemAppInfo.subClientEntity.backupsetId,
                                            instanceId = distributedSystemAppInfo.subClientEntity.instanceId
                                        }
                                    },
                                }
                            }
                        }
                    }
                }
            };

            return true;
        }

        //Check mandatory parameters
        public bool ValidateDistSystemClientGroupInfoForTaskReq(out AppMsg.GetDistributedSystemClientGroupInfoResp distributedSystemClientGroupInfo, ref AppMsg.GenericResp genericResp, int nClientGroupId, int nLoggedInUserId)
        {
            distributedSystemClientGroupInfo = null;
            // Starts true, unlike the create path, so a group whose app list is flagged as not set
            // passes with no entries checked.
            bool bAppInfoListValidated = true;
            try
            {
                // Id 0 is rejected with status 400 before any lookup.
                if (nClientGroupId == 0)
                {
                    SetErrorMsg(genericResp, "ClientGroupId cannot be null.", System.Net.HttpStatusCode.BadRequest);
                    return false;
                }

                DistSystemWebHandler distributedSystemWebHandler = new DistSystemWebHandler();

                distributedSystemClientGroupInfo = distributedSystemWebHandler.GetDistributedSystemClientGroupInfo(nLoggedInUserId, nClientGroupId);

                if (distributedSystemClientGroupInfo == null || !distributedSystemClientGroupInfo.isdistSystemClientGroupInfoSet)
                {
                    SetErrorMsg(genericResp, "Failed to get client group info.", System.Net.HttpStatusCode.BadRequest);
                    return false;
                }

                string sContent = "";
                
                if (distributedSystemClientGroupInfo.distSystemClientGroupInfo.isdistributedSystemAppInfoListSet)
                {
                    foreach (AppMsg.DistributedSystemAppInfo distributedSystemAppInfo in distributedSystemClientGroupInfo.distSystemClientGroupInfo.distributedSystemAppInfoList)
                    {
                        if (distributedSystemAppInfo.isappTypeSet && distributedSystemAppInfo.appType.isapplicationIdSet && distributedSystemAppInfo.appType.applicationId > 0)
                        {
                            // The content rules match the create path: 81 needs "Database Name"
                            // and 301 needs "Website Name".
                            if (distributedSystemAppInfo.appType.applicationId == 81)
                            {
                                sContent = GetPropertyValue(distributedSystemAppInfo.properties, "Database Name");
                            }
                            else if (distributedSystemAppInfo.appType.applicationId == 301)
                            {
                                sContent = GetPropertyValue(distributedSystemAppInfo.properties, "Website Name");
                            }

                            if (string.IsNullOrWhiteSpace(sContent))
                            {
                                SetErrorMsg(genericResp, string.Format("Content not set for {0}.", distributedSystemAppInfo.appType.applicationId), System.Net.HttpStatusCode.InternalServerError);
                                bAppInfoListValidated = false;
                                break;
                            }

                            if(!distributedSystemAppInfo.issubClientEntitySet || !distributedSystemAppInfo.subClientEntity.issubclientIdSet || !distributedSystemAppInfo.subClientEntity.isbackupsetIdSet || !distributedSystemAppInfo.subClientEntity.isinstanceIdSet)
                            {
                                SetErrorMsg(genericResp, string.Format("subClientEntity not set for {0}.", distributedSystemAppInfo.appType.applicationId), System.Net.HttpStatusCode.InternalServerError);
                                bAppInfoListValidated = false;
                                break;
                            }

                            // The access node is required for every app type, though among the
                            // task builders only the SQL restore reads it, as the proxy client.
                            if (!distributedSystemAppInfo.isaccessNodeSet || !distributedSystemAppInfo.accessNode.isclientIdSet)
                            {
                                SetErrorMsg(genericResp, string.Format("Access node not set for {0}.", distributedSystemAppInfo.appType.applicationId), System.Net.HttpStatusCode.InternalServerError);
                                bAppInfoListValidated = false;
                                break;
                            }

                            bAppInfoListValidated = true;
                        }
                        else
                        {
                            bAppInfoListValidated = false;
                            break;
                        }
                    }
                }

                return bAppInfoListValidated;
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup or checks are logged and rethrown as HandlerException
                // with status 500.
                Logger.Write(Severity.LOG_LEVEL_ERROR, ex);
                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, 1, ex.Message, null);
            }
        }

        /// <summary>
        /// Submits a built task through RunQCommand and treats it as started only when the reply is
        /// a CreateTaskResp listing at least one job id; each job id is logged. A reply without job
        /// ids returns false without a message, so the caller's text is then the only explanation.
        /// </summary>
        public bool CreateTask(ref AppMsg.GenericResp genericResp, TMMsgMsg.CreateTaskReq createTaskReq)
        {
            string sXmlReq = "";
            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Creating task req...");

            sXmlReq = XMLEncoder.encode(createTaskReq);

            if (RunQCommand(out object respObject, ref genericResp, sXmlReq))
            {
                if (respObject is TMMsgMsg.CreateTaskResp)
                {
                    TMMsgMsg.CreateTaskResp createTaskResp = (TMMsgMsg.CreateTaskResp)respObject;

                    if (createTaskResp.isjobIdsSet && createTaskResp.jobIds.Count > 0)
                    {
                        foreach (string sJobId in createTaskResp.jobIds)
                        {
                            Logger.Write(Severity.LOG_LEVEL_DEBUG, "Successfully submitted a job [" + sJobId + "]. ");
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Every XML qoperation in this class goes through here. It sends xmlReq with command type
        /// "qoperation execute" through a new CVWebHandlerQAPI and returns the raw reply in
        /// respObj. A null reply fails with a message. Generic responses from the AppMsg, CVGuiMsg
        /// and TMMsgMsg sets fail when their error code is positive. Any other reply returns true,
        /// typed responses with their own error fields included, so callers must still check the
        /// reply type and its errors.
        /// </summary>
        private bool RunQCommand(out object respObj, ref AppMsg.GenericResp genericResp, string xmlReq)
        {
            respObj = null;

            try
            {
                CVWebHandlerQAPI cvQCommandAPI = new CVWebHandlerQAPI();

                string cmdType = "qoperation execute";

                respObj = cvQCommandAPI.Qcommand(xmlReq, cmdType);

                if (respObj == null)
                {
                    SetErrorMsg(genericResp, "Error executing Qcommand.", System.Net.HttpStatusCode.InternalServerError);
                    return false;
                }

                if (respObj is AppMsg.GenericResp)
                {
                    AppMsg.GenericResp cvResponse = (AppMsg.GenericResp)respObj;

                    if (cvResponse.errorCode > 0)
                    {
                        // With errorCode 5 and an empty message, this appends "Error executing
                        // Qcommand" and sets errorCode to 500.
                        string genErrorMsg = string.IsNullOrEmpty(cvResponse.errorMessage) ? "Error executing Qcommand" : cvResponse.errorMessage;
                        SetErrorMsg(genericResp, genErrorMsg, System.Net.HttpStatusCode.InternalServerError);
                        return false;
                    }
                }
                else if (respObj is CVGuiMsg.GenericResp)
                {
                    CVGuiMsg.GenericResp cvGuiResponse = (CVGuiMsg.GenericResp)respObj;

                    if (cvGuiResponse.errorCode > 0)
                    {
                        string genErrorMsg = string.IsNullOrEmpty(cvGuiResponse.errorMessage) ? "Error executing Qcommand" : cvGuiResponse.errorMessage;
                        SetErrorMsg(genericResp, genErrorMsg, System.Net.HttpStatusCode.InternalServerError);
                        return false;
                    }
                }
                else if (respObj is TMMsgMsg.GenericResp)
                {
                    TMMsgMsg.GenericResp tmMsgResponse = (TMMsgMsg.GenericResp)respObj;

                    if (tmMsgResponse.errorCode > 0)
                    {
                        string genErrorMsg = string.IsNullOrEmpty(tmMsgResponse.errorMessage) ? "Error executing Qcommand" : tmMsgResponse.errorMessage;
                        SetErrorMsg(genericResp, genErrorMsg, System.Net.HttpStatusCode.InternalServerError);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the call are logged and rethrown as HandlerException, so callers
                // get either a bool result or an exception.
                Logger.Write(Severity.LOG_LEVEL_ERROR, ex);
                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, 1, ex.Message, null);
            }
        }

        /// <summary>
        /// Returns the value of the first property whose name equals sPropertyName exactly,
        /// compared case-sensitively with ==, or an empty string when none matches. A matching
        /// entry with a null value returns null, which the callers' IsNullOrWhiteSpace checks treat
        /// like empty. Any exception during the scan, such as one from a null list, is swallowed
        /// and returns the value found so far.
        /// </summary>
        private string GetPropertyValue(List<AppMsg.NameValueMap> properties, string sPropertyName)
        {
            string sVal = "";

            try
            {
                foreach (AppMsg.NameValueMap property in properties)
                {
                    if (property.name == sPropertyName)
                    {
                        sVal = property.value;
                        break;
                    }
                }
            }
            catch
            {
                return sVal;
            }

            return sVal;
        }

        /// <summary>
        /// Returns the user and password of the first credential entry that has both property names
        /// and a password set, with names exactly matching sUserPropertyName and sPwdPropertyName.
        /// Otherwise it returns a new, empty UserPassword. A null list or any other exception
        /// during the scan also yields the empty object instead of null.
        /// </summary>
        private CommonMsg.UserPassword GetCredential(List<AppMsg.DistributedSystemCredential> credentials, string sUserPropertyName, string sPwdPropertyName)
        {
            CommonMsg.UserPassword credential = new CommonMsg.UserPassword();

            try
            {
                foreach (AppMsg.DistributedSystemCredential distributedSystemCredential in credentials)
                {
                    if (distributedSystemCredential.isuserPropertyNameSet && distributedSystemCredential.ispwdPropertyNameSet && distributedSystemCredential.isuserPasswordSet && distributedSystemCredential.userPropertyName == sUserPropertyName && distributedSystemCredential.pwdPropertyName == sPwdPropertyName)
                    {
                        credential = distributedSystemCredential.userPassword;
                        break;
                    }
                }
            }
            catch
            {
                return credential;
            }

            return credential;
        }

        /// <summary>
        /// Records a failure on genericResp. The code becomes the numeric HTTP status, 400 for
        /// BadRequest or 500 for the default InternalServerError, and the message is appended with
        /// a trailing space. Repeated calls add up the text while the last status wins: "A" at 500
        /// then "B" at 400 leave "A B " and 400. Each message is also logged at error level.
        /// </summary>
        private void SetErrorMsg(AppMsg.GenericResp genericResp, string sErrorMsg, HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.InternalServerError)
        {
            genericResp.errorCode = (int)httpStatusCode;
            genericResp.errorMessage = genericResp.errorMessage + sErrorMsg + " ";

            Logger.Write(Severity.LOG_LEVEL_ERROR, sErrorMsg);
        }
    }
}
