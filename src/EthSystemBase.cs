/*
 * Per-system settings for one Ethernet connection, stored as parameters of the system's node and
 * checked both alone and against sibling systems. ConnectionData and GeneralProtocolData copy a
 * system's current values, so a check can swap in one proposed value and run Verify without
 * writing anything. EthSystemBase exposes the parameters as typed properties and assigns free
 * ports when a user creates a system. It answers per-parameter ValidationEx calls with an error
 * string, where empty means accepted. Through UpdateOwnSettingsVerification it clears and rebuilds
 * its own status entries when EthConfiguration verifies the whole configuration.
 */
using System;
using System.Collections.Generic;
using Eth.Configuration.Properties;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;

namespace Eth
{
    /// <summary>
    /// Snapshot of the connection fields, read from the node at construction. Later parameter
    /// changes do not show up here, and changing a field here does not write back to the node.
    /// </summary>
    class ConnectionData
    {
        public EthSystemBase System;
        public SocketTypes SocketType;
        public UInt16 LocalPort;
        public UInt32 RemoteIPAddress;
        public UInt16 RemotePort;

        public ConnectionData(EthSystemBase ethSystemBase)
        {
            this.System = ethSystemBase;
            SocketType = this.System.SocketType;
            LocalPort = this.System.LocalPort;
            RemoteIPAddress = this.System.RemoteIPAddress;
            RemotePort = this.System.RemotePort;
        }

        internal string Verify()
        {
            string message = string.Empty;

            if (RemoteIPAddress == 0)
            {
                message = string.Format(Resources.ERROR_INVALID_IP_ADDRESS_0_0_0_0);
            }
            else if ((RemoteIPAddress & 0xFF) == 0xFF)
            {
                message = string.Format(Resources.ERROR_UNSUPPORTED_IP_ADDRESS_ENDS_WITH_255);
                // Node type names are compared exactly, so only these two output types get the
                // extra UDP broadcast text.
                if ((SocketType == SocketTypes.Socket_UDP) &&
                    ((this.System.MalNode.TypeName.CompareTo("EthSystemPlainASCIIOutput") == 0) || (this.System.MalNode.TypeName.CompareTo("EthSystemBinaryOutput") == 0)))
                {
                    message += string.Format(" {0}", Resources.ERROR_UDP_BROADCAST_NOT_SUPPORTED);
                }
            }
            else if (RemoteIPAddress == 0x7f000001)
            {
                if (LocalPort == RemotePort)
                {
                    message = string.Format(Resources.ERROR_LOCAL_AND_REMOTE_PORTS_MUST_BE_DIFFERENT_ON_LOCALHOST);
                }
            }
            else
            {
                message = string.Empty;
            }

            return message;
        }
    }

    /// <summary>
    /// Snapshot of the three protocol length fields, used the same way as ConnectionData.
    /// </summary>
    class GeneralProtocolData
    {
        public EthSystemBase System;
        public UInt16 DataPackageLengthMaximum;
        public UInt16 ProtocolHeaderLength;
        public UInt16 ProtocolTrailerLength;

        public GeneralProtocolData(EthSystemBase ethSystemBase)
        {
            this.System = ethSystemBase;
            DataPackageLengthMaximum = this.System.DataPackageLengthMaximum;
            ProtocolHeaderLength = this.System.ProtocolHeaderLength;
            ProtocolTrailerLength = this.System.ProtocolTrailerLength;
        }

        internal string Verify()
        {
            string message = string.Empty;

            // Header and trailer must leave at least one byte of payload. With header 60 and
            // trailer 40, a maximum of 100 fails and 101 passes. The UInt16 values are added as
            // int, so the sum cannot wrap.
            if (DataPackageLengthMaximum <= ProtocolHeaderLength + ProtocolTrailerLength)
            {
                message = string.Format(Resources.ERROR_SUM_OF_PROTOCOL_HEADER_AND_TRAILER_BIGGER_THAN_MAXIMUM_LENGTH);
            }

            return message;
        }
    }
	
