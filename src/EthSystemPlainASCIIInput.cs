/*
 * Plain ASCII input system type with base behaviour; EthSystemAKProtocolInput derives from it.
 */
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;

namespace Eth
{
	public class EthSystemPlainASCIIInput : EthSystemBase
    {
	}
}
