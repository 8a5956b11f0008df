// Stand-in for the CommServe, the server that runs the backups: it takes a request's XML as "qoperation execute" hands it
// over, decodes it by its root element, acts on its state, kept in memory only, and returns the reply object.
// Its machines, the clients that can be access nodes, come from machines.txt beside it; other ids are counters above theirs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using XmlManagedMsg;

namespace CommServeStandIn
{
    public static class CommServe
    {
        class Machine
        {
            public int nClientId;
            public string sClientName;
            public int[] appTypeIds;
        }

        class Client
        {
            public int nClientId;
            public string sClientName;
            public int nAppTypeId;
            public CvEntitiesMsg.ClientEntity accessNode;
            public AppMsg.DistributedSystemAppInfo distributedSystemProperties;
            public string sSubscriptionId;
            public string sTenantId;
            public bool bLicenseReleased;
        }

        // An instance, with its default backupset and its default subclient
        class Subclient
        {
            public int nClientId;
            public int nInstanceId;
            public string sInstanceName;
            public int nBackupsetId;
            public int nSubclientId;
            public CvEntitiesMsg.PlanEntity plan;
            public List<AppMsg.SQLDatabaseInfo> databases = new List<AppMsg.SQLDatabaseInfo>();
        }

        class ClientGroup
        {
            public int nClientGroupId;
            public string sClientGroupName;
            public bool bDistributedSystem;
            public List<int> clientIds = new List<int>();
        }

        static readonly object stateLock = new object();
        static readonly List<Machine> machines = new List<Machine>();
        static readonly Dictionary<int, Client> clients = new Dictionary<int, Client>();
        static readonly Dictionary<int, Subclient> subclients = new Dictionary<int, Subclient>();
        static readonly Dictionary<int, ClientGroup> clientGroups = new Dictionary<int, ClientGroup>();
        static readonly Dictionary<int, TMMsgMsg.TaskOperationType> jobs = new Dictionary<int, TMMsgMsg.TaskOperationType>();
        static int nLastId;

