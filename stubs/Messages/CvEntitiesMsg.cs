// Stand-in for the maker's XML message library: the entity messages (CvEntitiesMsg) that the web server uses.
using System.Xml.Serialization;

namespace CvEntitiesMsg
{
    public enum EntityType { eINSTANCE, eSUBCLIENT, eTIME_RANGES }

    public class GenericEntity
    {
        public EntityType _type_ { get; set; }
        public int entityType { get; set; }
        public int clientId { get; set { field = value; isclientIdSet = true; } }
        [XmlIgnore] public bool isclientIdSet { get; private set; }
        public string clientName { get; set; }
        public int applicationId { get; set; }
        public int instanceId { get; set { field = value; isinstanceIdSet = true; } }
        [XmlIgnore] public bool isinstanceIdSet { get; private set; }
        public int backupsetId { get; set; }
        public int subclientId { get; set; }
    }

    public class ClientEntity
    {
        public int clientId { get; set { field = value; isclientIdSet = true; } }
        [XmlIgnore] public bool isclientIdSet { get; private set; }
        public string clientName { get; set; }
    }

    public class ClientGroupEntity
    {
        public int clientGroupId { get; set { field = value; isclientGroupIdSet = true; } }
        [XmlIgnore] public bool isclientGroupIdSet { get; private set; }
        public string clientGroupName { get; set { field = value; isclientGroupNameSet = true; } }
        [XmlIgnore] public bool isclientGroupNameSet { get; private set; }
    }

    public class IDAEntity
    {
        public int applicationId { get; set { field = value; isapplicationIdSet = true; } }
        [XmlIgnore] public bool isapplicationIdSet { get; private set; }
        public int clientId { get; set { field = value; isclientIdSet = true; } }
        [XmlIgnore] public bool isclientIdSet { get; private set; }
        public string clientName { get; set { field = value; isclientNameSet = true; } }
        [XmlIgnore] public bool isclientNameSet { get; private set; }
    }

    public class InstanceEntity
    {
        public EntityType _type_ { get; set; }
        public string appName { get; set; }
        public int applicationId { get; set; }
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int instanceId { get; set; }
        public string instanceName { get; set; }
    }

    public class SubClientEntity
    {
        public EntityType _type_ { get; set; }
        public int applicationId { get; set; }
        public int clientId { get; set; }
        public int instanceId { get; set { field = value; isinstanceIdSet = true; } }
        [XmlIgnore] public bool isinstanceIdSet { get; private set; }
        public int backupsetId { get; set { field = value; isbackupsetIdSet = true; } }
        [XmlIgnore] public bool isbackupsetIdSet { get; private set; }
        public int subclientId { get; set { field = value; issubclientIdSet = true; } }
        [XmlIgnore] public bool issubclientIdSet { get; private set; }
    }

    public class BackupSetEntity
    {
        public int clientId { get; set; }
        public int backupsetId { get; set; }
    }

    public class PlanEntity
    {
        public int planId { get; set; }
        public string planName { get; set; }
    }

    public class CVTimeRange
    {
        public EntityType _type_ { get; set; }
        public int fromTime { get; set; }
        public int toTime { get; set; }
    }
}
