/*
 * Speaks an XMODEM-style byte protocol over one SerialPort to a device that sends NAK when it is
 * ready for a command. It sends data packets that carry a 4-byte address, receives flash contents,
 * and issues erase, checksum, status-register and register read/write commands. Most commands
 * follow one pattern: wait for NAK, flush input, write a short little-endian command frame, then
 * wait for ACK or an echo of the command byte and read a fixed-size reply. Packet counters, retry
 * counts and the frame buffer are instance fields shared by XmodemTransmit, startTrans and
 * endTrans, so calls on one instance must not overlap, and XModemReset restores the counters
 * between transfers.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Management;
using System.IO;
using System.IO.Ports;

namespace MP_IMAGE_TOOL
{
    public class XModem
    {
        /// <summary>
        /// Every method uses this port, and only UpdateBaudrate closes and reopens it. Its
        /// ReadTimeout setting decides how long each ReadByte waits before throwing the
        /// TimeoutException that the loops below count or catch.
        /// </summary>
        SerialPort port;

        /// <summary>
        /// Maps a baud rate to its position in BAUDRATE_TABLE, e.g. 1500000 gives 24; a rate not in
        /// the table gives 0xff. Handshake sends the position, not the rate, so the order of the
        /// table is part of the exchange.
        /// </summary>
        byte get_baudrate_idx(int baud)
        {
            for (byte i = 0; i < BAUDRATE_TABLE.Length; i++)
            {
                if (baud == BAUDRATE_TABLE[i])
                {
                    return i;
                }
            }
            return 0xff;
        }

        public XModem(System.IO.Ports.SerialPort port)
        {
            this.port = port;
        }
        /// <summary>
        /// Protocol byte values. CTRLZ is the fill byte for the unused tail of an outgoing data
        /// packet, and the codes from BAUDSET onward head the command frames built below.
        /// </summary>
        byte SOH = 0x01, STX = 0x02, EOT = 0x04;
        byte ACK = 0x06, NAK = 0x15, CAN = 0x18;
        byte CTRLZ = 0xFF, C = 0x43, BAUDSET = 0x05;
        byte BAUDCHK = 0x07;
        byte XMERASE = 0x17, XMREAD = 0x19, XMREADV2 = 0x20;
        byte READSTATUS = 0x21, WRITESTATUS = 0x26, CHECKSUM = 0x27;
        byte TXREG = 0x29, RXREG = 0x31;
        public bool eraseflash = true;
        public bool rxstatus = true;

        /// <summary>
        /// baudrate is the rate Handshake switches to; when it equals init_baud, no switch command
        /// is sent.
        /// </summary>
        public int baudrate = 1500000;
        public int init_baud = 1500000;
        /// <summary>
        /// get_baudrate_idx returns positions in this array, and its 35 entries fit in a byte.
        /// </summary>
        int[] BAUDRATE_TABLE = new int[]
        {
            110, 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 28800,
            38400, 57600, 76800, 115200, 128000, 153600, 230400, 380400,
            460800, 500000, 921600, 1000000, 1382400, 1444400, 1500000,
            1843200, 2000000, 2100000, 2764800, 3000000, 3250000, 3692300,
            3750000, 4000000, 6000000
        };
        /// <summary>
        /// Send attempts per packet in startTrans before it gives up with -4.
        /// </summary>
        ushort MAXRETRANS = 6;
        /// <summary>
        /// One frame buffer serves both directions: the largest sent frame is 1033 bytes (3 header,
        /// 4 address, 1024 data, 2 CRC), and XModemReceive fills up to index 1027.
        /// </summary>
        byte[] xbuff = new byte[1024 + 10];
        /// <summary>
        /// bufsz is the data size of the current frame (128 or 1024). crc is 1 for CRC-16 mode and
        /// 0 for one-byte checksum mode, and it is also added to the frame length written in
        /// startTrans.
        /// </summary>
        int bufsz = 0, crc = 0;
        /// <summary>
        /// The number put in the next outgoing packet. As a byte it wraps from 255 to 0, and it
        /// keeps counting across transfers until XModemReset.
        /// </summary>
        byte packetno = 1;
        int i = 0, c = 0;
        int len = 0;
        int retry = 0;
        /// <summary>
        /// Count of address bytes placed after the packet header and before the data in each
        /// outgoing packet.
        /// </summary>
        int addrsz = 4;

        /// <summary>
        /// Puts the shared transfer counters back to their start values; xbuff contents are left as
        /// they are.
        /// </summary>
        public void XModemReset()
        {
            bufsz = 0;
            crc = 0;
            packetno = 1;
            i = 0;
            c = 0;
            len = 0;
            retry = 0;
        }

        public void SetInitBaud(int new_baud)
        {
            init_baud = new_baud;
        }

        /// <summary>
        /// Receives 1024-byte STX frames into a MemoryStream and returns the collected data when
        /// the sender ends with EOT or cancels with two CAN bytes. Those are the only exits: every
        /// timeout or bad frame just flushes input and sends NAK. Frames here carry no address
        /// field, so the data runs from xbuff[3]. useCRC picks how check validates the trailer.
        /// </summary>
        public byte[] XModemReceive(bool useCRC)
        {
            MemoryStream dl_mem = new MemoryStream();

            // expected_packetnum is the next frame number to store. expected_count counts the
            // bytes read after STX and is logged when a frame is cut short.
            uint expected_packetnum = 1, expected_count = 0;
            byte rx_ch;
            while (true)
            {
                // On a timeout the pending input is drained, a NAK is sent and the wait starts
                // again, so a silent sender gets a NAK after each read timeout.
                try
                {
                    rx_ch = (byte)port.ReadByte();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("first byte timeout");
                    while (port.BytesToRead != 0)
                    {
                        port.ReadByte();
                    }
                    writeByte(NAK);
                    continue;
                }

                if (rx_ch == STX)
                {
                    // Reads the 1027 bytes after STX into xbuff[1..1027]: the packet number, its
                    // complement, 1024 data bytes and one trailing byte, which is what check
                    // compares when useCRC is false, as ReadFlash calls it.
                    bufsz = 1024;
                    try
                    {
                        xbuff[0] = rx_ch;
                        for (expected_count = 0;
                        expected_count < (uint)(bufsz + 3);
                        expected_count++)
                        {
                            xbuff[expected_count + 1] = (byte)port.ReadByte();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Other bytes timeout,rx cnt {0}", expected_count);
                        //send NAK
                        while (port.BytesToRead != 0)
                        {
                            port.ReadByte();
                        }
                        writeByte(NAK);
                        continue;
                    }

                    // The complement test rejects a corrupted header before the sequence test,
                    // e.g. packet 5 must arrive with 0xFA in the next byte.
                    if (xbuff[1] != (byte)~xbuff[2])
                    {
                        Console.WriteLine("packet error");
                        while (port.BytesToRead != 0)
                        {
                            port.ReadByte();
                        }
                        writeByte(NAK);
                        continue;
                    }
                    else if (xbuff[1] < expected_packetnum || xbuff[1] == (byte)(expected_packetnum - 1))
                    {
                        // A lower packet number, or 255 once the expected one has wrapped to 0,
                        // repeats a frame already stored, so it gets ACK without being written again.
                        Console.WriteLine("duplicate frame");
                        while (port.BytesToRead != 0)
                        {
                            port.ReadByte();
                        }
                        writeByte(ACK);
                        continue;
                    }

                    // Data is checked only for frames whose number is new, so a duplicate is
                    // acknowledged even if its data is damaged.
                    if (!check(useCRC, xbuff, 3, bufsz))
                    {
                        Console.WriteLine("checksum error");
                        while (port.BytesToRead != 0)
                        {
                            port.ReadByte();
                        }
                        writeByte(NAK);
                        continue;
                    }
                    else
                    {
                        // A valid frame numbered ahead of the expected one, e.g. 7 while 5 is
                        // expected, is refused with NAK and nothing is stored.
                        if (xbuff[1] == expected_packetnum)
                        {
                            dl_mem.Write(xbuff, 3, bufsz);

                            // Keeps step with the sender's one-byte numbering: after 255 the next
                            // expected frame is 0, matching packetno wrapping in startTrans.
                            expected_packetnum++;
                            if (expected_packetnum >= 256)
                            {
                                expected_packetnum = 0;
                            }

                            while (port.BytesToRead != 0)
                            {
                                port.ReadByte();
                            }
                            writeByte(ACK);
                        }
                        else
                        {
                            writeByte(NAK);
                            Console.WriteLine("tx NAK");
                        }
                    }
                }
                else if (rx_ch == EOT)
                {
                    // Leftover input is discarded before the final ACK so it is not read as part
                    // of a later reply.
                    port.DiscardInBuffer();
                    writeByte(ACK);
                    Console.WriteLine("rx EOT");
                    return dl_mem.ToArray();
                }
                else if (rx_ch == CAN)
                {
                    Console.WriteLine("rx CAN");
                    // A lone CAN followed by a timeout or any other byte is ignored and the loop
                    // continues. Only two CAN bytes in a row end the transfer, returning the data
                    // stored so far.
                    try
                    {
                        if (port.ReadByte() == CAN)
                        {
                            port.DiscardInBuffer();
                            writeByte(ACK);
                            return dl_mem.ToArray();
                        }
                    }
                    catch (System.TimeoutException te)
                    {
                    }
                }
                else if (rx_ch == NAK)
                {

                }
                else
                {
                    // Any other lead byte, SOH included since only 1024-byte frames are accepted,
                    // is logged and answered with NAK after the input is cleared. A NAK from the
                    // other side has its own empty branch and is simply skipped.
                    Console.WriteLine("rx {0:X}", rx_ch);

                    while (port.BytesToRead != 0)
                    {
                        port.ReadByte();
                    }
                    port.DiscardInBuffer();
                    writeByte(NAK);
                }
            }
        }

        /// <summary>
        /// Waits for the receiver to choose a mode, then hands the whole image to startTrans: C
        /// selects CRC-16 trailers and NAK selects a one-byte checksum. Up to 16 reads are tried.
        /// Two CAN bytes in a row return -1; if no start byte comes, three CAN bytes are sent and
        /// -2 is returned. Otherwise the result is whatever startTrans returns.
        /// </summary>
        public int XmodemTransmit(byte[] src, int srcsz, bool use1K, uint addr)
        {
            for (retry = 0; retry < 16; retry++)
            {
                // Waits up to the port's read timeout for a byte (c is -1 when none comes), then
                // drains everything pending and looks only at the last byte read.
                try
                {
                    c = port.ReadByte();
                }
                catch (System.TimeoutException te)
                {
                    c = -1;
                }
                while (port.BytesToRead != 0)
                {
                    c = port.ReadByte();
                }
                // A byte other than C, NAK or CAN just uses up one of the 16 tries.
                if (c >= 0)
                {
                    if (c == C)
                    {
                        crc = 1;
                        return startTrans(src, srcsz, use1K, addr);
                    }
                    if (c == NAK)
                    {
                        crc = 0;
                        return startTrans(src, srcsz, use1K, addr);
                    }
                    if (c == CAN)
                    {
                        try
                        {
                            // The second byte is read into c, so a CAN followed by any other byte
                            // counts as one failed try.
                            if ((c = port.ReadByte()) == CAN)
                            {
                                writeByte(ACK);
                                port.DiscardInBuffer();
                                return -1;
                            }
                        }
                        catch (System.TimeoutException te)
                        {
                        }
                    }
                }
            }
            // Three CAN bytes tell the receiver the send is abandoned.
            writeByte(CAN);
            writeByte(CAN);
            writeByte(CAN);
            port.DiscardInBuffer();
            return -2;
        }

        /// <summary>
        /// Validates sz data bytes starting at index against the trailer right after them. With
        /// isCRC, the two trailer bytes are read high byte first and compared with
        /// CRC16.CRC16_ccitt over the data. Otherwise the one-byte sum wraps modulo 256, e.g. 0x80
        /// + 0x90 gives 0x10, and must equal the single trailer byte.
        /// </summary>
        bool check(bool isCRC, byte[] buf, int index, int sz)
        {
            if (isCRC)
            {
                ushort crc1 = CRC16.CRC16_ccitt(buf, index, sz);
                ushort crc2 = Convert.ToUInt16(((buf[sz + index] << 8) + buf[sz + index + 1]));
                if (crc1 == crc2)
                {

                    return true;
                }

            }
            else
            {
                int j;
                byte cks = 0;
                for (j = 0; j < sz; j++)
                {
                    cks += buf[j + index];
                }
                if (cks == buf[sz + index])
                {

                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Sends src in 128- or 1024-byte packets, each led by the same 4 address bytes from addr,
        /// until srcsz bytes are used up, then returns len. len grows by a full bufsz per ACK, so
        /// the result is srcsz rounded up: 300 bytes in 128-byte packets go as 128, 128 and 44 and
        /// give 384. It returns -1 when the receiver cancels, -4 after MAXRETRANS unanswered tries,
        /// and -5 when the port throws anything other than a read timeout. It relies on crc set by
        /// XmodemTransmit and on packetno from earlier calls.
        /// </summary>
        public int startTrans(byte[] src, int srcsz, bool use1K, uint addr)
        {
            // BitConverter gives the bytes in the machine's byte order, and only the first addrsz
            // of them are used.
            byte[] addr_buf = BitConverter.GetBytes(addr);
            len = 0;
            for (; ; )
            {
                bufsz = use1K ? 1024 : 128;
                xbuff[0] = use1K ? STX : SOH;
                //packet byte0-2
                xbuff[1] = packetno;
                xbuff[2] = (byte)(~packetno);
                // c is the amount of data left, capped at one packet. Zero or less means all data
                // has gone, and the loop ends by returning len.
                c = srcsz - len;
                if (c > bufsz)
                {
                    c = bufsz;
                }
                if (c > 0)
                {
                    // The fill covers the address and data area, so a short last packet is padded
                    // with CTRLZ after its real bytes.
                    xbuff = memset(xbuff, 3, CTRLZ, bufsz + addrsz);

                    xbuff = memcpy(xbuff, 3, addr_buf, 0, addrsz);
                    //dest,d_i,src,d_s,num
                    xbuff = memcpy(xbuff, 3 + addrsz, src, len, c);
                    if (crc == 1)
                    {

                        // The CRC or checksum covers the address bytes as well as the data, so the
                        // trailer starts at addrsz + bufsz + 3, e.g. index 1031 for a 1024-byte
                        // packet.
                        ushort ccrc = CRC16.CRC16_ccitt(xbuff, 3, bufsz + addrsz);
                        xbuff[addrsz + bufsz + 3] = Convert.ToByte((ccrc >> 8) & 0xFF);
                        xbuff[addrsz + bufsz + 4] = Convert.ToByte(ccrc & 0xFF);
                    }
                    else
                    {
                        byte ccks = 0;
                        for (i = 3; i < addrsz + bufsz + 3; ++i) ccks += xbuff[i];
                        xbuff[addrsz + bufsz + 3] = ccks;
                    }
                    retry = 0;
                    bool ack = false;

                    try
                    {
                        while (retry < MAXRETRANS && !ack)
                        {
                            retry++;
                            // The frame length is bufsz + 4 + crc + addrsz, e.g. 1024 + 4 + 1 + 4
                            // = 1033 in CRC mode: 3 header bytes, 4 address bytes, 1024 data bytes
                            // and 2 CRC bytes.
                            writeBuffer(xbuff, bufsz + 4 + crc + addrsz);
                            
                            try
                            {
                                c = port.ReadByte();
                            }
                            catch (System.TimeoutException te)
                            {
                                c = -1;
                            }
                            // A timeout, or any reply other than ACK or CAN such as NAK, resends
                            // the same frame until MAXRETRANS tries are used.
                            if (c >= 0)
                            {
                                if (c == ACK)
                                {
                                    // Only an ACK advances packetno and len; the next pass of the
                                    // outer loop then builds the next packet.
                                    packetno++;
                                    len += bufsz;
                                    ack = true;
                                }
                                else if (c == CAN)
                                {
                                    writeByte(ACK);
                                    port.DiscardInBuffer();
                                    return -1; // canceled by remote
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return -5; // serial port is close
                    }

                    if (!ack)
                    {
                        writeByte(CAN);
                        writeByte(CAN);
                        writeByte(CAN);
                        port.DiscardInBuffer();
                        return -4; // no sync
                    }
                }
                else
                {
                    return len; // normal end
                }
            }
        }

        /// <summary>
        /// Sends EOT up to 10 times, waiting 50 ms after each before a single read, and stops at
        /// the first ACK. Returns 1 on ACK and -5 if none of the reads returned ACK.
        /// </summary>
        public int endTrans()
        {
            for (retry = 0; retry < 10; retry++)
            {
                writeByte(EOT);
                accurateWait(50);
                try
                {
                    c = port.ReadByte();
                }
                catch (System.TimeoutException te)
                {
                    c = -1;
                }
                if (c == ACK)
                {
                    break;
                }
            }
            return (c == ACK ? 1 : -5);
        }

        private void writeBuffer(byte[] xbuff, int size)
        {
            port.Write(xbuff, 0, size);
        }

        public void writeByte(byte b)
        {
            byte[] nByte = { b };
            port.Write(nByte, 0, 1);
        }

        /// <summary>
        /// Polls the port every 10 ms until a byte is available or the timeout runs out. The result
        /// is inverted: false means ch now holds a byte, and true means the wait expired. A timeout
        /// of 5000 allows about 500 polls.
        /// </summary>
        public bool readByte(ref byte ch, uint timeout)
        {
            do
            {
                if (port.BytesToRead > 0)
                {
                    ch = (byte)port.ReadByte();
                    return false;
                }
                accurateWait(10);
                timeout -= 10;
            } while (timeout > 0);

            return true;
        }

        /// <summary>
        /// Fills num bytes from index with c and returns the same array.
        /// </summary>
        byte[] memset(byte[] xbuff, int index, byte c, int num)
        {
            //dest char*,c int,num int
            for (int j = 0; j < num; j++)
            {
                xbuff[j + index] = c;
            }

            return xbuff;
        }

        /// <summary>
        /// Copies num bytes from src at d_s to dest at d_i and returns dest. Lengths are not
        /// checked, so an index out of range throws from the array access.
        /// </summary>
        public byte[] memcpy(byte[] dest,
                              int d_i,
                              byte[] src,
                              int d_s,
                              int num)
        {

            for (int j = 0; j < num; j++)
            {
                dest[j + d_i] = src[j + d_s];
            }

            return dest;
        }


        /// <summary>
        /// For 100 ms or more it sleeps all but the last 50 ms, then spins on the Stopwatch for the
        /// rest; shorter waits spin the whole time and keep a CPU core busy. E.g. 120 sleeps 70,
        /// then spins until 120.
        /// </summary>
        private void accurateWait(int millisecs)
        {
            var sw = Stopwatch.StartNew();

            if (millisecs >= 100)
                Thread.Sleep(millisecs - 50);

            while (sw.ElapsedMilliseconds < millisecs) ;
        }

        /// <summary>
        /// Closes the port, spins until IsOpen is false, and reopens it at baudrate.
        /// </summary>
        private void UpdateBaudrate()
        {
            port.Close();
            while (port.IsOpen) ;
            port.BaudRate = baudrate;
            port.Open();
        }

        /// <summary>
        /// Waits for the device's NAK. When baudrate differs from init_baud, it sends BAUDSET with
        /// the table index of baudrate, waits for ACK and reopens the port at the new rate. After
        /// 20 ms it sends BAUDCHK and waits for ACK at the current rate. Bytes other than the ones
        /// awaited are read and ignored, and any exception, including a read timeout, returns
        /// false.
        /// </summary>
        public bool Handshake()//true hand shake OK
        {
            byte[] baud_cmds = new byte[2] { BAUDSET, BAUDCHK }; byte baud_idx;
            try
            {
                while (true) //wait for NAK
                {
                    if ((byte)port.ReadByte() == NAK)
                        break;
                }
                //send BAUDSET to Tool for auto baud detect
                if (baudrate != init_baud)
                {
                    baud_idx = get_baudrate_idx(baudrate);
                    port.Write(baud_cmds, 0, 1);
                    port.Write(new byte[1] { baud_idx }, 0, 1);
                    while (true) //wait for ACK
                    {
                        if ((byte)port.ReadByte() == ACK)
                            break;
                    }

                    UpdateBaudrate();
                }
                Thread.Sleep(20);
                port.Write(baud_cmds, 1, 1);
                while (true) //wait for ACK
                {
                    if ((byte)port.ReadByte() == ACK)
                        break;
                }

            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the device for flash contents with a 6-byte XMREADV2 frame and saves what
        /// XModemReceive collects to file. The length is sent as a count of 4-byte units rounded
        /// up, e.g. 10 bytes gives 3. Only the low 24 bits of address and the low 16 bits of that
        /// count are sent.
        /// </summary>
        public bool ReadFlash(uint address, uint size, String file)
        {

            byte[] xmodemtx = new byte[6]; UInt32 count;
            UInt32 temp = size / 4; if ((size % 4) == 0) count = 0; else count = 1;

            UInt32 blocks = temp + count;
            byte rx_ch = 0;
            bool result;

            xmodemtx[0] = XMREADV2;
            xmodemtx[1] = (byte)((address) & 0xFF);
            xmodemtx[2] = (byte)(((address) & 0xFFFF) >> 8);
            xmodemtx[3] = (byte)(((address) & 0xFFFFFF) >> 16);
            xmodemtx[4] = (byte)((blocks) & 0xFF);
            xmodemtx[5] = (byte)(((blocks) & 0xFFFF) >> 8);
            // Each readByte call returns on the first byte that arrives, so the loop keeps reading
            // until a NAK and fails only when 5 seconds pass with no byte at all.
            while (true)
            {
                if (readByte(ref rx_ch, 5000)) return false;
                if (rx_ch == NAK) break;
            }
            // The file is created, or emptied if it already exists, before the command is sent.
            using (var fs = new BinaryWriter(File.Open(file, FileMode.Create)))
            {
                port.DiscardInBuffer();
                port.DiscardOutBuffer();
                writeBuffer(xmodemtx, 6);
                // The reply frames are read in checksum mode, and the data returned is a whole
                // number of 1024-byte frames.
                byte[] dump = XModemReceive(false);
                if (dump != null)
                {
                    Console.WriteLine("data_length:0x{0:x}", dump.Length);
                    fs.Write(dump, 0, dump.Length);
                }
                else
                {
                    Console.WriteLine("rx_data is null");
                    return false;
                }
            }
            return true;

        }


        /// <summary>
        /// After the device's NAK, sends XMERASE with a 24-bit address and a 16-bit len_4k, then
        /// waits for ACK. The read timeouts allowed grow with the length: 1 below 10, otherwise
        /// len_4k / 10 + 1, so 25 allows 3. Bytes other than ACK are consumed without using up a
        /// timeout. Returns true only on ACK.
        /// </summary>
        public bool EraseFlash(uint address, uint len_4k)
        {
            byte[] xmodemtx = new byte[6];
            uint timeouts_left = len_4k / 10 == 0 ? 1 : (len_4k / 10) + 1;
            byte rx_ch = 0;
            xmodemtx[0] = XMERASE;
            xmodemtx[1] = (byte)((address) & 0xFF);
            xmodemtx[2] = (byte)(((address) & 0xFFFF) >> 8);
            xmodemtx[3] = (byte)(((address) & 0xFFFFFF) >> 16);
            xmodemtx[4] = (byte)((len_4k) & 0xFF);
            xmodemtx[5] = (byte)(((len_4k) & 0xFFFF) >> 8);

            while (true)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == NAK) break;
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            port.DiscardInBuffer();
            writeBuffer(xmodemtx, 6);
            while (timeouts_left != 0)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == ACK) break;
                }
                catch (Exception e)
                {
                    timeouts_left--;
                }
            }
            // timeouts_left is still above zero only when the loop left through the ACK break.
            if (timeouts_left == 0) return false;
            else
            {
                if (rx_ch == ACK) return true;
                else return false;
            }
        }

        /// <summary>
        /// Sends READSTATUS, cmd and len without waiting for NAK, skips input until the device
        /// echoes READSTATUS, then reads one byte into status. Returns 1 on success and 0 when a
        /// read throws; only one byte is read, whatever len holds.
        /// </summary>
        public byte ReadStatusRegister(ref byte status, byte cmd, byte len)
        {
            byte rx_ch = 0;

            port.DiscardInBuffer();

            writeByte(READSTATUS);
            writeByte(cmd);
            writeByte(len);
            while (true)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == READSTATUS) break;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Can not Handshake");
                    return 0;
                }
            }
            try
            {
                status = (byte)port.ReadByte();
            }
            catch (Exception e)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// After the device's NAK, sends WRITESTATUS, cmd and len, then one value byte when len is
        /// 1 and two otherwise, so val needs at least two entries for any other len. Non-ACK bytes
        /// are skipped. Returns 1 once ACK arrives and 0 on the first read exception.
        /// </summary>
        public UInt32 WriteStatusRegister(byte cmd, byte len, byte[] val)
        {
            byte rx_ch;

            while (true)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == NAK) break;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Can not Handshake");
                    return 0;
                }
            }
            port.DiscardInBuffer();
            writeByte(WRITESTATUS);
            writeByte(cmd);
            writeByte(len);
            if (len == 1) writeByte(val[0]);
            else
            {
                writeByte(val[0]);
                writeByte(val[1]);
            }
            while (true)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == ACK) break;
                }
                catch (Exception e)
                {
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// Asks the device for a checksum of imageLength bytes at address, both sent as 24-bit
        /// little-endian values. The 4 reply bytes are returned as a little-endian value, e.g. 78
        /// 56 34 12 gives 0x12345678. Every failure returns 0xFFFFFFFF.
        /// </summary>
        public UInt32 Checksum(UInt32 address, UInt32 imageLength)
        {
            byte[] xmodemtx = new byte[7]; byte rx_ch;
            byte[] rx_data = new byte[4];
            uint timeouts_left; UInt32 received = 0;

            xmodemtx[0] = CHECKSUM;
            xmodemtx[1] = (byte)((address) & 0xFF);
            xmodemtx[2] = (byte)(((address) & 0xFFFF) >> 8);
            xmodemtx[3] = (byte)(((address) & 0xFFFFFF) >> 16);
            xmodemtx[4] = (byte)((imageLength) & 0xFF);
            xmodemtx[5] = (byte)(((imageLength) & 0xFFFF) >> 8);
            xmodemtx[6] = (byte)(((imageLength) & 0xFFFFFF) >> 16);

            while (true)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == NAK) break;
                }
                catch (Exception e)
                {
                    return 0xFFFFFFFF;
                }
            }
            port.DiscardInBuffer();
            writeBuffer(xmodemtx, 7);

            // Timeouts allowed while waiting for the CHECKSUM echo: 1 below 2 MiB, otherwise one
            // more than the number of whole 2 MiB units, e.g. 5 MiB gives 2 + 1 = 3.
            timeouts_left = ((imageLength / (1024 * 1024)) / (2)) == 0 ? 1 : ((imageLength / (1024 * 1024)) / (2)) + 1;
            while (timeouts_left > 0)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == CHECKSUM) break;
                }
                catch (Exception e)
                {
                    timeouts_left--;
                }
            }
            if (timeouts_left == 0) return 0xFFFFFFFF;

            // The four result bytes may arrive over separate reads, and up to 5 timeouts are
            // tolerated across all of them.
            timeouts_left = 5;
            while (timeouts_left > 0)
            {
                try
                {
                    rx_data[received] = (byte)port.ReadByte();
                    received++;
                    if (received == 4) break;
                }
                catch (Exception e)
                {
                    timeouts_left--;
                }
            }
            if (timeouts_left == 0) return 0xFFFFFFFF;
            else
            {
                return (UInt32)(rx_data[0] + (rx_data[1] << 8) + (rx_data[2] << 16) + (rx_data[3] << 24));
            }
        }

        /// <summary>
        /// Reads a 32-bit register. After NAK it sends RXREG and the full 32-bit address in
        /// little-endian order, skips input until the RXREG echo, then assembles four value bytes
        /// little-endian into value. Any timeout before the echo returns false.
        /// </summary>
        public bool ReadReg(System.UInt32 address, ref UInt32 value)
        {

            byte rx_ch = 0; byte[] buff = new byte[5];
            byte[] data = new byte[4];
            // timeouts_left starts at 1, so a single timeout while reading the value bytes fails
            // the call.
            int timeouts_left = 1; int count = 0;
            buff[0] = RXREG;
            buff[1] = (byte)((address) & 0xFF);
            buff[2] = (byte)(((address) & 0xFFFF) >> 8);
            buff[3] = (byte)(((address) & 0xFFFFFF) >> 16);
            buff[4] = (byte)(address >> 24);
            while (true)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == NAK) break;
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            port.DiscardInBuffer();
            writeBuffer(buff, 5);
            while (true)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == RXREG) break;
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            while (timeouts_left != 0)
            {
                try
                {
                    data[count] = (byte)port.ReadByte();
                    count++;
                    if (count == 4) break;
                }
                catch (Exception e)
                {
                    timeouts_left--;
                }
            }
            if (timeouts_left == 0) return false;
            else
            {
                value = (UInt32)(data[0] + (data[1] << 8) + (data[2] << 16) + (data[3] << 24));
                return true;
            }
        }

        /// <summary>
        /// Writes a 32-bit register with a 9-byte frame: TXREG, then the address and the value,
        /// each in 4 little-endian bytes. After NAK it sends the frame and waits for ACK, allowing
        /// one read timeout and skipping other bytes. Returns false on timeout.
        /// </summary>
        public bool WriteReg(System.UInt32 address, UInt32 value)
        {
            byte rx_ch = 0; byte[] buff = new byte[9];
            int timeouts_left = 1;
            buff[0] = TXREG;
            buff[1] = (byte)((address) & 0xFF);
            buff[2] = (byte)(((address) & 0xFFFF) >> 8);
            buff[3] = (byte)(((address) & 0xFFFFFF) >> 16);
            buff[4] = (byte)(address >> 24);
            buff[5] = (byte)((value) & 0xFF);
            buff[6] = (byte)(((value) & 0xFFFF) >> 8);
            buff[7] = (byte)(((value) & 0xFFFFFF) >> 16);
            buff[8] = (byte)(value >> 24);
            while (true)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == NAK) break;
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            port.DiscardInBuffer();
            writeBuffer(buff, 9);
            while (timeouts_left != 0)
            {
                try
                {
                    rx_ch = (byte)port.ReadByte();
                    if (rx_ch == ACK) break;
                }
                catch (Exception e)
                {
                    timeouts_left--;
                }
            }
            if (timeouts_left == 0)
            {
                return false;
            }
            else
            {

                return true;
            }
        }
    }
}
