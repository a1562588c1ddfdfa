/*
 * Frames a message body for sending: a fixed seven-byte header whose sixth byte carries the
 * command code, the body unchanged, then a fixed four-byte tailer.
 */
using System;

namespace Packagers
{
    public class Datagram
    {
        /// <summary>
        /// Each value is cast to one header byte in CompseDatagram; no value 6 is defined.
        /// </summary>
        public enum CommandType
        {
            Unknown = -1,
            Login = 0,
            Heartbeat = 1,
            UploadDataRequest = 2,
            EnergyData = 3,
            UploadFinishConfirm = 4,
            ConfigFinishConfirm = 5,
            UploadQueryDataRequest = 7,
            UploadQueryDataFinishConfirm = 8,
        }
        //组合报文
        public static byte[] CompseDatagram(byte[] body, CommandType cmdType)
        {
            byte[] header = { 0x8B, 0xAE, 0x96, 0x68, 0x68, (byte)cmdType, 0x00 };
            byte[] tailer = { 0x16, 0x16, 0x16, 0x16 };

            // A 100-byte body gives 7 + 100 + 4 = 111 bytes.
            byte[] msgBytes = new byte[header.Length + body.Length + tailer.Length];

            Buffer.BlockCopy(header, 0, msgBytes, 0, header.Length);
            Buffer.BlockCopy(body, 0, msgBytes, header.Length, body.Length);
            Buffer.BlockCopy(tailer, 0, msgBytes, header.Length + body.Length, tailer.Length);
            return msgBytes;
        }
    }
}
