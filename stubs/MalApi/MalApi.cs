// Stand-in for the host application's API: the interfaces through which the host and the
// plug-in call each other, with only the members that the plug-in and the example use.
using System;
using System.Collections.Generic;

namespace IPETRONIK.IPEmotion.Acquisition.MalApi
{
    public interface IMalNodeExtension
    {
        IMalNode MalNode { get; set; }
        void InitAfterUserCreate();
        void InitAfterLoad();
        void CleanupBeforeUserDelete();
    }

    public interface IMalConfigurationExtensionV2 : IMalNodeExtension
    {
        void PreDetectHardware();
        void PostDetectHardware();
        void PreInitHardware();
        void PostInitHardware();
        void PreResetHardware();
        void PostResetHardware();
        void PreSyncHardware();
        void PostSyncHardware();
        void PreExitConfiguration();
        void PostExitConfiguration();
        void PreStartAcquisition();
        void PostStartAcquisition();
        void PreStopAcquisition();
        void PostStopAcquisition();
    }

    public interface IMalConfiguration
    {
        List<IMalNodeExtension> ChildExtensionList { get; }
    }

    public interface IMalNode
    {
        IMalConfiguration MalConfiguration { get; }
        List<IMalNodeExtension> ChildExtensionList { get; }
        string Name { get; }
        string TypeName { get; }
        bool Active { get; }
        object GetParameter(string name);
        void SetParameter(string name, object value);
        void AddStatusError(UInt16 id, string text);
        void AddStatusWarning(UInt16 id, string text);
        void AddStatusInformation(string text);
        void RemoveStatus(UInt16 id);
        void AddLoggingError(DateTime time, string text);
    }

    /// <summary>
    /// A value that the user proposes for a parameter, handed to its validation hook.
    /// </summary>
    public class MalParameterData
    {
        public object Value;

        public MalParameterData(object value)
        {
            Value = value;
        }
    }
}