	/// <summary>
	/// Base for every Ethernet system type. Subclasses override the EnableEdit properties, and
	/// InitAfterUserCreate to fix protocol lengths.
	/// </summary>
	public class EthSystemBase : IMalNodeExtension
    {
        /// <summary>
        /// Node whose parameters hold all the settings. Every property and check reads it, so it
        /// must be set before any of them is used.
        /// </summary>
        IMalNode malNode;
        public IMalNode MalNode
        {
            get
            {
                return malNode;
            }
            set
            {
                malNode = value;
            }
        }

        /// <summary>
        /// Moves a freshly created system off ports that siblings already use. A sibling counts
        /// only when it is in the same socket class. All such siblings' local ports are collected,
        /// but their remote ports only when they target the same remote IP. Without a parent
        /// configuration or sibling list, both lists stay empty and the ports are kept.
        /// </summary>
        public virtual void InitAfterUserCreate()
        {
            List<UInt16> usedLocalPorts = new List<UInt16>();
            List<UInt16> usedRemotePortsWithSameIPAddress = new List<UInt16>();
            IMalConfiguration parent;
            List<IMalNodeExtension> siblings;
            EthSystemBase sibling;
            // Current values are read once; the sibling loop compares against these instead of
            // re-reading the node.
            SocketTypes socketType = SocketType;
            UInt16 initialLocalPort = LocalPort;
            UInt32 remoteIPAddress = RemoteIPAddress;
            UInt16 initialRemotePort = RemotePort;
            
            parent = malNode.MalConfiguration;
            if (parent != null)
            {
                siblings = parent.ChildExtensionList;
                if (siblings != null)
                {
                    foreach (IMalNodeExtension mex in siblings)
                    {
                        sibling = mex as EthSystemBase;
                        if ((sibling != null) && (sibling != this))
                        {
                            SocketTypes socketTypeSibling = sibling.SocketType;
                            UInt16 localPortSibling = sibling.LocalPort;
                            UInt32 remoteIPAddressSibling = sibling.RemoteIPAddress;
                            UInt16 remotePortSibling = sibling.RemotePort;

                            if ((socketType == SocketTypes.Socket_UDP && socketTypeSibling == SocketTypes.Socket_UDP)
                             || (socketType != SocketTypes.Socket_UDP && socketTypeSibling != SocketTypes.Socket_UDP))
                            {
                                usedLocalPorts.Add(localPortSibling);
                                if (remoteIPAddress == remoteIPAddressSibling)
                                {
                                    usedRemotePortsWithSameIPAddress.Add(remotePortSibling);
                                }
                            }
                        }
                    }
                }
            }
            // If the search throws, the local port is kept and an error is logged.
            // nextFreeLocalPort then stays at the initial value for the loopback step below.
            UInt16 nextFreeLocalPort = initialLocalPort;
            try
            {
                nextFreeLocalPort = DetermineNextFreeUInt16(usedLocalPorts, initialLocalPort);
                if (nextFreeLocalPort != initialLocalPort)
                {
                    // Written only on change, so an unchanged port causes no parameter write.
                    LocalPort = nextFreeLocalPort;
                }
            }
            catch (InvalidOperationException)
            {
                string message = string.Format(Resources.ERROR_UNABLE_TO_CREATE_LOCAL_PORT);
                MalNode.AddLoggingError(DateTime.Now, message);
            }
            
            // On loopback the remote port must differ from the local one (see
            // ConnectionData.Verify), so the chosen local port counts as used when the remote port
            // is picked. Example: local 5000 is chosen and the remote port is 5000 with no sibling
            // using it; the remote port becomes 5001.
            if (remoteIPAddress == 0x7F000001 && !usedRemotePortsWithSameIPAddress.Contains(nextFreeLocalPort))
            {
                usedRemotePortsWithSameIPAddress.Add(nextFreeLocalPort);
            }
            
            UInt16 nextFreeRemotePort = initialRemotePort;
            try
            {
                nextFreeRemotePort = DetermineNextFreeUInt16(usedRemotePortsWithSameIPAddress, initialRemotePort);
                if (nextFreeRemotePort != initialRemotePort)
                {
                    RemotePort = nextFreeRemotePort;
                }
            }
            catch (InvalidOperationException)
            {
                string message = string.Format(Resources.ERROR_UNABLE_TO_CREATE_REMOTE_CONNECTION);
                MalNode.AddLoggingError(DateTime.Now, message);
            }
        }

