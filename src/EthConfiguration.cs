/*
 * Checks that the Ethernet systems under one configuration node do not clash with each other, and
 * reports the results as node statuses. The create, load and pre-init hooks run
 * VerifyConfiguration, which copies each child system into a ConnectionData and lets each child
 * redo its own checks. It then compares every pair of systems in the same socket class.
 * AppendStatus writes each clash onto both system nodes, and two StatusMessageHelper instances
 * collect the worst severity seen for the configuration node itself. MalNode must be set before
 * any verifying hook runs.
 */
using System;
using System.Collections.Generic;
using Eth.Configuration.Properties;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;

namespace Eth
{
    /// <summary>
    /// Holds one status entry (ID, severity and text) for a node. Severity only moves upward, so
    /// several findings can be merged before AddStatus publishes the result.
    /// </summary>
    class StatusMessageHelper
    {
        public UInt16 StatusID;
        /// <summary>
        /// Starts at Status_OK. SetStatus only replaces it with a value that is greater in the
        /// StatusType enum order.
        /// </summary>
        public StatusType Status;
        public string Text;

        /// <summary>
        /// Hidden so that every instance carries a status ID.
        /// </summary>
        private StatusMessageHelper()
        {
        }

        public StatusMessageHelper(UInt16 statusID, string message)
        {
            StatusID = statusID;
            Status = StatusType.Status_OK;
            // A null message becomes empty text, so AddStatus never publishes null.
            Text = message != null ? message : string.Empty;
        }

        /// <summary>
        /// Replaces the text whatever the severity is; null keeps the current text.
        /// </summary>
        public void SetMessage(string newMessage)
        {
            if (newMessage != null)
            {
                Text = newMessage;
            }
        }

        public void SetError(string message)
        {
            SetStatus(StatusType.Status_Error, message);
        }

        public void SetWarning(string message)
        {
            SetStatus(StatusType.Status_Warning, message);
        }

        public void SetError()
        {
            SetStatus(StatusType.Status_Error, null);
        }

        public void SetWarning()
        {
            SetStatus(StatusType.Status_Warning, null);
        }

        public void SetStatus(StatusType newStatus)
        {
            SetStatus(newStatus, null);
        }

        /// <summary>
        /// Escalates only. If newStatus is not greater than the current value in enum order, both
        /// status and text stay as they are, so the first message recorded at the highest level
        /// wins.
        /// </summary>
        public void SetStatus(StatusType newStatus, string newMessage)
        {
            if (Status < newStatus)
            {
                Status = newStatus;
                if (newMessage != null)
                {
                    Text = newMessage;
                }
            }
        }

