/*
 * Plain ASCII input variant with fixed framing. On user creation the header is set to 6 and the
 * trailer to 1, and both are locked. The maximum package length stays editable, so the general
 * protocol tab stays visible. The base call then picks free ports.
 */
using System;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;



namespace Eth
{
    public class EthSystemAKProtocolInput : EthSystemPlainASCIIInput
    {
        public override object protocolHeaderLengthEnableEdit
        {
            get
            {
                return false;
            }
        }

        public override object protocolTrailerLengthEnableEdit
        {
            get
            {
                return false;
            }
        }

        public override void InitAfterUserCreate()
        {
            Int16 initHeaderLength = 6;
            MalNode.SetParameter("protocolHeaderLength", initHeaderLength);

            Int16 initTrailerLength = 1;
            MalNode.SetParameter("protocolTrailerLength", initTrailerLength);

            base.InitAfterUserCreate();
        }

    }
}
