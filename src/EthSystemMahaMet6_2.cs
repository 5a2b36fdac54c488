/*
 * System type with fixed protocol lengths. On user creation the header and trailer are each set to
 * 1. The maximum package length, header and trailer are all locked, so the base class hides the
 * general protocol tab. The base InitAfterUserCreate then picks free ports.
 */
using System;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;

namespace Eth
{
    public class EthSystemMahaMet6_2 : EthSystemBase
    {
        public override object dataPackageLengthMaximumEnableEdit
        {
            get
            {
                return false;
            }
        }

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
            Int16 initHeaderLength = 1;
            MalNode.SetParameter("protocolHeaderLength", initHeaderLength);

            Int16 initTrailerLength = 1;
            MalNode.SetParameter("protocolTrailerLength", initTrailerLength);

            base.InitAfterUserCreate();
        }

    }
}
