// Stand-in for the maker's XML message library: the API messages (ApiMsg) that the web server uses.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApiMsg
{
    public enum MSSQLRestoreOperationType { eDATABASE_RST }

    public class GetSQLRestoreOptionsRequest
    {
        public int userId { get; set; }
        public int sourceInstanceId { get; set; }
        public MSSQLRestoreOperationType restoreType { get; set; }
        public int restoreDbType { get; set; }
        public List<AppMsg.SQLDatabaseInfo> selectedDatabases { get; set; }
    }

    public class GetSQLRestoreOptionsResponse
    {
        public List<SQLDbDevicesItem> sqlDbdeviceItem { get; set { field = value; issqlDbdeviceItemSet = true; } }
        [XmlIgnore] public bool issqlDbdeviceItemSet { get; private set; }
    }

    public class SQLDbDevicesItem
    {
        public AppMsg.SQLDatabaseInfo sqlDBInfo { get; set; }
        public int id { get; set; }
        public string logicalFileName { get; set; }
        public string fileName { get; set; }
        public long fileMaxSize { get; set; }
    }
}
