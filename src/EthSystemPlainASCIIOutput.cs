/*
 * Plain ASCII output system type that uses EthSystemBase behaviour unchanged.
 */
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;

namespace Eth
{
	public class EthSystemPlainASCIIOutput : EthSystemBase
	{
	}
}