        public virtual void InitAfterLoad()
        {
        }

        public virtual void CleanupBeforeUserDelete()
        {
        }

        /// <summary>
        /// Each typed property reads or writes the node parameter with the named key and casts the
        /// returned object. Nothing is cached, so every read reflects the node's current value.
        /// </summary>
        public SocketTypes SocketType
        {
            set
            {
                malNode.SetParameter("socketType", value);
            }
            get
            {
                return (SocketTypes)malNode.GetParameter("socketType");
            }
        }

        public UInt16 LocalPort
        {
            set
            {
                malNode.SetParameter("localPort", value);
            }
            get
            {
                return (UInt16)malNode.GetParameter("localPort");
            }
        }

        public UInt32 RemoteIPAddress
        {
            set
            {
                malNode.SetParameter("remoteIPAddress", value);
            }
            get
            {
                return (UInt32)malNode.GetParameter("remoteIPAddress");
            }
        }

        /// <summary>
        /// Dotted-text form of RemoteIPAddress, used in clash messages.
        /// </summary>
        public object remoteIPAddressString
        {
            get
            {
                return Tools.ToIPAddressString(RemoteIPAddress);
            }
        }

        /// <summary>
        /// Shows the general protocol tab when any of the three length fields is editable, so
        /// subclasses that lock all three hide it. Because the values are returned as object, each
        /// EnableEdit value must be a boxed bool for these casts to succeed.
        /// </summary>
        public virtual object dataProtocolGeneralSettingsTabVisible
        {
            get
            {
                return (bool)dataPackageLengthMaximumEnableEdit || (bool)protocolHeaderLengthEnableEdit || (bool)protocolTrailerLengthEnableEdit;
            }
        }

        /// <summary>
        /// The defaults allow editing. Protocol-specific subclasses return false to lock a field.
        /// </summary>
        public virtual object dataPackageLengthMaximumEnableEdit
        {
            get
            {
                return true;
            }
        }

        public virtual object protocolHeaderLengthEnableEdit
        {
            get
            {
                return true;
            }
        }

        public virtual object protocolTrailerLengthEnableEdit
        {
            get
            {
                return true;
            }
        }


        public UInt16 RemotePort
        {
            set
            {
                malNode.SetParameter("remotePort", value);
            }
            get
            {
                return (UInt16)malNode.GetParameter("remotePort");
            }
        }

        public UInt16 DataPackageLengthMaximum
        {
            set
            {
                malNode.SetParameter("dataPackageLengthMaximum", value);
            }
            get
            {
                return (UInt16)malNode.GetParameter("dataPackageLengthMaximum");
            }
        }

        public UInt16 ProtocolHeaderLength
        {
            set
            {
                malNode.SetParameter("protocolHeaderLength", value);
            }
            get
            {
                return (UInt16)malNode.GetParameter("protocolHeaderLength");
            }
        }

        public UInt16 ProtocolTrailerLength
        {
            set
            {
                malNode.SetParameter("protocolTrailerLength", value);
            }
            get
            {
                return (UInt16)malNode.GetParameter("protocolTrailerLength");
            }
        }

        /// <summary>
        /// Each ValidationEx copies the current connection settings, replaces only the edited field
        /// with the proposed value and checks the result. The node is not changed, and an empty
        /// return accepts the value.
        /// </summary>
        public string LocalSocketTypeValidationEx(MalParameterData newData)
        {
            ConnectionData newSettings = new ConnectionData(this);
            newSettings.SocketType = (SocketTypes)newData.Value;
            // format receives the socket type, the port and the conflicting system's name.
            return GetErrorStringWithConflictingLocalSocket(newSettings, Resources.ERROR_LOCAL_SOCKET_TYPE_NOT_ALLOWED);
        }

        public string LocalPortValidationEx(MalParameterData newData)
        {
            ConnectionData newSettings = new ConnectionData(this);
            newSettings.LocalPort = (UInt16)newData.Value;
            return GetErrorStringWithConflictingLocalSocket(newSettings, Resources.ERROR_LOCAL_PORT_NUMBER_NOT_ALLOWED);
        }

