/*
 * Names the three socket kinds: UDP, TCP client and TCP server.
 */
namespace Eth
{
    public enum SocketTypes
    {
        Socket_UDP, TCP_Client, TCP_Server
    }
}
