// The example program plays the host application's part: it runs the commands of the file named
// as its argument through Host and prints what each gave.
using System;
using System.IO;
using System.Linq;
using Eth;
using IPETRONIK.IPEmotion.Acquisition.MalApi;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // One Host serves the whole file, so each command works on the systems and values left
            // by the commands before it.
            Host host = new Host();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                string command = line.Trim();
                // Checked after trimming, so indented blank lines and indented # comments are
                // skipped too.
                if (command.Length == 0 || command.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + command);
                try
                {
                    // RemoveEmptyEntries lets words be separated by several spaces; only the space
                    // character separates them.
                    Run(host, command.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
                {
                    // Only these three exception types are reported, and the run goes on with the
                    // next line. Any other, such as IndexOutOfRangeException from a command with
                    // too few words, ends the program.
                    Console.WriteLine("  error: " + ex.Message);
                }
            }
        }

        static void Run(Host host, string[] words)
        {
            switch (words[0])
            {
                case "add":
                    // A fourth word "inactive" makes the node inactive; any other word, or none,
                    // leaves it active, as in "add EthSystemBinaryInput A".
                    EthSystemBase system = host.AddSystem(words[1], words[2], !(words.Length > 3 && words[3] == "inactive"));
                    Console.WriteLine("  local port {0}, remote port {1}", system.LocalPort, system.RemotePort);
                    // The cast holds because Host gives every system a StandInNode.
                    foreach (LoggedError error in ((StandInNode)system.MalNode).LoggedErrors)
                    {
                        Console.WriteLine("  logged error: " + error.Text);
                    }
                    break;
                case "set":
                    string message = host.Propose(words[1], words[2], words[3]);
                    // An empty or null answer means the value was stored, and it prints as ok;
                    // otherwise the rejection text is printed.
                    Console.WriteLine("  " + (string.IsNullOrEmpty(message) ? "ok" : message));
                    break;
                case "load":
                    host.Load();
                    break;
                case "init":
                    host.InitHardware();
                    break;
                case "show":
                    Show(host);
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        static void Show(Host host)
        {
            Console.WriteLine("  Configuration:");
            ShowStatuses(host.Configuration);
            foreach (EthSystemBase system in host.Configuration.ChildExtensionList)
            {
                StandInNode node = (StandInNode)system.MalNode;
                // TypeName is the extension's class name, such as EthSystemBinaryInput.
                Console.WriteLine("  {0} ({1}{2}):", node.Name, node.TypeName, node.Active ? "" : ", inactive");
                Console.WriteLine("    " + string.Join(", ", node.Parameters.Select(parameter => parameter.Key + "=" + parameter.Value)));
                Console.WriteLine("    remoteIPAddressString={0}, dataProtocolGeneralSettingsTabVisible={1}, dataPackageLengthMaximumEnableEdit={2}, protocolHeaderLengthEnableEdit={3}, protocolTrailerLengthEnableEdit={4}",
                    system.remoteIPAddressString, system.dataProtocolGeneralSettingsTabVisible, system.dataPackageLengthMaximumEnableEdit, system.protocolHeaderLengthEnableEdit, system.protocolTrailerLengthEnableEdit);
                ShowStatuses(node);
            }
        }

        static void ShowStatuses(StandInNode node)
        {
            foreach (NodeStatus status in node.Statuses)
            {
                // Information statuses carry no ID, so that column prints empty for them.
                Console.WriteLine("    {0} {1}: {2}", status.Level, status.ID, status.Text);
            }
        }
    }
}