        public string RemoteIPAddressValidationEx(MalParameterData newData)
        {
            ConnectionData newSettings = new ConnectionData(this);
            newSettings.RemoteIPAddress = (UInt32)newData.Value;
            // format receives the address text, the port and the conflicting system's name.
            return GetErrorStringWithConflictingRemoteSocket(newSettings, Resources.ERROR_REMOTE_IP_ADDRESS_NOT_ALLOWED);
        }

        public string RemotePortValidationEx(MalParameterData newData)
        {
            ConnectionData newSettings = new ConnectionData(this);
            newSettings.RemotePort = (UInt16)newData.Value;
            return GetErrorStringWithConflictingRemoteSocket(newSettings, Resources.ERROR_REMOTE_PORT_NUMBER_NOT_ALLOWED);
        }

        /// <summary>
        /// Keeps header + trailer + 1 within 65535, so that a valid maximum package length can
        /// still exist. It trims the trailer first and the header only for what is left over, and
        /// adds a warning for each field it changes. Example: header 40000 and trailer 30000 give
        /// an excess of 70001 - 65535 = 4466; the trailer becomes 25534 and the header is left
        /// alone. The arithmetic is done in int, so the sum cannot wrap.
        /// </summary>
        internal void LimitProtocolOverheadToMaxValue()
        {
            string strMessage = string.Empty;

            int maximumValue = UInt16.MaxValue;
            int parmFutureHeaderLength = this.ProtocolHeaderLength;
            int parmFutureTrailerLength = this.ProtocolTrailerLength;

            int overheadExcess = parmFutureHeaderLength + parmFutureTrailerLength + 1 - maximumValue;

            if (overheadExcess > 0 && parmFutureTrailerLength > 0)
            {
                if (parmFutureTrailerLength >= overheadExcess)
                {
                    parmFutureTrailerLength -= overheadExcess;
                    overheadExcess = 0;
                }
                else
                {
                    overheadExcess -= parmFutureTrailerLength;
                    parmFutureTrailerLength = 0;
                }
                // Writes the trimmed value back to the node, so later checks and the user see the
                // limited length.
                this.ProtocolTrailerLength = (UInt16)parmFutureTrailerLength;
                strMessage = string.Format(Resources.WARNING_LIMIT_VARIABLE_TO_VALUE, Resources.PARAMETER_NAME_TRAILER_LENGHT, parmFutureTrailerLength);
                MalNode.AddStatusWarning((UInt16)EthConfigurationMessageType.LimitedProtocolTrailerLength, strMessage);
            }

            if (overheadExcess > 0 && parmFutureHeaderLength > 0)
            {
                if (parmFutureHeaderLength >= overheadExcess)
                {
                    parmFutureHeaderLength -= overheadExcess;
                    overheadExcess = 0;
                }
                else
                {
                    parmFutureHeaderLength = 0;
                }
                this.ProtocolHeaderLength = (UInt16)parmFutureHeaderLength;
                strMessage = string.Format(Resources.WARNING_LIMIT_VARIABLE_TO_VALUE, Resources.PARAMETER_NAME_HEADER_LENGHT, parmFutureHeaderLength);
                MalNode.AddStatusWarning((UInt16)EthConfigurationMessageType.LimitedProtocolHeaderLength, strMessage);
            }
        }

        /// <summary>
        /// The hint gives the smallest accepted maximum, header + trailer + 1. It is computed in
        /// UInt32 and capped at 65535, so header 10 and trailer 5 give 16.
        /// </summary>
        public string DataPackageLengthMaximumValidationEx(MalParameterData newData)
        {
            string strMessage = string.Empty;

            GeneralProtocolData newSettings = new GeneralProtocolData(this);
            newSettings.DataPackageLengthMaximum = (UInt16)newData.Value;
            strMessage = newSettings.Verify();
            if (!string.IsNullOrEmpty(strMessage))
            {
                string hintMessage;

                UInt32 minValueForDataPackageLengthMaximum = (UInt32)this.ProtocolHeaderLength + (UInt32)this.ProtocolTrailerLength + 1;
                if (minValueForDataPackageLengthMaximum > UInt16.MaxValue)
                {
                    minValueForDataPackageLengthMaximum = UInt16.MaxValue;
                }
                hintMessage = string.Format(Resources.HINT_MINIMUM_VALUE_WITH_CURRENT_SETTINGS_IS, Resources.PARAMETER_NAME_HEADER_LENGHT, Resources.PARAMETER_NAME_TRAILER_LENGHT, minValueForDataPackageLengthMaximum);
                strMessage += string.Format(" {0}", hintMessage);
            }

            return strMessage;
        }