        static CommServe()
        {
            foreach (string sLine in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "CommServe", "machines.txt")))
            {
                string[] fields = sLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length > 0 && !sLine.StartsWith("#"))
                {
                    machines.Add(new Machine { nClientId = int.Parse(fields[0]), sClientName = fields[1], appTypeIds = fields.Skip(2).Select(int.Parse).ToArray() });
                }
            }

            nLastId = machines.Max(machine => machine.nClientId);
        }

        public static object Execute(string sXmlReq)
        {
            string sRootName;
            using (XmlReader reader = XmlReader.Create(new StringReader(sXmlReq)))
            {
                reader.MoveToContent();
                sRootName = reader.Name;
            }

            Type requestType = typeof(CommServe).Assembly.GetType(sRootName);
            if (requestType == null)
            {
                return Error(string.Format("Unknown request [{0}].", sRootName));
            }

            object request = XMLEncoder.GetSerializer(requestType).Deserialize(new StringReader(sXmlReq));

            lock (stateLock)
            {
                switch (request)
                {
                    case AppMsg.GetDistributedSystemAccessNodesReq req: return GetAccessNodes(req);
                    case AppMsg.GetDistributedSystemClientGroupInfoListReq: return new AppMsg.GetDistributedSystemClientGroupInfoListResp() { distSystemClientGroupInfoList = clientGroups.Values.Where(group => group.bDistributedSystem).Select(GetClientGroupInfo).ToList() };
                    case AppMsg.GetDistributedSystemClientGroupInfoReq req: return GetClientGroupInfo(req);
                    case AppMsg.PerformClientGroupReq req: return PerformClientGroup(req);
                    case AppMsg.CreatePseudoClientRequest req: return CreatePseudoClient(req);
                    case AppMsg.CreateInstanceRequest req: return CreateInstance(req);
                    case AppMsg.GetSubClientPropertiesRequest req: return GetSubClientProperties(req);
                    case AppMsg.UpdateSubClientPropertiesRequest req: return UpdateSubClientProperties(req);
                    case AppMsg.SetAgentPropertiesRequest req: return SetAgentProperties(req);
                    case AppMsg.ReleaseLicenseReq req: return ReleaseLicense(req);
                    case AppMsg.DeleteClientRequest req: return DeleteClient(req);
                    case AppMsg.DeleteClientGroupRequest req: return DeleteClientGroup(req);
                    case ApiMsg.GetSQLRestoreOptionsRequest req: return GetSQLRestoreOptions(req);
                    case TMMsgMsg.CreateTaskReq req: return CreateTask(req);
                    default: return Error(string.Format("Request [{0}] is not served here.", sRootName));
                }
            }
        }

        static AppMsg.GenericResp Error(string sErrorMessage)
        {
            return new AppMsg.GenericResp() { errorCode = 1, errorMessage = sErrorMessage };
        }

        static List<AppMsg.GenericEntityResponse> Response(string sErrorString = null)
        {
            AppMsg.GenericEntityResponse response = new AppMsg.GenericEntityResponse();
            if (sErrorString != null)
            {
                response.errorCode = 1;
                response.errorString = sErrorString;
            }

            return new List<AppMsg.GenericEntityResponse>() { response };
        }

        static AppMsg.MemberServers GetAccessNodes(AppMsg.GetDistributedSystemAccessNodesReq req)
        {
            return new AppMsg.MemberServers()
            {
                memberServers = machines.Where(machine => machine.appTypeIds.Contains(req.appTypeId)).Select(machine => new AppMsg.MemberServer()
                {
                    client = new CvEntitiesMsg.GenericEntity() { clientId = machine.nClientId, clientName = machine.sClientName }
                }).ToList()
            };
        }

        static AppMsg.GetDistributedSystemClientGroupInfoResp GetClientGroupInfo(AppMsg.GetDistributedSystemClientGroupInfoReq req)
        {
            AppMsg.GetDistributedSystemClientGroupInfoResp resp = new AppMsg.GetDistributedSystemClientGroupInfoResp();
            if (clientGroups.TryGetValue(req.clientGroupId, out ClientGroup group) && group.bDistributedSystem)
            {
                resp.distSystemClientGroupInfo = GetClientGroupInfo(group);
            }

            return resp;
        }

        static AppMsg.DistributedSystemClientGroupInfo GetClientGroupInfo(ClientGroup group)
        {
            List<AppMsg.DistributedSystemAppInfo> appInfoList = new List<AppMsg.DistributedSystemAppInfo>();

            foreach (Client client in group.clientIds.Select(nClientId => clients[nClientId]))
            {
                Subclient subclient = subclients.Values.FirstOrDefault(sub => sub.nClientId == client.nClientId);
                AppMsg.DistributedSystemAppInfo appInfo = new AppMsg.DistributedSystemAppInfo()
                {
                    appType = new CvEntitiesMsg.IDAEntity() { applicationId = client.nAppTypeId, clientId = client.nClientId, clientName = client.sClientName },
                    accessNode = client.accessNode,
                    planEntity = subclient?.plan,
                    properties = client.distributedSystemProperties?.properties,
                    credentials = client.distributedSystemProperties?.credentials ?? new List<AppMsg.DistributedSystemCredential>()
                };

                // An Azure SQL client: its properties are what the CommServe holds of its instance
                if (client.distributedSystemProperties == null)
                {
                    appInfo.properties = new List<AppMsg.NameValueMap>()
                    {
                        new AppMsg.NameValueMap() { name = "Database Name", value = subclient?.databases.LastOrDefault()?.databaseName },
                        new AppMsg.NameValueMap() { name = "SQL Server Name", value = subclient?.sInstanceName },
                        new AppMsg.NameValueMap() { name = "Azure Subscription Id", value = client.sSubscriptionId },
                        new AppMsg.NameValueMap() { name = "Azure Tenant Id", value = client.sTenantId }
                    };
                }

                if (subclient != null)
                {
                    appInfo.subClientEntity = GetSubClientEntity(subclient);
                }

                appInfoList.Add(appInfo);
            }

            return new AppMsg.DistributedSystemClientGroupInfo()
            {
                clientGroup = new CvEntitiesMsg.ClientGroupEntity() { clientGroupId = group.nClientGroupId, clientGroupName = group.sClientGroupName },
                distributedSystemAppInfoList = appInfoList
            };
        }

        static CvEntitiesMsg.SubClientEntity GetSubClientEntity(Subclient subclient)
        {
            return new CvEntitiesMsg.SubClientEntity()
            {
                _type_ = CvEntitiesMsg.EntityType.eSUBCLIENT,
                applicationId = clients[subclient.nClientId].nAppTypeId,
                clientId = subclient.nClientId,
                instanceId = subclient.nInstanceId,
                backupsetId = subclient.nBackupsetId,
                subclientId = subclient.nSubclientId
            };
        }

        static object PerformClientGroup(AppMsg.PerformClientGroupReq req)
        {
            CvEntitiesMsg.ClientGroupEntity clientGroupEntity = req.clientGroupDetail.clientGroup;

            if (req.clientGroupOperationType == AppMsg.ClientGroupOperationType.eCREATE)
            {
                if (string.IsNullOrEmpty(clientGroupEntity.clientGroupName) || clientGroups.Values.Any(group => group.sClientGroupName == clientGroupEntity.clientGroupName))
                {
                    return Error(string.Format("Client group name [{0}] is empty or taken.", clientGroupEntity.clientGroupName));
                }

                ClientGroup newGroup = new ClientGroup() { nClientGroupId = ++nLastId, sClientGroupName = clientGroupEntity.clientGroupName, bDistributedSystem = req.clientGroupDetail.isDistributedSystemClientGroup };
                clientGroups.Add(newGroup.nClientGroupId, newGroup);

                return new AppMsg.PerformClientGroupResp()
                {
                    clientGroupDetail = new AppMsg.ClientGroupInfo()
                    {
                        clientGroup = new CvEntitiesMsg.ClientGroupEntity() { clientGroupId = newGroup.nClientGroupId, clientGroupName = newGroup.sClientGroupName }
                    }
                };
            }

            List<CvEntitiesMsg.ClientEntity> associatedClients = req.clientGroupDetail.associatedClients ?? new List<CvEntitiesMsg.ClientEntity>();
            if (!clientGroups.TryGetValue(clientGroupEntity.clientGroupId, out ClientGroup clientGroup) || associatedClients.Any(client => !clients.ContainsKey(client.clientId)))
            {
                return Error(string.Format("Client group [{0}] or one of its clients does not exist.", clientGroupEntity.clientGroupId));
            }

            clientGroup.clientIds.AddRange(associatedClients.Select(client => client.clientId).Where(nClientId => !clientGroup.clientIds.Contains(nClientId)));
            return new AppMsg.GenericResp();
        }

        static AppMsg.CreatePseudoClientResponse CreatePseudoClient(AppMsg.CreatePseudoClientRequest req)
        {
            AppMsg.PseudoClientsInfo clientInfo = req.clientInfo;
            Client client = new Client() { sClientName = req.entity.clientName, distributedSystemProperties = clientInfo.distributedSystemProperties };
            int nAccessNodeId;

            if (clientInfo.clientType == AppMsg.ClientType.eDist_Sys_VSA)
            {
                client.nAppTypeId = clientInfo.distributedSystemProperties.appType.applicationId;
                nAccessNodeId = clientInfo.distributedSystemProperties.accessNode.clientId;
            }
            else
            {
                AppMsg.VirtualServerInstance virtualServerInstance = clientInfo.virtualServerClientProperties.virtualServerInstanceInfo;
                client.nAppTypeId = clientInfo.virtualServerClientProperties.appTypes[0].applicationId;
                nAccessNodeId = virtualServerInstance.associatedClients.memberServers[0].client.clientId;
                client.sSubscriptionId = virtualServerInstance.azureResourceManager.subscriptionId;
                client.sTenantId = virtualServerInstance.azureResourceManager.tenantId;
            }

            Machine accessNode = machines.Find(machine => machine.nClientId == nAccessNodeId);
            if (accessNode == null)
            {
                return new AppMsg.CreatePseudoClientResponse() { response = Response(string.Format("Access node [{0}] is not a machine of this CommServe.", nAccessNodeId))[0] };
            }

            client.accessNode = new CvEntitiesMsg.ClientEntity() { clientId = accessNode.nClientId, clientName = accessNode.sClientName };
            client.nClientId = ++nLastId;
            clients.Add(client.nClientId, client);

            if (clientInfo.clientType == AppMsg.ClientType.eDist_Sys_VSA)
            {
                AddInstance(client.nClientId, "DefaultInstanceName", clientInfo.plan);
            }

            return new AppMsg.CreatePseudoClientResponse()
            {
                response = new AppMsg.GenericEntityResponse() { entity = new CvEntitiesMsg.GenericEntity() { clientId = client.nClientId, clientName = client.sClientName } }
            };
        }

        static Subclient AddInstance(int nClientId, string sInstanceName, CvEntitiesMsg.PlanEntity plan)
        {
            Subclient subclient = new Subclient() { nClientId = nClientId, nInstanceId = ++nLastId, sInstanceName = sInstanceName, nBackupsetId = ++nLastId, nSubclientId = ++nLastId, plan = plan };
            subclients.Add(subclient.nSubclientId, subclient);
            return subclient;
        }

        static void SetAzureIds(Client client, AppMsg.AzureInfo azureInfo)
        {
            if (azureInfo != null)
            {
                client.sSubscriptionId = azureInfo.azureSubscriptionId;
                client.sTenantId = azureInfo.azureTenantId;
            }
        }

        static AppMsg.CreateInstanceResponse CreateInstance(AppMsg.CreateInstanceRequest req)
        {
            AppMsg.InstanceInformation instanceProperties = req.instanceProperties;
            if (!clients.TryGetValue(instanceProperties.instance.clientId, out Client client))
            {
                return new AppMsg.CreateInstanceResponse() { response = Response(string.Format("Client [{0}] does not exist.", instanceProperties.instance.clientId))[0] };
            }

            SetAzureIds(client, instanceProperties.mssqlInstance?.azureInfo);
            Subclient subclient = AddInstance(client.nClientId, instanceProperties.instance.instanceName, instanceProperties.planEntity);

            return new AppMsg.CreateInstanceResponse()
            {
                response = new AppMsg.GenericEntityResponse() { entity = new CvEntitiesMsg.GenericEntity() { clientId = client.nClientId, instanceId = subclient.nInstanceId } }
            };
        }

        static AppMsg.GetSubClientPropertiesResponse GetSubClientProperties(AppMsg.GetSubClientPropertiesRequest req)
        {
            int nClientId = req.association.entity[0].clientId;
            if (!clients.ContainsKey(nClientId))
            {
                return new AppMsg.GetSubClientPropertiesResponse() { errors = Response(string.Format("Client [{0}] does not exist.", nClientId)) };
            }

            return new AppMsg.GetSubClientPropertiesResponse()
            {
                subClientProperties = subclients.Values.Where(subclient => subclient.nClientId == nClientId).Select(subclient => new AppMsg.SubClientInfo()
                {
                    commonProperties = new AppMsg.SubClientCommonProp() { isDefaultSubclient = true },
                    subClientEntity = GetSubClientEntity(subclient)
                }).ToList()
            };
        }

        static AppMsg.UpdateSubClientPropertiesResponse UpdateSubClientProperties(AppMsg.UpdateSubClientPropertiesRequest req)
        {
            int nSubclientId = req.association.entity[0].subclientId;
            if (!subclients.TryGetValue(nSubclientId, out Subclient subclient))
            {
                return new AppMsg.UpdateSubClientPropertiesResponse() { response = Response(string.Format("Subclient [{0}] does not exist.", nSubclientId)) };
            }

            AppMsg.SubClientInfo subClientProperties = req.subClientProperties;
            subclient.plan = subClientProperties.planEntity ?? subclient.plan;

            // eADD, the one content operation that is sent, adds the databases
            foreach (AppMsg.SubClientContents content in subClientProperties.content ?? new List<AppMsg.SubClientContents>())
            {
                subclient.databases.Add(new AppMsg.SQLDatabaseInfo() { databaseId = ++nLastId, databaseName = content.mssqlDbContent.databaseName });
            }

            return new AppMsg.UpdateSubClientPropertiesResponse() { response = Response() };
        }

        static AppMsg.SetAgentPropertiesResponse SetAgentProperties(AppMsg.SetAgentPropertiesRequest req)
        {
            AppMsg.IDAInfo agentProperties = req.agentProperties;
            if (!clients.TryGetValue(agentProperties.idaEntity.clientId, out Client client))
            {
                return new AppMsg.SetAgentPropertiesResponse() { response = Response(string.Format("Client [{0}] does not exist.", agentProperties.idaEntity.clientId)) };
            }

            client.distributedSystemProperties = agentProperties.distributedSystemProperties ?? client.distributedSystemProperties;
            SetAzureIds(client, agentProperties.sql61Prop?.azureInfo);

            return new AppMsg.SetAgentPropertiesResponse() { response = Response() };
        }

        static AppMsg.GenericResp ReleaseLicense(AppMsg.ReleaseLicenseReq req)
        {
            if (!clients.TryGetValue(req.clientEntity.clientId, out Client client))
            {
                return Error(string.Format("Client [{0}] does not exist.", req.clientEntity.clientId));
            }

            client.bLicenseReleased = true;
            return new AppMsg.GenericResp();
        }

        static AppMsg.DeleteClientResponse DeleteClient(AppMsg.DeleteClientRequest req)
        {
            int nClientId = req.association.entity[0].clientId;
            if (!clients.TryGetValue(nClientId, out Client client) || !client.bLicenseReleased)
            {
                return new AppMsg.DeleteClientResponse() { response = Response(string.Format("Client [{0}] does not exist or holds its licence.", nClientId)) };
            }

            clients.Remove(nClientId);
            foreach (Subclient subclient in subclients.Values.Where(sub => sub.nClientId == nClientId).ToList())
            {
                subclients.Remove(subclient.nSubclientId);
            }

            foreach (ClientGroup group in clientGroups.Values)
            {
                group.clientIds.Remove(nClientId);
            }

            return new AppMsg.DeleteClientResponse() { response = Response() };
        }

        static AppMsg.DeleteClientGroupResponse DeleteClientGroup(AppMsg.DeleteClientGroupRequest req)
        {
            if (!clientGroups.Remove(req.clientGroup.clientGroupId))
            {
                return new AppMsg.DeleteClientGroupResponse() { response = Response(string.Format("Client group [{0}] does not exist.", req.clientGroup.clientGroupId)) };
            }

            return new AppMsg.DeleteClientGroupResponse() { response = Response() };
        }

        static object GetSQLRestoreOptions(ApiMsg.GetSQLRestoreOptionsRequest req)
        {
            List<ApiMsg.SQLDbDevicesItem> deviceItems = new List<ApiMsg.SQLDbDevicesItem>();

            foreach (AppMsg.SQLDatabaseInfo selectedDatabase in req.selectedDatabases)
            {
                AppMsg.SQLDatabaseInfo database = subclients.Values.Where(subclient => subclient.nInstanceId == req.sourceInstanceId).SelectMany(subclient => subclient.databases).LastOrDefault(db => db.databaseName == selectedDatabase.databaseName);
                if (database == null)
                {
                    return Error(string.Format("Database [{0}] is not on instance [{1}].", selectedDatabase.databaseName, req.sourceInstanceId));
                }

                // A database's data file and log file; a max size of -1 lets them grow
                deviceItems.Add(new ApiMsg.SQLDbDevicesItem() { sqlDBInfo = database, id = 1, logicalFileName = database.databaseName, fileName = database.databaseName + ".mdf", fileMaxSize = -1 });
                deviceItems.Add(new ApiMsg.SQLDbDevicesItem() { sqlDBInfo = database, id = 2, logicalFileName = database.databaseName + "_log", fileName = database.databaseName + "_log.ldf", fileMaxSize = -1 });
            }

            return new ApiMsg.GetSQLRestoreOptionsResponse() { sqlDbdeviceItem = deviceItems };
        }

        static object CreateTask(TMMsgMsg.CreateTaskReq req)
        {
            CvEntitiesMsg.GenericEntity unknown = req.taskInfo.associations.FirstOrDefault(association => !subclients.ContainsKey(association.subclientId));
            if (unknown != null)
            {
                return new TMMsgMsg.GenericResp() { errorCode = 1, errorMessage = string.Format("Subclient [{0}] does not exist.", unknown.subclientId) };
            }

            List<string> jobIds = new List<string>();
            foreach (CvEntitiesMsg.GenericEntity association in req.taskInfo.associations)
            {
                // Each association gets a new job id, saved with the first subtask's operation
                // type. In this stub the job is only recorded and nothing runs, unlike the backup
                // server, which runs the jobs it creates.
                jobs.Add(++nLastId, req.taskInfo.subTasks[0].subTask.operationType);
                jobIds.Add(nLastId.ToString());
            }

            return new TMMsgMsg.CreateTaskResp() { jobIds = jobIds };
        }
    }
}
