/*
 * Looks up hardware (MAC) addresses of remote machines in three ways. MacAddressResolver sends an
 * ARP request for an IPv4 address through the Windows IP helper library. RemoteMacLookup can walk
 * an SNMP table with repeated getnext requests built by the SNMP class, collecting each value as a
 * dash-separated hex string until the returned OID leaves the starting prefix. It can also ping a
 * host and parse the output of the arp command. SNMP hand-encodes a version-1 request, sends it
 * over UDP port 161, and rebuilds the next OID from a response by reading fixed byte positions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;

namespace BelveTra.Revit.NetworkLicense.Classes.Util
{
    public static class MacAddressResolver
    {
        [DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
        internal static extern int SendArp(Int32 destIpAddress, Int32 srcIpAddress, Byte[] macAddress, ref Int32 macAddressLength);

        public static System.Net.NetworkInformation.PhysicalAddress GetMACFromNetworkComputer(IPAddress ipAddress)
        {
            try
            {
                // A non-IPv4 address throws here. The catch below shows the message and returns
                // null.
                if (ipAddress.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    throw new ArgumentException("The remote system only supports IPv4 addresses");

                // GetAddressBytes returns the bytes in network order, and BitConverter reads them
                // as they lie in memory. The resulting int therefore keeps the address bytes in
                // network order in memory.
                int intAddress = ConvertIPToInt32(ipAddress);
                int intHostIP = ConvertIPToInt32(ipAddress);
                // The buffer holds six bytes. SendArp receives the length by ref and can update
                // it.
                Byte[] macAddr = new Byte[6];
                Int32 macAddrLen = macAddr.Length;
                Int32 retValue = SendArp(intAddress, intHostIP, macAddr, ref macAddrLen);

                // If the ARP request was refused, then a Win32Exception is generated
                if (retValue != 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                return new System.Net.NetworkInformation.PhysicalAddress(macAddr); ;
            }
            catch (Exception ex)
            {
                // Every failure is shown to the user in a message box and then turns into a null
                // result, so callers must handle null.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }
        }


        private static Int32 ConvertIPToInt32(IPAddress apAddress)
        {
            // 1. Convert IPAddress to byte array
            byte[] abData = apAddress.GetAddressBytes();

            // 2. Convert byte array to int and return
            return BitConverter.ToInt32(abData, 0);
        }

    }
    public class RemoteMacLookup
    {
        /// <summary>
        /// Returns the values of every table entry under the starting OID, in walk order. Because
        /// exceptions are swallowed, a failure partway returns the entries gathered so far.
        /// </summary>
        public static List<string> GetRemoteMAC(string host, string community)
        {

            List<string> macs = new List<string>();
            try
            {
                int length, offset, pos, type;
                string mib, val;


                SNMP snmp = new SNMP();

                string OID = "1.3.6.1.2.1.17.4.3.1.1";
                int len = OID.Length;
                byte[] outputb = new byte[1024];

                // sweep through all mibs in table
                mib = OID;
                // The loop ends when the returned OID no longer starts with the starting OID. It
                // also ends when an exception occurs, including Substring on an OID shorter than
                // the prefix; the catch then keeps what was collected.
                while (true)
                {
                    // do getnext and assign output to outputb
                    outputb = snmp.SendSnmpRequest("getnext", host, community, mib);

                    // extract value
                    length = System.Convert.ToInt16(outputb[6]);
                    // The positions are fixed and counted from the community length held in byte
                    // 6. For example, with community "public" (length 6), offset is read from byte
                    // 29. The value's length is read from the byte just before pos, and the value
                    // starts at pos.
                    offset = System.Convert.ToInt16(outputb[23 + length]);
                    type = System.Convert.ToInt16(outputb[25 + length + offset]);
                    pos = 26 + length + offset;

                    // extract hex, insert '-', and create a string variable
                    val = System.BitConverter.ToString(outputb, pos, type);

                    // return MIB
                    mib = snmp.getnextMIB(outputb);

                    // if MIB is outside our tree of interest, we've gone as far as we need to go, quit
                    if (mib.Substring(0, len) != OID)
                        break;

                    // if we're still inside our tree, add to list
                    System.Console.WriteLine("{0} = {1}", mib, val);
                    // The prefix check runs first, so the first entry outside the table is
                    // discarded rather than added.
                    macs.Add(val);

                }
            }
            catch (Exception ex) { }

            return macs;
        }




        /// <summary>
        /// Pings the host first and then reads the output of "arp -a &lt;ip&gt;". The ping resolves
        /// the host's address, which puts it into the local ARP cache that arp reads. Returns the
        /// MAC in upper case, or an empty string on bad input or any failure.
        /// </summary>
        public static string GetClientMac(string IPAddress)
        {
            String macAddress = String.Empty;
            try
            {
                System.Net.IPAddress parsedAddress;
                // Text that does not parse as an IP address returns an empty string, and no
                // process is started.
                if (!System.Net.IPAddress.TryParse(IPAddress, out parsedAddress))
                {
                    return macAddress;
                }
                // The address is rewritten in IPAddress's canonical text, so the search in the arp
                // output looks for that form.
                IPAddress = parsedAddress.ToString();

                System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();
                pInfo.FileName = "ping";
                pInfo.CreateNoWindow = true;
                pInfo.RedirectStandardInput = false;
                pInfo.RedirectStandardOutput = false;
                pInfo.Arguments = IPAddress;
                pInfo.UseShellExecute = false;
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(pInfo);
                // The ping's output is not redirected; the code only waits for it to finish.
                p.WaitForExit();



                pInfo = new System.Diagnostics.ProcessStartInfo();
                pInfo.FileName = "arp";
                pInfo.CreateNoWindow = false;
                pInfo.RedirectStandardInput = false;
                pInfo.RedirectStandardOutput = true;
                pInfo.Arguments = "-a " + IPAddress;
                pInfo.UseShellExecute = false;
                p = System.Diagnostics.Process.Start(pInfo);
                String strArg = String.Empty;
                // Output lines are joined with no separator between them.
                while (!p.StandardOutput.EndOfStream)
                {
                    strArg += p.StandardOutput.ReadLine();
                }
                p.WaitForExit();

                // After spaces are removed, the 17 characters after the IP text are taken. That is
                // the length of six hex pairs with five separators, for example
                // "00-1a-2b-3c-4d-5e". An out-of-range Substring throws, and the catch leaves the
                // result empty.
                strArg = strArg.Replace(" ", "");
                macAddress = strArg.Substring(strArg.IndexOf(IPAddress) + IPAddress.Length, 17);
            }
            catch (Exception err)
            {
                
            }
            return macAddress.ToUpper();
        }


    }

    public class SNMP
    {
        public SNMP() { }
        /// <summary>
        /// Builds the request in a 1024-byte buffer and sends its first packetlen bytes. The same
        /// buffer then receives the reply. The request "get" sends a GetRequest, and any other text
        /// sends getnext. If a socket error occurs, including the 5-second receive timeout, byte 0
        /// is set to 255 and the buffer is returned anyway.
        /// </summary>
        public byte[] SendSnmpRequest(string request, string host, string community, string mibstring)
        {

            byte[] packet = new byte[1024];
            byte[] mib = new byte[1024];


            //community.Length
            int commlen = community.Length;


            // Each dotted part is converted with Convert.ToInt16, so a part that is not a number,
            // or does not fit a short, throws.
            string[] substrings = mibstring.Split('.');


            int miblen = substrings.Length;

            //used to identify mib
            int i = 0;


            int g;

            int mibint, iii = miblen, g2 = 0;


            //create the mib
            for (g2 = 0; g2 < iii; g2++)
            {

                mibint = System.Convert.ToInt16(substrings[g2]);

                // A part above 127 is written as two base-128 bytes, with the high bit set on the
                // first. For example, 200 becomes 128 + 1 = 129 followed by 200 − 128 = 72. miblen
                // grows by one for each such part, so it counts encoded bytes.
                if (mibint > 127)
                {
                    mib[i] = System.Convert.ToByte(128 + mibint / 128);
                    mib[i + 1] = System.Convert.ToByte(mibint - (mibint / 128) * 128);
                    i = i + 2;
                    miblen = miblen + 1;
                }
                else
                {
                    mib[i] = System.Convert.ToByte(mibint);
                    i++;


                }
            }

            // packetlen is the total number of bytes sent. With community "public" (6 bytes) and
            // an 11-part OID with no part above 127, it is 29 + 6 + 11 − 1 = 45.
            int packetlen = (29 + commlen + miblen - 1);

            i = 0;

            // 48 is the BER SEQUENCE tag. In the example its length is 45 + 2 − 4 = 43, which is
            // the total minus these two header bytes.
            packet[i++] = 48;
            packet[i++] = System.Convert.ToByte(((packetlen) + 2) - 4);

            packet[i++] = 2;//integer value type;
            packet[i++] = 1;//1 byte length
            packet[i++] = 0;//SNMP Version 2c = 1; version1 = 0;

            packet[i++] = 4;//octet string
            packet[i++] = System.Convert.ToByte(commlen);

            byte[] commu = System.Text.Encoding.ASCII.GetBytes(community);
            for (g = 0; g < commu.Length; g++)
            {
                packet[i++] = commu[g];
            }



            if (request == "get")
            {
                //get request
                packet[i++] = 160;
            }
            else
            {
                //getnext request
                packet[i++] = 161;
            }

            // The PDU length covers everything after this byte; in the example it is 20 + 11 − 1 =
            // 30.
            packet[i++] = System.Convert.ToByte(20 + miblen - 1);//complete packet length

            // Request id: an integer four bytes long with value 1. It is followed by error status
            // and error index, each a one-byte integer set to 0.
            packet[i++] = 2;

            packet[i++] = 4;

            packet[i++] = 0;
            packet[i++] = 0;

            packet[i++] = 0;
            packet[i++] = 1;
            packet[i++] = 2;
            packet[i++] = 1;

            packet[i++] = 0;
            packet[i++] = 2;
            packet[i++] = 1;
            packet[i++] = 0;
            // A SEQUENCE of variable bindings with length 6 + miblen − 1 (16 in the example).
            // Inside it, a single binding SEQUENCE is two bytes shorter.
            packet[i++] = 48;


            packet[i++] = System.Convert.ToByte(6 + miblen - 1);
            packet[i++] = 48;


            //marker of mib can follow
            packet[i++] = System.Convert.ToByte(6 + miblen - 1 - 2);

            // 6 is the OID tag. Its length is miblen − 1 because the first two encoded bytes are
            // replaced by the single byte 43, and the loop copies mib from index 2. The OID text
            // is therefore taken to begin with 1.3.
            packet[i++] = 6;

            //length of objectname
            packet[i++] = System.Convert.ToByte(miblen - 1);

            //43
            packet[i++] = 43;

            for (g = 2; g < miblen; g++)
            {
                packet[i++] = System.Convert.ToByte(mib[g]);
            }

            // Each binding's value is BER NULL with zero length.
            packet[i++] = 5; //null
            packet[i++] = 0;

            Socket mysocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // ReceiveFrom waits at most 5000 ms for a reply before throwing.
            mysocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);


            // Only the first resolved address is used; 161 is the standard SNMP port.
            IPHostEntry IPHost = Dns.Resolve(host);
            IPEndPoint ep = new IPEndPoint(IPHost.AddressList[0], 161);
            EndPoint serverEndPoint = ep;

            mysocket.SendTo(packet, packetlen, SocketFlags.None, ep);


            try
            {
                int returnval = mysocket.ReceiveFrom(packet, ref serverEndPoint);
            }
            catch (SocketException ex)
            {
                // 255 in byte 0 marks a failed receive, while the rest of the buffer still holds
                // the request.
                packet[0] = 255;
            }

            return packet;

        }

        /// <summary>
        /// Rebuilds the dotted OID from a response. It starts with "1.3" and appends one number per
        /// byte, reading from two bytes past position 23 + community length. The number of bytes
        /// read is the byte at that position minus one. For example, bytes 6, 1, 2 give
        /// "1.3.6.1.2".
        /// </summary>
        public string getnextMIB(byte[] mibin)
        {

            string output = "1.3";

            int commlen = mibin[6];
            //check mib
            int place = 6 + commlen + 17;

            int length = mibin[place] - 1;


            place = place + 2;
            int i;

            for (i = place; i < (place + length); i++)
            {
                int mibint;

                mibint = System.Convert.ToInt16(mibin[i]);


                // A byte above 128 is combined with the next byte and that byte is skipped. For
                // example, 129 followed by 72 gives 128 + 72 = 200, matching the encoder above.
                if (mibint > 128)
                {
                    mibint = (mibint / 128) * 128 + System.Convert.ToInt16(mibin[i + 1]);
                    i++;
                }

                output = output + "." + mibint.ToString();
            }



            return output;

        }



    }



}
