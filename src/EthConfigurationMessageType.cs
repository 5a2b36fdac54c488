using System;

namespace Eth
{
    // index numbers of acual messages
    internal enum EthConfigurationMessageType : UInt16
    {
        /// <summary>
        /// Values count up from zero in declaration order, so reordering changes stored indexes.
        /// </summary>
        DuplicateLocalSocket,
        DuplicateRemoteConnection,
        OwnConnectionSettingsInvalid,
        OwnOwnProtocolSettingsInvalid,
        LimitedProtocolHeaderLength,
        LimitedProtocolTrailerLength
    }
}
