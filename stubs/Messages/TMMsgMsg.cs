// Stand-in for the maker's XML message library: the task manager messages (TMMsgMsg) that the web server uses.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TMMsgMsg
{
    public enum TaskType { eINITIATE }
    public enum InitFromType { eCOMMCELL }
    public enum SubTaskType { eNORMAL, eRESTORE }
    public enum TaskOperationType { eBACKUP, eRESTORE }
    public enum BackupLevel { eFULL }
    public enum SqlRestoreType { eDatabaseLevel }

    public class CreateTaskReq
    {
        public TaskInfo taskInfo { get; set { field = value; istaskInfoSet = true; } }
        [XmlIgnore] public bool istaskInfoSet { get; private set; }
    }

    public class CreateTaskResp
    {
        public List<string> jobIds { get; set { field = value; isjobIdsSet = true; } }
        [XmlIgnore] public bool isjobIdsSet { get; private set; }
    }

    public class GenericResp
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class TaskInfo
    {
        public Task task { get; set; }
        public List<CvEntitiesMsg.GenericEntity> associations { get; set; }
        public List<SubTaskInfo> subTasks { get; set; }
    }

    public class Task
    {
        public TaskType taskType { get; set; }
        public InitFromType initiatedFrom { get; set; }
    }

    public class SubTaskInfo
    {
        public SubTask subTask { get; set; }
        public JobOption options { get; set; }
    }

    public class SubTask
    {
        public SubTaskType subTaskType { get; set; }
        public TaskOperationType operationType { get; set; }
    }

    public class JobOption
    {
        public BackupOption backupOpts { get; set; }
        public RestoreOption restoreOptions { get; set; }
    }

    public class BackupOption
    {
        public BackupLevel backupLevel { get; set; }
    }

    public class RestoreOption
    {
        public RestoreCommonOptions commonOptions { get; set; }
        public BrowseOption browseOption { get; set; }
        public RestoreDestination destination { get; set; }
        public SqlServerRstOption sqlServerRstOption { get; set; }
    }

    public class RestoreCommonOptions
    {
        public bool overwriteFiles { get; set; }
        public int preserveLevel { get; set; }
        public int stripLevel { get; set; }
        public bool restoreACLs { get; set; }
        public bool isFromBrowseBackup { get; set; }
    }

    public class BrowseOption
    {
        public int commCellId { get; set; }
        public int browseJobCommCellId { get; set; }
        public CvEntitiesMsg.BackupSetEntity backupset { get; set; }
        public MediaBrowseOption mediaOption { get; set; }
        public CvEntitiesMsg.CVTimeRange timeRange { get; set; }
    }

    public class MediaBrowseOption
    {
        public CopyPrecedence copyPrecedence { get; set; }
    }

    public class CopyPrecedence
    {
        public bool copyPrecedenceApplicable { get; set; }
    }

    public class RestoreDestination
    {
        public CvEntitiesMsg.ClientEntity destClient { get; set; }
        public CvEntitiesMsg.InstanceEntity destinationInstance { get; set; }
        public CvEntitiesMsg.SubClientEntity destinationSubclient { get; set; }
        public bool inPlace { get; set; }
        public int noOfStreams { get; set; }
    }

    public class SqlServerRstOption
    {
        public bool overWrite { get; set; }
        public bool dropConnectionsToDatabase { get; set; }
        public bool allowDatabaseOverwrite { get; set; }
        public bool pointOfTimeRst { get; set; }
        public SqlRestoreType sqlRestoreType { get; set; }
        public List<string> device { get; set; }
        public List<string> deviceInfo { get; set; }
        public List<string> database { get; set; }
        public List<string> restoreSource { get; set; }
        public CvEntitiesMsg.GenericEntity proxyClient { get; set; }
    }
}