        /// <summary>
        /// The hint gives the largest accepted header, maximum - trailer - 1, floored at 0. Maximum
        /// 100 and trailer 5 give 94. The subtraction is done on int, so it can go negative before
        /// the floor is applied.
        /// </summary>
        public string ProtocolHeaderLengthValidationEx(MalParameterData newData)
        {
            string strMessage = string.Empty;

            GeneralProtocolData newSettings = new GeneralProtocolData(this);
            newSettings.ProtocolHeaderLength = (UInt16)newData.Value;
            strMessage = newSettings.Verify();
            if (!string.IsNullOrEmpty(strMessage))
            {
                string hintMessage;

                Int32 maxValueforProtocolHeaderLength = this.DataPackageLengthMaximum - this.ProtocolTrailerLength - 1;
                if (maxValueforProtocolHeaderLength < 0)
                {
                    maxValueforProtocolHeaderLength = 0;
                }
                hintMessage = string.Format(Resources.HINT_MAXIMUM_VALUE_WITH_CURRENT_SETTINGS_IS, Resources.PARAMETER_NAME_DATA_PACKAGE_LENGHT_MAXIMUM, Resources.PARAMETER_NAME_TRAILER_LENGHT, maxValueforProtocolHeaderLength);
                strMessage += string.Format(" {0}", hintMessage);
            }

            return strMessage;
        }

        /// <summary>
        /// Mirror of the header check, with the roles of header and trailer swapped.
        /// </summary>
        public string ProtocolTrailerLengthValidationEx(MalParameterData newData)
        {
            string strMessage = string.Empty;

            GeneralProtocolData newSettings = new GeneralProtocolData(this);
            newSettings.ProtocolTrailerLength = (UInt16)newData.Value;
            strMessage = newSettings.Verify();
            if (!string.IsNullOrEmpty(strMessage))
            {
                string hintMessage;

                Int32 maxValueforProtocolTrailerLength = DataPackageLengthMaximum - this.ProtocolHeaderLength - 1;
                if (maxValueforProtocolTrailerLength < 0)
                {
                    maxValueforProtocolTrailerLength = 0;
                }
                hintMessage = string.Format(Resources.HINT_MAXIMUM_VALUE_WITH_CURRENT_SETTINGS_IS, Resources.PARAMETER_NAME_DATA_PACKAGE_LENGHT_MAXIMUM, Resources.PARAMETER_NAME_HEADER_LENGHT, maxValueforProtocolTrailerLength);
                strMessage += string.Format(" {0}", hintMessage);
            }

            return strMessage;
        }

        /// <summary>
        /// Called by EthConfiguration.VerifyConfiguration for each system. It clears the six status
        /// IDs that this class and EthConfiguration write, including the duplicate ones, which the
        /// configuration's pair check then adds again. Calling it after that check would erase
        /// them.
        /// </summary>
        internal void UpdateOwnSettingsVerification()
        {
            RemoveVerificationStatus();
            VerifyOwnSettings();
        }

        void RemoveVerificationStatus()
        {
            MalNode.RemoveStatus((UInt16)EthConfigurationMessageType.DuplicateLocalSocket);
            MalNode.RemoveStatus((UInt16)EthConfigurationMessageType.DuplicateRemoteConnection);
            MalNode.RemoveStatus((UInt16)EthConfigurationMessageType.OwnConnectionSettingsInvalid);
            MalNode.RemoveStatus((UInt16)EthConfigurationMessageType.OwnProtocolSettingsInvalid);
            MalNode.RemoveStatus((UInt16)EthConfigurationMessageType.LimitedProtocolTrailerLength);
            MalNode.RemoveStatus((UInt16)EthConfigurationMessageType.LimitedProtocolHeaderLength);
        }

