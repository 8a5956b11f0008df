// Stand-in for the maker's XML message library: the application messages (AppMsg) that the web server uses,
// with the requests that its handlers send.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AppMsg
{
    public enum ClientGroupOperationType { eCREATE, eADDASSOC }
    public enum ClientType { eDist_Sys_VSA, eAzureSQL_VM }
    public enum AzureAuthenticationMethod { eNative }
    public enum ListOperationType { eADD }

    public class GenericResp
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class GenericEntityResponse
    {
        public int errorCode { get; set; }
        public string errorString { get; set { field = value; iserrorStringSet = true; } }
        [XmlIgnore] public bool iserrorStringSet { get; private set; }
        public CvEntitiesMsg.GenericEntity entity { get; set { field = value; isentitySet = true; } }
        [XmlIgnore] public bool isentitySet { get; private set; }
    }

    public class NameValueMap
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class DistributedSystemCredential
    {
        public string userPropertyName { get; set { field = value; isuserPropertyNameSet = true; } }
        [XmlIgnore] public bool isuserPropertyNameSet { get; private set; }
        public string pwdPropertyName { get; set { field = value; ispwdPropertyNameSet = true; } }
        [XmlIgnore] public bool ispwdPropertyNameSet { get; private set; }
        public CommonMsg.UserPassword userPassword { get; set { field = value; isuserPasswordSet = true; } }
        [XmlIgnore] public bool isuserPasswordSet { get; private set; }
    }

    public class DistributedSystemAppInfo
    {
        public CvEntitiesMsg.IDAEntity appType { get; set { field = value; isappTypeSet = true; } }
        [XmlIgnore] public bool isappTypeSet { get; private set; }
        public CommonMsg.OperationType operationType { get; set { field = value; isoperationTypeSet = true; } }
        [XmlIgnore] public bool isoperationTypeSet { get; private set; }
        public CvEntitiesMsg.PlanEntity planEntity { get; set { field = value; isplanEntitySet = true; } }
        [XmlIgnore] public bool isplanEntitySet { get; private set; }
        public CvEntitiesMsg.ClientEntity accessNode { get; set { field = value; isaccessNodeSet = true; } }
        [XmlIgnore] public bool isaccessNodeSet { get; private set; }
        public CvEntitiesMsg.SubClientEntity subClientEntity { get; set { field = value; issubClientEntitySet = true; } }
        [XmlIgnore] public bool issubClientEntitySet { get; private set; }
        public List<NameValueMap> properties { get; set; }
        public List<DistributedSystemCredential> credentials { get; set; }
    }

    public class DistributedSystemClientGroupInfo
    {
        public CvEntitiesMsg.ClientGroupEntity clientGroup { get; set { field = value; isclientGroupSet = true; } }
        [XmlIgnore] public bool isclientGroupSet { get; private set; }
        public List<DistributedSystemAppInfo> distributedSystemAppInfoList { get; set { field = value; isdistributedSystemAppInfoListSet = true; } }
        [XmlIgnore] public bool isdistributedSystemAppInfoListSet { get; private set; }
    }

    public class SetDistributedSystemClientGroupInfoReq
    {
        public DistributedSystemClientGroupInfo distSystemClientGroupInfo { get; set { field = value; isdistSystemClientGroupInfoSet = true; } }
        [XmlIgnore] public bool isdistSystemClientGroupInfoSet { get; private set; }
    }

    public class SetDistributedSystemClientGroupInfoResp
    {
        public GenericResp response { get; set; }
    }

    public class GetDistributedSystemClientGroupInfoReq
    {
        public int clientGroupId { get; set; }
    }

    public class GetDistributedSystemClientGroupInfoResp
    {
        public DistributedSystemClientGroupInfo distSystemClientGroupInfo { get; set { field = value; isdistSystemClientGroupInfoSet = true; } }
        [XmlIgnore] public bool isdistSystemClientGroupInfoSet { get; private set; }
    }

    public class GetDistributedSystemClientGroupInfoListReq
    {
    }

    public class GetDistributedSystemClientGroupInfoListResp
    {
        public List<DistributedSystemClientGroupInfo> distSystemClientGroupInfoList { get; set; }
    }

    public class GetDistributedSystemAccessNodesReq
    {
        public int appTypeId { get; set; }
    }

    public class ClientGroupInfo
    {
        public CvEntitiesMsg.ClientGroupEntity clientGroup { get; set { field = value; isclientGroupSet = true; } }
        [XmlIgnore] public bool isclientGroupSet { get; private set; }
        public bool isDistributedSystemClientGroup { get; set; }
        public List<CvEntitiesMsg.ClientEntity> associatedClients { get; set; }
    }

    public class PerformClientGroupReq
    {
        public ClientGroupOperationType clientGroupOperationType { get; set; }
        public ClientGroupInfo clientGroupDetail { get; set; }
    }

    public class PerformClientGroupResp
    {
        public ClientGroupInfo clientGroupDetail { get; set { field = value; isclientGroupDetailSet = true; } }
        [XmlIgnore] public bool isclientGroupDetailSet { get; private set; }
    }

    public class DeleteClientGroupRequest
    {
        public CvEntitiesMsg.ClientGroupEntity clientGroup { get; set; }
    }

    public class DeleteClientGroupResponse
    {
        public List<GenericEntityResponse> response { get; set; }
    }

    public class MemberServer
    {
        public CvEntitiesMsg.GenericEntity client { get; set; }
    }

    public class MemberServers
    {
        public List<MemberServer> memberServers { get; set; }
    }

    public class AzureResourceManager
    {
        public string serverName { get; set; }
        public string subscriptionId { get; set; }
        public string tenantId { get; set; }
        public CommonMsg.UserPassword credentials { get; set; }
    }

    public class VirtualServerInstance
    {
        public CommonMsg.VSVendor vsInstanceType { get; set; }
        public MemberServers associatedClients { get; set; }
        public AzureResourceManager azureResourceManager { get; set; }
    }

    public class VirtualServerPseudoClientProperties
    {
        public List<CvEntitiesMsg.IDAEntity> appTypes { get; set; }
        public VirtualServerInstance virtualServerInstanceInfo { get; set; }
    }

    public class PseudoClientsInfo
    {
        public ClientType clientType { get; set; }
        public DistributedSystemAppInfo distributedSystemProperties { get; set; }
        public VirtualServerPseudoClientProperties virtualServerClientProperties { get; set; }
        public CvEntitiesMsg.PlanEntity plan { get; set; }
    }

    public class CreatePseudoClientRequest
    {
        public CvEntitiesMsg.GenericEntity entity { get; set; }
        public PseudoClientsInfo clientInfo { get; set; }
    }

    public class CreatePseudoClientResponse
    {
        public GenericEntityResponse response { get; set { field = value; isresponseSet = true; } }
        [XmlIgnore] public bool isresponseSet { get; private set; }
    }

    public class AzureInfo
    {
        public AzureAuthenticationMethod azureAuthenticationMethod { get; set; }
        public string azureTenantId { get; set; }
        public string azureSubscriptionId { get; set; }
        public string azureStorageConnectionString { get; set; }
        public CommonMsg.UserPassword azureCredentials { get; set; }
        public CommonMsg.UserPassword azureSqlInstanceCredentials { get; set; }
    }

    public class SQL61Prop
    {
        public AzureInfo azureInfo { get; set; }
    }

    public class IDAInfo
    {
        public CvEntitiesMsg.IDAEntity idaEntity { get; set; }
        public DistributedSystemAppInfo distributedSystemProperties { get; set; }
        public SQL61Prop sql61Prop { get; set; }
    }

    public class SetAgentPropertiesRequest
    {
        public IDAInfo agentProperties { get; set; }
    }

    public class SetAgentPropertiesResponse
    {
        public List<GenericEntityResponse> response { get; set; }
    }

    public class Associations
    {
        public List<CvEntitiesMsg.GenericEntity> entity { get; set; }
    }

    public class ReleaseLicenseReq
    {
        public CvEntitiesMsg.ClientEntity clientEntity { get; set; }
    }

    public class DeleteClientRequest
    {
        public Associations association { get; set; }
    }

    public class DeleteClientResponse
    {
        public List<GenericEntityResponse> response { get; set; }
    }

    public class MSSQLInstance
    {
        public string serverType { get; set; }
        public bool useVss { get; set; }
        public AzureInfo azureInfo { get; set; }
    }

    public class InstanceInformation
    {
        public CvEntitiesMsg.InstanceEntity instance { get; set; }
        public MSSQLInstance mssqlInstance { get; set; }
        public CvEntitiesMsg.PlanEntity planEntity { get; set; }
    }

    public class CreateInstanceRequest
    {
        public InstanceInformation instanceProperties { get; set; }
    }

    public class CreateInstanceResponse
    {
        public GenericEntityResponse response { get; set { field = value; isresponseSet = true; } }
        [XmlIgnore] public bool isresponseSet { get; private set; }
    }

    public class SQLDatabaseInfo
    {
        public int databaseId { get; set; }
        public string databaseName { get; set; }
    }

    public class MSSQLDBInfo
    {
        public string databaseName { get; set; }
    }

    public class MSSQLSubclientProp
    {
        public bool disableAutoDiscovery { get; set; }
    }

    public class SubClientContents
    {
        public MSSQLDBInfo mssqlDbContent { get; set; }
    }

    public class SubClientCommonProp
    {
        public bool isDefaultSubclient { get; set { field = value; isisDefaultSubclientSet = true; } }
        [XmlIgnore] public bool isisDefaultSubclientSet { get; private set; }
    }

    public class SubClientInfo
    {
        public CvEntitiesMsg.SubClientEntity subClientEntity { get; set { field = value; issubClientEntitySet = true; } }
        [XmlIgnore] public bool issubClientEntitySet { get; private set; }
        public SubClientCommonProp commonProperties { get; set { field = value; iscommonPropertiesSet = true; } }
        [XmlIgnore] public bool iscommonPropertiesSet { get; private set; }
        public CvEntitiesMsg.PlanEntity planEntity { get; set; }
        public MSSQLSubclientProp mssqlSubClientProp { get; set; }
        public List<SubClientContents> content { get; set; }
        public ListOperationType contentOperationType { get; set; }
    }

    public class GetSubClientPropertiesRequest
    {
        public Associations association { get; set; }
    }

    public class GetSubClientPropertiesResponse
    {
        public List<GenericEntityResponse> errors { get; set; }
        public List<SubClientInfo> subClientProperties { get; set { field = value; issubClientPropertiesSet = true; } }
        [XmlIgnore] public bool issubClientPropertiesSet { get; private set; }
    }

    public class UpdateSubClientPropertiesRequest
    {
        public SubClientInfo subClientProperties { get; set; }
        public Associations association { get; set; }
    }

    public class UpdateSubClientPropertiesResponse
    {
        public List<GenericEntityResponse> response { get; set; }
    }
}
