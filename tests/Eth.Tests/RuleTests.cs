/*
 * Pins single rules of the plug-in, such as the free-port search, clash kinds, rule order,
 * inactive systems and overhead cutting, each with a fresh Host per test. Stored builds a
 * BinaryInput system with a chosen local port and no init, so a port is kept even where it
 * clashes. Tests then init just the system under study, or run Load and InitHardware over all of
 * them. Expected texts and status formatting come from JobTests.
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
    /// The rules that the jobs rest on, each once.
    /// </summary>
    public class RuleTests
    {
        Host host = new Host();

        EthSystemBase Stored(string name, UInt16 localPort)
        {
            EthSystemBase system = host.CreateSystem("EthSystemBinaryInput", name, true);
            system.LocalPort = localPort;
            return system;
        }

        [Fact]
        public void FreePortSearchSkipsARunOfUsedPortsAndSearchesDownwardAt65535()
        {
            // Trace: FromTen starts on used 10, skips 10 and 11 and stops on free 12, although 13
            // is used. FromTop starts on 65535, finds no room above and searches down past 65534
            // to 65533.
            Stored("S10", 10);
            Stored("S11", 11);
            Stored("S13", 13);
            Stored("S65534", 65534);
            Stored("S65535", 65535);
            EthSystemBase fromTen = Stored("FromTen", 10);
            fromTen.InitAfterUserCreate();
            EthSystemBase fromTop = Stored("FromTop", 65535);
            fromTop.InitAfterUserCreate();

            Assert.Equal(12, fromTen.LocalPort);
            Assert.Equal(65533, fromTop.LocalPort);
        }

        [Fact]
        public void NoFreeLocalPortIsLoggedOnTheNode()
        {
            // Fills every port from 1 to 65535, so none is free. The new system keeps its default
            // 5000 and gets a logged error rather than a status.
            for (int port = 1; port <= UInt16.MaxValue; port++)
            {
                Stored("S" + port, (UInt16)port);
            }
            EthSystemBase system = host.AddSystem("EthSystemBinaryInput", "New", true);

            Assert.Equal(5000, system.LocalPort);
            Assert.Equal("Unable to connect: local port already in use.", ((StandInNode)system.MalNode).LoggedErrors.Single().Text);
        }

        [Fact]
        public void UdpNeverClashesWithTcpButTcpClientClashesWithTcpServer()
        {
            EthSystemBase client = Stored("Client", 5000);
            client.SocketType = SocketTypes.TCP_Client;
            // The UDP system, added between the two TCP systems, keeps 5000 for both ports and
            // gets no status. Load reports the TCP_Client and TCP_Server on 5000 as a clash.
            EthSystemBase udp = host.AddSystem("EthSystemBinaryInput", "Udp", true);
            EthSystemBase server = Stored("Server", 5000);
            server.SocketType = SocketTypes.TCP_Server;
            host.Load();

            Assert.Equal((5000, 5000), (udp.LocalPort, udp.RemotePort));
            Assert.Equal("", JobTests.Statuses(udp.MalNode));
            Assert.Equal("Error 0, Error 1", JobTests.Statuses(client.MalNode));
            Assert.Equal("Error 0, Error 1", JobTests.Statuses(server.MalNode));
            Assert.Equal("Duplicate socket settings: ethernet module Server already has same settings as Client (local TCP port 5000).", ((StandInNode)client.MalNode).Statuses[0].Text);
        }

        [Fact]
        public void OwnRulesAnswerBeforeClashesAndOnlyTheFirstMatchingOne()
        {
            Stored("A", 5000);
            EthSystemBase b = Stored("B", 6000);
            b.RemoteIPAddress = 0;

            // B's own invalid remote IP answers its port proposal, although 5000 would also clash
            // with A. A's proposal gets only the broadcast sentence.
            Assert.Equal(JobTests.InvalidIP, host.Propose("B", "localPort", "5000"));
            Assert.Equal(JobTests.EndsWith255, host.Propose("A", "remoteIPAddress", "10.0.0.255"));
        }

        [Fact]
        public void AnInactiveSystemTurnsClashesAndOwnErrorsIntoWarnings()
        {
            EthSystemBase active = Stored("Active", 5000);
            EthSystemBase inactive = host.CreateSystem("EthSystemBinaryInput", "Inactive", false);
            inactive.RemoteIPAddress = 0;
            inactive.DataPackageLengthMaximum = 0;
            host.Load();

            Assert.Equal("Warning 0", JobTests.Statuses(active.MalNode));
            Assert.Equal("Warning 2, Warning 3, Warning 0", JobTests.Statuses(inactive.MalNode));
            Assert.Equal("Warning 0", JobTests.Statuses(host.Configuration));
        }

        [Fact]
        public void OverheadIsCutTrailerFirstThenHeader()
        {
            // TrailerOnly: 65000 + 1000 exceeds 65535, so the trailer is cut to 65535-65000-1 =
            // 534 and the header is kept. Both: even trailer 0 leaves 65535 too big, so the
            // trailer goes to 0 (warning 5), then the header to 65535-0-1 = 65534 (warning 4).
            EthSystemBase trailerOnly = Stored("TrailerOnly", 1000);
            trailerOnly.DataPackageLengthMaximum = 65535;
            trailerOnly.ProtocolHeaderLength = 65000;
            trailerOnly.ProtocolTrailerLength = 1000;
            EthSystemBase both = Stored("Both", 2000);
            both.RemotePort = 2000;
            both.DataPackageLengthMaximum = 65535;
            both.ProtocolHeaderLength = 65535;
            both.ProtocolTrailerLength = 10;
            host.Load();

            Assert.Equal((65000, 534), (trailerOnly.ProtocolHeaderLength, trailerOnly.ProtocolTrailerLength));
            Assert.Equal("Protocol trailer length is over limit: set to 534.", ((StandInNode)trailerOnly.MalNode).Statuses.Single().Text);
            Assert.Equal((65534, 0), (both.ProtocolHeaderLength, both.ProtocolTrailerLength));
            Assert.Equal("Warning 5, Warning 4", JobTests.Statuses(both.MalNode));
            Assert.Equal("Protocol header length is over limit: set to 65534.", ((StandInNode)both.MalNode).Statuses[1].Text);
        }

        [Fact]
        public void ASecondRunReplacesStatusesAndAClearedClashLeavesNoSummary()
        {
            EthSystemBase a = Stored("A", 5000);
            EthSystemBase b = Stored("B", 5000);
            // A and B share UDP 5000, but B's remote IP 0 keeps their remote endpoints apart, so
            // only clash 0 arises besides B's own error 2.
            b.RemoteIPAddress = 0;
            host.Load();
            host.InitHardware();

            // After Load and InitHardware each status appears once, so the second run replaced the
            // first run's statuses instead of adding to them.
            Assert.Equal("Error 2, Error 0", JobTests.Statuses(b.MalNode));
            Assert.Equal("Error 0", JobTests.Statuses(host.Configuration));

            b.LocalPort = 6000;
            host.Load();

            Assert.Equal("", JobTests.Statuses(a.MalNode));
            Assert.Equal("Error 2", JobTests.Statuses(b.MalNode));
            Assert.Equal("", JobTests.Statuses(host.Configuration));
        }
    }
}
