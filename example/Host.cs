// Plays the host application's part: creates the plug-in's real classes, joins them to stand-in
// nodes and calls them as the host does.
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using Eth;
using IPETRONIK.IPEmotion.Acquisition.MalApi;

namespace Example
{
    public class Host
    {
        public StandInNode Configuration;

        /// <summary>
        /// Starts a new configuration, as the host does when the user creates one.
        /// </summary>
        public Host()
        {
            EthConfiguration extension = new EthConfiguration();
            // The configuration is the root node, so it has no parent configuration, and it is
            // always made active.
            Configuration = new StandInNode("Configuration", extension, null, true);
            // Node and extension are joined both ways before InitAfterUserCreate runs, so MalNode
            // already returns this node during that call.
            extension.MalNode = Configuration;
            extension.InitAfterUserCreate();
        }

        public EthConfiguration Extension
        {
            get
            {
                return (EthConfiguration)Configuration.Extension;
            }
        }

        /// <summary>
        /// Creates a node for Eth.className with the host's defaults and joins it to the
        /// configuration; InitAfterUserCreate is not called yet.
        /// </summary>
        public EthSystemBase CreateSystem(string className, string name, bool active)
        {
            // Looked up by name in the assembly that defines EthSystemBase. A name not found
            // there, or a class not derived from EthSystemBase, gives ArgumentException, which
            // Program reports as an error line.
            Type type = typeof(EthSystemBase).Assembly.GetType("Eth." + className);
            if (type == null || !typeof(EthSystemBase).IsAssignableFrom(type))
            {
                throw new ArgumentException("unknown class " + className);
            }
            EthSystemBase system = (EthSystemBase)Activator.CreateInstance(type);
            StandInNode node = new StandInNode(name, system, Configuration, active);
            node.SetParameter("socketType", SocketTypes.Socket_UDP);
            node.SetParameter("localPort", (UInt16)5000);
            node.SetParameter("remoteIPAddress", (UInt32)0xC0A80001);
            node.SetParameter("remotePort", (UInt16)5000);
            node.SetParameter("dataPackageLengthMaximum", (UInt16)1024);
            node.SetParameter("protocolHeaderLength", (UInt16)0);
            node.SetParameter("protocolTrailerLength", (UInt16)0);
            system.MalNode = node;
            // Joining the configuration's list makes the new system a sibling that later checks
            // see. Tests change properties between this call and InitAfterUserCreate.
            Configuration.ChildExtensionList.Add(system);
            return system;
        }

        public EthSystemBase AddSystem(string className, string name, bool active)
        {
            // The user's create path: the system is initialised at once, which in the tests moves
            // its ports off siblings already in the list.
            EthSystemBase system = CreateSystem(className, name, active);
            system.InitAfterUserCreate();
            return system;
        }

        public EthSystemBase FindSystem(string name)
        {
            foreach (EthSystemBase system in Configuration.ChildExtensionList)
            {
                if (system.MalNode.Name == name)
                {
                    return system;
                }
            }
            throw new ArgumentException("unknown system " + name);
        }

        /// <summary>
        /// Proposes a value as the host's edit field does: the parameter's validation hook
        /// answers, and the value is stored only when the answer is empty.
        /// </summary>
        public string Propose(string name, string parameter, string text)
        {
            EthSystemBase system = FindSystem(name);
            Func<MalParameterData, string> hook;
            object value;
            // The hook is chosen before the text is parsed, so an unknown parameter name fails
            // even when the text is valid.
            switch (parameter)
            {
                case "socketType":
                    hook = system.LocalSocketTypeValidationEx;
                    break;
                case "localPort":
                    hook = system.LocalPortValidationEx;
                    break;
                case "remoteIPAddress":
                    hook = system.RemoteIPAddressValidationEx;
                    break;
                case "remotePort":
                    hook = system.RemotePortValidationEx;
                    break;
                case "dataPackageLengthMaximum":
                    hook = system.DataPackageLengthMaximumValidationEx;
                    break;
                case "protocolHeaderLength":
                    hook = system.ProtocolHeaderLengthValidationEx;
                    break;
                case "protocolTrailerLength":
                    hook = system.ProtocolTrailerLengthValidationEx;
                    break;
                default:
                    throw new ArgumentException("unknown parameter " + parameter);
            }

            if (parameter == "socketType")
            {
                // Takes a case-sensitive name such as TCP_Client; Enum.Parse also accepts a
                // numeric string, and unknown text throws ArgumentException.
                value = Enum.Parse<SocketTypes>(text);
            }
            else if (parameter == "remoteIPAddress")
            {
                value = BinaryPrimitives.ReadUInt32BigEndian(IPAddress.Parse(text).GetAddressBytes());
            }
            else
            {
                // All other parameters are UInt16: "65536" or "-1" throws OverflowException and
                // "abc" throws FormatException, both caught by Program.
                value = UInt16.Parse(text, CultureInfo.InvariantCulture);
            }

            // The hook judges the proposed value while the node still holds the old one, so a
            // rejected proposal leaves the stored value unchanged.
            string message = hook(new MalParameterData(value));
            if (string.IsNullOrEmpty(message))
            {
                system.MalNode.SetParameter(parameter, value);
            }
            return message;
        }

        public void Load()
        {
            Extension.InitAfterLoad();
            foreach (IMalNodeExtension system in Configuration.ChildExtensionList)
            {
                system.InitAfterLoad();
            }
        }

        public void InitHardware()
        {
            Extension.PreInitHardware();
            Extension.PostInitHardware();
        }
    }
}
