// Stand-in for the maker's XML message library: the common messages (CommonMsg) that the web server uses.
using System.Text.Json.Serialization;

namespace CommonMsg
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum OperationType { eUnSetOpType, eCreate, eUpdate, eDelete }

    public enum VSVendor { eMicrosoftSQLAzureServer }

    public class UserPassword
    {
    }
}
