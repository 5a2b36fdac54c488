/*
 * Checks the plug-in's behaviour end to end through Example.Host. Tests create or add systems,
 * propose values as the edit fields do, and run the create, load or hardware-init entry points.
 * They then compare ports, lengths, display flags, validation answers and node statuses with exact
 * expected values. xUnit builds a new class instance for each test, so the host field gives every
 * test its own configuration. CreateSystem is used where a property must change before init or
 * verification; AddSystem is used for the user's create path.
 */
using System;
using System.Linq;
using Eth;
using Example;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using Xunit;

namespace Eth.Tests
{
    /// <summary>
    /// One test for each job of the plug-in, through the example's host joining.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Exact texts the plug-in returns. They are internal so RuleTests can reuse them, and
        /// longer expected messages are built by appending to them.
        /// </summary>
        internal const string SumTooBig = "Protocol limitation: Sum of protocol header and trailer could not be bigger than maximum data packet length.";
        internal const string InvalidIP = "0.0.0.0 is reserved for broadcast or is used as non-reserved Internet IP address.";
        internal const string EndsWith255 = "IP Address ends with 255. This is a broadcast address and it is not supported in many cases.";

        Host host = new Host();

        /// <summary>
        /// The statuses of a node as "Level ID" items, e.g. "Error 0, Warning 5".
        /// </summary>
        internal static string Statuses(IMalNode node)
        {
            // Substring(7) drops the "Status_" prefix, so Status_Error with ID 0 gives "Error 0".
            // An information status has no ID and gives "Info ".
            return string.Join(", ", ((StandInNode)node).Statuses.Select(status => status.Level.ToString().Substring(7) + " " + status.ID));
        }

        [Fact]
        public void AddedSystemMovesItsPortsOffSameFamilySiblings()
        {
            EthSystemBase onLocalhost = host.CreateSystem("EthSystemBinaryInput", "A", true);
            onLocalhost.RemoteIPAddress = 0x7F000001;
            onLocalhost.InitAfterUserCreate();
            // B and C are added after A. B's default local 5000 is taken, so it gets 5001; C finds
            // 5000 and 5001 taken and gets 5002.
            EthSystemBase b = host.AddSystem("EthSystemBinaryOutput", "B", true);
            EthSystemBase c = host.AddSystem("EthSystemAKProtocolInput", "C", true);

            Assert.Equal((5000, 5001), (onLocalhost.LocalPort, onLocalhost.RemotePort));
            Assert.Equal((5001, 5000), (b.LocalPort, b.RemotePort));
            Assert.Equal((5002, 5001), (c.LocalPort, c.RemotePort));
        }

        [Fact]
        public void AKProtocolInputPresetsAndLocksHeaderAndTrailer()
        {
            EthSystemBase ak = host.AddSystem("EthSystemAKProtocolInput", "AK", true);

            Assert.Equal((6, 1), (ak.ProtocolHeaderLength, ak.ProtocolTrailerLength));
            Assert.False((bool)ak.protocolHeaderLengthEnableEdit);
            Assert.False((bool)ak.protocolTrailerLengthEnableEdit);
            Assert.True((bool)ak.dataPackageLengthMaximumEnableEdit);
        }

        [Fact]
        public void MahaMetPresetsLengthsAndHidesTheGeneralSettingsTab()
        {
            EthSystemBase maha = host.AddSystem("EthSystemMahaMet6_2", "Maha", true);

            Assert.Equal((1, 1), (maha.ProtocolHeaderLength, maha.ProtocolTrailerLength));
            Assert.False((bool)maha.dataPackageLengthMaximumEnableEdit);
            Assert.False((bool)maha.dataProtocolGeneralSettingsTabVisible);
        }

        [Fact]
        public void LocalSocketTypeAndPortAreCheckedAgainstSiblings()
        {
            host.AddSystem("EthSystemBinaryInput", "A", true);
            host.AddSystem("EthSystemBinaryInput", "B", true);

            // Trace: while A and B are both UDP, B may not take A's port 5000. Once A is
            // TCP_Client, UDP 5000 no longer clashes, but B turning TCP_Server then clashes with
            // A's TCP 5000.
            Assert.Equal("Local UDP port number 5000 is not allowed: A already uses it.", host.Propose("B", "localPort", "5000"));
            Assert.Equal("", host.Propose("B", "localPort", "6000"));
            Assert.Equal("", host.Propose("A", "socketType", "TCP_Client"));
            Assert.Equal("", host.Propose("B", "localPort", "5000"));
            Assert.Equal("Local socket type TCP is not allowed: A already uses local TCP port 5000.", host.Propose("B", "socketType", "TCP_Server"));
            Assert.Equal((SocketTypes.TCP_Client, 5000, SocketTypes.Socket_UDP, 5000), (host.FindSystem("A").SocketType, host.FindSystem("A").LocalPort, host.FindSystem("B").SocketType, host.FindSystem("B").LocalPort));
        }

