// Stand-in for the maker's XML message library: the GUI messages (CVGuiMsg) that the web server uses.
namespace CVGuiMsg
{
    public class GenericResp
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }
}
