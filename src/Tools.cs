/*
 * Converts a 32-bit IPv4 value to dotted-decimal text, with the most significant byte first.
 */
using System;

namespace Eth
{
    internal class Tools
    {
        public static String ToIPAddressString(UInt32 IPAddress)
        {
            // every byte is IP part
            Byte[] axIPAddress = new Byte[4];
            for(Int32 ixCounter=0;ixCounter<axIPAddress.Length;ixCounter++)
            {
                // Shifting on every pass after the first leaves bits 8n to 8n+7 in element n, so
                // element 0 holds the lowest byte.
                if (ixCounter > 0) IPAddress = IPAddress >> 8;
                axIPAddress[ixCounter] = (Byte)(IPAddress & 0xff);
            }

            // The reversed indices print the highest byte first: 0x01020304 gives 1.2.3.4.
            return string.Format("{3}.{2}.{1}.{0}", axIPAddress[0], axIPAddress[1], axIPAddress[2], axIPAddress[3]);
        }
    }
}
