// Stand-in for the host application's API: a node as the host keeps it, with typed parameters,
// statuses and logged errors. A configuration node holds the extensions of its systems.
using System;
using System.Collections.Generic;
using IPETRONIK.Shared.Types;

namespace IPETRONIK.IPEmotion.Acquisition.MalApi
{
    public class NodeStatus
    {
        public StatusType Level;
        public UInt16? ID;
        public string Text;
    }

    public class LoggedError
    {
        public DateTime Time;
        public string Text;
    }

    public class StandInNode : IMalNode, IMalConfiguration
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        public IMalNodeExtension Extension;
        public List<NodeStatus> Statuses = new List<NodeStatus>();
        public List<LoggedError> LoggedErrors = new List<LoggedError>();

        public StandInNode(string name, IMalNodeExtension extension, IMalConfiguration configuration, bool active)
        {
            Name = name;
            Extension = extension;
            MalConfiguration = configuration;
            Active = active;
        }

        public IMalConfiguration MalConfiguration { get; }
        public List<IMalNodeExtension> ChildExtensionList { get; } = new List<IMalNodeExtension>();
        public string Name { get; }
        public bool Active { get; }

        public string TypeName
        {
            get
            {
                return Extension.GetType().Name;
            }
        }

        public IEnumerable<KeyValuePair<string, object>> Parameters
        {
            get
            {
                return parameters;
            }
        }

        public object GetParameter(string name)
        {
            return parameters[name];
        }

        /// <summary>
        /// Stores the value converted to the type of the value the parameter already holds.
        /// </summary>
        public void SetParameter(string name, object value)
        {
            object current;
            if (parameters.TryGetValue(name, out current) && current.GetType() != value.GetType())
            {
                value = Convert.ChangeType(value, current.GetType());
            }
            parameters[name] = value;
        }

        public void AddStatusError(UInt16 id, string text)
        {
            Statuses.Add(new NodeStatus { Level = StatusType.Status_Error, ID = id, Text = text });
        }

        public void AddStatusWarning(UInt16 id, string text)
        {
            Statuses.Add(new NodeStatus { Level = StatusType.Status_Warning, ID = id, Text = text });
        }

        public void AddStatusInformation(string text)
        {
            Statuses.Add(new NodeStatus { Level = StatusType.Status_Info, Text = text });
        }

        public void RemoveStatus(UInt16 id)
        {
            Statuses.RemoveAll(status => status.ID == id);
        }

        public void AddLoggingError(DateTime time, string text)
        {
            LoggedErrors.Add(new LoggedError { Time = time, Text = text });
        }
    }
}