        /// <summary>
        /// Publishes the collected state to node. The old entry with this ID is cleared first, so a
        /// second call replaces the entry instead of stacking another one. Status_Info is added
        /// without the ID, and Status_OK leaves the node with no entry for it. A null node does
        /// nothing.
        /// </summary>
        public void AddStatus(IMalNode node)
        {
            if (node != null)
            {
                node.RemoveStatus(StatusID);

                switch (Status)
                {
                    case StatusType.Status_Error:
                        node.AddStatusError(StatusID, Text);
                        break;

                    case StatusType.Status_Warning:
                        node.AddStatusWarning(StatusID, Text);
                        break;

                    case StatusType.Status_Info:
                        node.AddStatusInformation(Text);
                        break;

                    case StatusType.Status_OK:
                        node.RemoveStatus(StatusID);
                        break;

                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Extension on the configuration node that owns the Ethernet systems. Only the create, load
    /// and pre-init hooks do any work.
    /// </summary>
    public class EthConfiguration : IMalConfigurationExtensionV2
    {
        /// <summary>
        /// Configuration node. VerifyConfiguration reads its children and publishes the summary
        /// statuses to it.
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


        public void InitAfterUserCreate()
        {
            VerifyConfiguration();
        }

        public void InitAfterLoad()
        {
            VerifyConfiguration();
        }

        public void CleanupBeforeUserDelete()
        {
        }


        public void PreDetectHardware()
        {
        }

        public void PostDetectHardware()
        {
        }


        public void PreInitHardware()
        {
            VerifyConfiguration();
        }

        public void PostInitHardware()
        {
        }


        public void PreResetHardware()
        {
        }

        public void PostResetHardware()
        {
        }


        public void PreSyncHardware()
        {
        }

        public void PostSyncHardware()
        {
        }


        public void PreExitConfiguration()
        {
        }

        public void PostExitConfiguration()
        {
        }


        public void PreStartAcquisition()
        {
        }

        public void PostStartAcquisition()
        {
        }


        public void PreStopAcquisition()
        {
        }

        public void PostStopAcquisition()
        {
        }


        /// <summary>
        /// Every child extension must be an EthSystemBase, because the foreach casts each element.
        /// The first loop runs the per-system checks, which also clear each node's old duplicate
        /// statuses, so the pairwise loop below starts from clean nodes.
        /// </summary>
        void VerifyConfiguration()
        {
            List<ConnectionData> systems = new List<ConnectionData>();
            StatusType errorStatus = StatusType.Status_OK;
            // Summary helpers for the configuration node, one per kind of clash. They start at OK
            // and are raised by AppendStatus.
            StatusMessageHelper statusMessageHelperCollidingLocalPorts = new StatusMessageHelper((UInt16)EthConfigurationMessageType.DuplicateLocalSocket, string.Format(Resources.ERROR_CONFIGURATION_DUPLICATE_LOCAL_SOCKET));
            StatusMessageHelper statusMessageHelperCollidingRemoteConnections = new StatusMessageHelper((UInt16)EthConfigurationMessageType.DuplicateRemoteConnection, string.Format(Resources.ERROR_CONFIGURATION_DUPLICATE_REMOTE_CONNECTION));

            foreach (EthSystemBase system in MalNode.ChildExtensionList)
            {
                systems.Add(new ConnectionData(system));
                system.UpdateOwnSettingsVerification();
            }

            // Visits each unordered pair once. With 3 systems the pairs are (0,1), (0,2) and
            // (1,2).
            for (int i = 0; i < systems.Count - 1; i++)
            {
                ConnectionData systemI = systems[i];
                for (int j = i + 1; j < systems.Count; j++)
                {
                    ConnectionData systemJ = systems[j];
                    if (systemI != null && systemJ != null)
                    {
                        // Only systems of the same class are compared: two UDP systems, or two
                        // non-UDP systems. A pair of one UDP and one non-UDP system is never
                        // flagged.
                        if ((systemI.SocketType == SocketTypes.Socket_UDP && systemJ.SocketType == SocketTypes.Socket_UDP)
                          || (systemI.SocketType != SocketTypes.Socket_UDP && systemJ.SocketType != SocketTypes.Socket_UDP))
                        {
                            // A clash is an error only when both nodes are active. If either node
                            // is inactive it is a warning.
                            if (systemI.System.MalNode.Active && systemJ.System.MalNode.Active)
                            {
                                errorStatus = StatusType.Status_Error;
                            }
                            else
                            {
                                errorStatus = StatusType.Status_Warning;
                            }

                            // The two checks run independently, so a pair with an equal local port
                            // and an equal remote address and port gets two entries.
                            if (systemI.LocalPort == systemJ.LocalPort)
                            {
                                AppendStatus(systemI, systemJ, statusMessageHelperCollidingLocalPorts, errorStatus);
                            }

                            if (systemI.RemoteIPAddress == systemJ.RemoteIPAddress && systemI.RemotePort == systemJ.RemotePort)
                            {
                                AppendStatus(systemI, systemJ, statusMessageHelperCollidingRemoteConnections, errorStatus);
                            }
                        }
                    }
                }
            }

            // Published after all pairs, so the configuration node gets the worst severity seen.
            // With no clash each helper stays at OK and its old entry is removed.
            statusMessageHelperCollidingLocalPorts.AddStatus(malNode);
            statusMessageHelperCollidingRemoteConnections.AddStatus(malNode);
            
        }

        /// <summary>
        /// Writes one clash onto both system nodes under the helper's status ID, then raises the
        /// helper. Each node's message names its own system first and the other system second. Port
        /// and address come from systemI; for the clash being reported they equal systemJ's.
        /// </summary>
        void AppendStatus(ConnectionData systemI, ConnectionData systemJ, StatusMessageHelper statusMessageHelper, StatusType errorStatus)
        {
            string socketType = string.Empty;
            string messageI = string.Empty;
            string messageJ = string.Empty;
            UInt16 statusID = statusMessageHelper.StatusID;
            IMalNode nodeI = systemI.System.MalNode;
            IMalNode nodeJ = systemJ.System.MalNode;

            // Both systems are in the same class here, so systemI's type labels the pair. Anything
            // that is not UDP is shown as TCP.
            socketType = systemI.SocketType == SocketTypes.Socket_UDP ? "UDP" : "TCP";
            switch ((EthConfigurationMessageType)statusID)
            {
                case EthConfigurationMessageType.DuplicateLocalSocket:
                    messageI = string.Format(Resources.ERROR_SYSTEM_DUPLICATE_LOCAL_SOCKET, nodeI.Name, nodeJ.Name, socketType, systemI.LocalPort);
                    messageJ = string.Format(Resources.ERROR_SYSTEM_DUPLICATE_LOCAL_SOCKET, nodeJ.Name, nodeI.Name, socketType, systemI.LocalPort);
                    break;
                case EthConfigurationMessageType.DuplicateRemoteConnection:
                    messageI = string.Format(Resources.ERROR_SYSTEM_DUPLICATE_REMOTE_CONNECTION, nodeI.Name, nodeJ.Name, systemI.System.remoteIPAddressString, systemI.RemotePort);
                    messageJ = string.Format(Resources.ERROR_SYSTEM_DUPLICATE_REMOTE_CONNECTION, nodeJ.Name, nodeI.Name, systemI.System.remoteIPAddressString, systemI.RemotePort);
                    break;

                default:
                    break;
            }

            // VerifyConfiguration passes only Error or Warning. Any other value writes nothing to
            // the nodes but still reaches SetStatus.
            switch (errorStatus)
            {
                case StatusType.Status_Error:
                    nodeI.AddStatusError(statusID, messageI);
                    nodeJ.AddStatusError(statusID, messageJ);
                    break;

                case StatusType.Status_Warning:
                    nodeI.AddStatusWarning(statusID, messageI);
                    nodeJ.AddStatusWarning(statusID, messageJ);
                    break;

                default:
                    break;
            }

            statusMessageHelper.SetStatus(errorStatus);
        }
    }
}