        /// <summary>
        /// Order matters: the overhead limit may rewrite header and trailer, and the protocol check
        /// then sees the limited values. The strings returned by the checks are not used here.
        /// </summary>
        void VerifyOwnSettings()
        {
            VerifyOwnConnectionSettings();
            LimitProtocolOverheadToMaxValue();
            VerifyOwnProtocolSettings();
        }

        /// <summary>
        /// Reports an address problem as an error when the node is active and as a warning when it
        /// is not. It uses a fixed status ID that RemoveVerificationStatus clears.
        /// </summary>
        string VerifyOwnConnectionSettings()
        {
            string message;
            UInt16 statusID = (UInt16)EthConfigurationMessageType.OwnConnectionSettingsInvalid;
            ConnectionData currentSettings = new ConnectionData(this);
            message = currentSettings.Verify();

            if (!string.IsNullOrEmpty(message))
            {
                if (this.MalNode.Active)
                {
                    this.MalNode.AddStatusError(statusID, message);
                }
                else
                {
                    this.MalNode.AddStatusWarning(statusID, message);
                }
            }
            return message;
        }

        /// <summary>
        /// Same severity rule as the connection check, applied to the package length rule.
        /// </summary>
        string VerifyOwnProtocolSettings()
        {
            string message;
            UInt16 statusID = (UInt16)EthConfigurationMessageType.OwnProtocolSettingsInvalid;
            GeneralProtocolData currentSettings = new GeneralProtocolData(this);
            message = currentSettings.Verify();

            if (!string.IsNullOrEmpty(message))
            {
                if (this.MalNode.Active)
                {
                    this.MalNode.AddStatusError(statusID, message);
                }
                else
                {
                    this.MalNode.AddStatusWarning(statusID, message);
                }
            }
            return message;
        }

        /// <summary>
        /// Returns initialValue when it is not in usedValues. Otherwise it returns the nearest free
        /// value above it, falling back to a search below it. With one used value the answer is one
        /// step up, or one step down at 65535. usedValues is sorted in place, so callers get it
        /// back reordered. Throws InvalidOperationException when the downward search runs out at 0.
        /// </summary>
        UInt16 DetermineNextFreeUInt16(List<UInt16> usedValues, UInt16 initialValue)
        {
            int index = 0;
            UInt16 newValue = initialValue;
            if (usedValues.Count > 0 && usedValues.Contains(newValue))
            {
                if (usedValues.Count == 1)
                {
                    if (newValue == usedValues[0])
                    {
                        if (newValue < UInt16.MaxValue)
                        {
                            newValue += 1;
                        }
                        else
                        {
                            newValue -= 1;
                        }
                    }
                }
                else
                {
                    usedValues.Sort();

                    newValue = initialValue;
                    index = 0;
                    // Upward walk over the sorted list. index skips used values below the
                    // candidate, and each hit raises the candidate by one. The walk stops at a
                    // gap, at the end of the list or at 65535. Example: used {5000, 5001, 5003}
                    // with initial 5000 gives 5001, then 5002; 5003 is above 5002, so 5002 is
                    // returned.
                    while (index < usedValues.Count && (usedValues[index] <= newValue && newValue < UInt16.MaxValue))
                    {
                        if (usedValues[index] < newValue)
                        {
                            index += 1;
                        }
                        if (index < usedValues.Count && usedValues[index] == newValue)
                        {
                            newValue += 1;
                        }
                    }

                    // If the walk reaches 65535 with used values still ahead, a mirror walk runs
                    // downward from the initial value, lowering the candidate past each hit.
                    if (index < usedValues.Count && newValue == UInt16.MaxValue)
                    {
                        newValue = initialValue;
                        index = (usedValues.Count - 1);
                        while (index >= 0 && (usedValues[index] >= newValue && newValue > 0))
                        {
                            if (usedValues[index] > newValue)
                            {
                                index -= 1;
                            }
                            if (index >= 0 && usedValues[index] == newValue)
                            {
                                newValue -= 1;
                            }
                        }

                        if (index >= 0 && newValue == 0)
                        {
                            throw new InvalidOperationException("Unable to find a free UInt16Value.");
                        }
                    }
                }
            }
            return newValue;
        }

