// Stand-in for the host application's API: the status levels of a node, lowest first.
namespace IPETRONIK.Shared.Types
{
    public enum StatusType
    {
        Status_OK, Status_Info, Status_Warning, Status_Error
    }
}
