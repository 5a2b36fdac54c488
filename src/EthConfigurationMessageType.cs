/*
 * Enumerates configuration problems such as duplicate sockets, invalid settings and header or
 * trailer length limits.
 */
using System;

namespace Eth
{
    // index numbers of actual messages
    internal enum EthConfigurationMessageType : UInt16
    {
        /// <summary>
        /// Values are numbered from zero in declaration order, so reordering members renumbers
        /// them.
        /// </summary>
        DuplicateLocalSocket,
        DuplicateRemoteConnection,
        OwnConnectionSettingsInvalid,
        OwnProtocolSettingsInvalid,
        LimitedProtocolHeaderLength,
        LimitedProtocolTrailerLength
    }
}