        /// <summary>
        /// Address rules from ConnectionData.Verify are reported first. The sibling search runs
        /// only when they pass, so at most one message is returned.
        /// </summary>
        string GetErrorStringWithConflictingLocalSocket(ConnectionData settings, string format)
        {
            string message = settings.Verify();
            if (string.IsNullOrEmpty(message))
            {
                string systemName;
                string socketType;
                EthSystemBase conflictingSystem = GetSystemWithConflictingLocalSocket(settings);
                if (conflictingSystem != null)
                {
                    systemName = conflictingSystem.MalNode.Name;
                    socketType  = settings.SocketType == SocketTypes.Socket_UDP ? "UDP" : "TCP";
                    message = string.Format(format, socketType, settings.LocalPort, systemName);
                }
            }

            return message;
        }

        /// <summary>
        /// Returns the first sibling, in the configuration's child order, with the same socket
        /// class and local port, or null. This system itself, non-Ethernet children and a missing
        /// configuration are all skipped. Active state is not considered.
        /// </summary>
        EthSystemBase GetSystemWithConflictingLocalSocket(ConnectionData settings)
        {
            EthSystemBase conflicting = null;
            IMalConfiguration malConfig = malNode.MalConfiguration;
            if ( malConfig != null)
            {
                List<IMalNodeExtension> systems = malConfig.ChildExtensionList;
                if (systems != null)
                {
                    foreach (IMalNodeExtension mex in systems)
                    {
                        EthSystemBase system = mex as EthSystemBase;
                        if ((system != null) && (system != this))
                        {
                            SocketTypes systemSocketType = system.SocketType;
                            UInt16 systemLocalPort = system.LocalPort;
                            if ((settings.SocketType == SocketTypes.Socket_UDP && systemSocketType == SocketTypes.Socket_UDP)
                             || (settings.SocketType != SocketTypes.Socket_UDP && systemSocketType != SocketTypes.Socket_UDP))
                            {
                                if (settings.LocalPort == systemLocalPort)
                                {
                                    conflicting = system;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return conflicting;
        }

        string GetErrorStringWithConflictingRemoteSocket(ConnectionData settings, string format)
        {
            string message = settings.Verify();
            if (string.IsNullOrEmpty(message))
            {
                string systemName;
                string ipAddress;
                EthSystemBase conflictingSystem = GetSystemWithConflictingRemoteSocket(settings);
                if (conflictingSystem != null)
                {
                    systemName = conflictingSystem.MalNode.Name;
                    ipAddress = Tools.ToIPAddressString(settings.RemoteIPAddress);
                    message = string.Format(format, ipAddress, settings.RemotePort, systemName);
                }
            }

            return message;
        }

        /// <summary>
        /// Same search as the local one, but a conflict needs both the remote address and the
        /// remote port to match.
        /// </summary>
        EthSystemBase GetSystemWithConflictingRemoteSocket(ConnectionData settings)
        {
            EthSystemBase conflicting = null;
            IMalConfiguration malConfig = malNode.MalConfiguration;
            if (malConfig != null)
            {
                List<IMalNodeExtension> systems = malConfig.ChildExtensionList;
                if (systems != null)
                {
                    foreach (IMalNodeExtension mex in systems)
                    {
                        EthSystemBase system = mex as EthSystemBase;
                        if ((system != null) && (system != this))
                        {
                            SocketTypes systemSocketType = system.SocketType;
                            UInt32 systemRemoteIPAddress = system.RemoteIPAddress;
                            UInt16 systemRemotePort = system.RemotePort;

                            if ((settings.SocketType == SocketTypes.Socket_UDP && systemSocketType == SocketTypes.Socket_UDP)
                             || (settings.SocketType != SocketTypes.Socket_UDP && systemSocketType != SocketTypes.Socket_UDP))
                            {
                                if (settings.RemoteIPAddress == systemRemoteIPAddress && settings.RemotePort == systemRemotePort)
                                {
                                    conflicting = system;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return conflicting;
        }
    }
}