        [Fact]
        public void RemoteIPAddressAndPortAreCheckedByOwnRulesThenAgainstSiblings()
        {
            host.AddSystem("EthSystemBinaryInput", "A", true);
            host.AddSystem("EthSystemPlainASCIIOutput", "B", true);

            Assert.Equal(InvalidIP, host.Propose("B", "remoteIPAddress", "0.0.0.0"));
            Assert.Equal(EndsWith255 + " UDP broadcasting is not supported. UDP broadcast packages could not be received.", host.Propose("B", "remoteIPAddress", "192.168.0.255"));
            Assert.Equal("Remote port number 5000 is not allowed: A already connects to 192.168.0.1:5000.", host.Propose("B", "remotePort", "5000"));
            Assert.Equal("", host.Propose("B", "remoteIPAddress", "192.168.0.2"));
            Assert.Equal("", host.Propose("B", "remotePort", "5000"));
            Assert.Equal("Remote IP-address 192.168.0.1 is not allowed: A already connects to 192.168.0.1:5000.", host.Propose("B", "remoteIPAddress", "192.168.0.1"));
            Assert.Equal("", host.Propose("B", "remoteIPAddress", "127.0.0.1"));
            Assert.Equal("Local and remote port numbers must be different, if they are in same network.", host.Propose("B", "remotePort", "5001"));
            Assert.Equal((0x7F000001u, 5000), (host.FindSystem("B").RemoteIPAddress, host.FindSystem("B").RemotePort));
        }

        [Fact]
        public void LengthsAreCheckedWithAHintOfTheValueThatWouldPass()
        {
            host.AddSystem("EthSystemBinaryInput", "A", true);

            // The sum of header and trailer must stay below the maximum length. With maximum 1024
            // and trailer 0, the largest header is 1024-0-1 = 1023, so 1024 fails.
            Assert.Equal(SumTooBig + " Maximum value with current settings of Data packet length limit (Bytes) and Protocol trailer length is 1023.", host.Propose("A", "protocolHeaderLength", "1024"));
            Assert.Equal("", host.Propose("A", "protocolHeaderLength", "1000"));
            // With header 1000, the largest trailer is 1024-1000-1 = 23, and the smallest maximum
            // length is 1000+23+1 = 1024, so 1023 fails.
            Assert.Equal(SumTooBig + " Maximum value with current settings of Data packet length limit (Bytes) and Protocol header length is 23.", host.Propose("A", "protocolTrailerLength", "24"));
            Assert.Equal("", host.Propose("A", "protocolTrailerLength", "23"));
            Assert.Equal(SumTooBig + " Minimum value with current settings of Protocol header length and Protocol trailer length is 1024.", host.Propose("A", "dataPackageLengthMaximum", "1023"));
            Assert.Equal((1024, 1000, 23), (host.FindSystem("A").DataPackageLengthMaximum, host.FindSystem("A").ProtocolHeaderLength, host.FindSystem("A").ProtocolTrailerLength));
        }

        [Theory]
        [InlineData("create")]
        [InlineData("load")]
        [InlineData("init")]
        public void VerificationMarksOwnErrorsAndClashingPairs(string entry)
        {
            EthSystemBase a = host.CreateSystem("EthSystemBinaryInput", "A", true);
            EthSystemBase b = host.CreateSystem("EthSystemBinaryInput", "B", true);
            b.DataPackageLengthMaximum = 0;
            EthSystemBase c = host.CreateSystem("EthSystemBinaryInput", "C", true);
            c.LocalPort = 6000;
            c.RemoteIPAddress = 0;

            if (entry == "create")
            {
                host.Extension.InitAfterUserCreate();
            }
            else if (entry == "load")
            {
                host.Load();
            }
            else
            {
                host.InitHardware();
            }

            Assert.Equal("Error 0, Error 1", Statuses(a.MalNode));
            // A node's own errors (3 for length, 2 for IP) come before its clash errors 0 and 1.
            // The configuration gets one summary per clash kind, and all three entry points must
            // give the same result.
            Assert.Equal("Error 3, Error 0, Error 1", Statuses(b.MalNode));
            Assert.Equal("Error 2", Statuses(c.MalNode));
            Assert.Equal("Duplicate socket settings: ethernet module B already has same settings as A (local UDP port 5000).", ((StandInNode)a.MalNode).Statuses[0].Text);
            Assert.Equal("Duplicate TCP Client connection: ethernet module A already has TCP Client to same server as B (192.168.0.1:5000).", ((StandInNode)b.MalNode).Statuses[2].Text);
            Assert.Equal(new[] { "Duplicate socket settings: local UDP socket has same settings.", "Duplicate TCP Client connection: two TCP Clients to same server." }, host.Configuration.Statuses.Select(status => status.Text));
            Assert.Equal("Error 0, Error 1", Statuses(host.Configuration));
        }

        [Fact]
        public void RemoteIPAddressIsShownDottedAndLengthsAreEditable()
        {
            EthSystemBase a = host.AddSystem("EthSystemBinaryInput", "A", true);
            host.Propose("A", "remoteIPAddress", "10.1.2.3");

            // Propose stores 0x0A010203 and the display field shows it dotted. A plain BinaryInput
            // keeps every edit flag and the general settings tab on.
            Assert.Equal("10.1.2.3", a.remoteIPAddressString);
            Assert.True((bool)a.dataProtocolGeneralSettingsTabVisible);
            Assert.True((bool)a.dataPackageLengthMaximumEnableEdit);
            Assert.True((bool)a.protocolHeaderLengthEnableEdit);
            Assert.True((bool)a.protocolTrailerLengthEnableEdit);
        }
    }
}
