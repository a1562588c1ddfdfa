/*
 * Tests Crypter.DataEncryption and the Packagers frames, which share the static signer and
 * ServerCert of DataEncryption. Because that state is shared, the assembly attribute turns off
 * parallel test runs, and each test that envelopes data first sets the recipient through
 * EnvelopeForPlatform. Frames are checked as a 7-byte header with the command at byte 5, then a
 * body, then four 0x16 bytes at the end.
 */
using Crypter;
using Packagers;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CryptoTests
    {
        // The two identities in stubs/DechnicCrypt/certs.
        public const string Client = "F2816D930AA157C4BB7A025BADDD01ACEB210721";
        public const string Platform = "B0EC5626CAEE373768A3785CC719DA5BB76B6484";

        internal static byte[] Sign(string thumbprint, string text)
        {
            DataEncryption.SetSignerCert(thumbprint);
            return DataEncryption.SignMsg(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// A reply verified from the platform makes it ServerCert, the recipient of envelopes.
        /// </summary>
        internal static void EnvelopeForPlatform()
        {
            byte[] data = null;
            DataEncryption.VerifyMsg(Sign(Platform, "reply"), ref data);
            // The signer goes back to Client, so later signing in a test is done as the terminal
            // while the platform stays the envelope recipient.
            DataEncryption.SetSignerCert(Client);
        }

        private static byte[] Body(byte[] frame, Datagram.CommandType command)
        {
            Assert.Equal((byte)command, frame[5]);
            Assert.Equal(new byte[] { 0x16, 0x16, 0x16, 0x16 }, frame.Skip(frame.Length - 4));
            // Skipping the 7 header bytes and taking Length - 11 drops the header and the 4-byte
            // trailer; a 20-byte frame leaves a 9-byte body.
            return frame.Skip(7).Take(frame.Length - 11).ToArray();
        }

        [Fact]
        public void SignThenVerify()
        {
            byte[] signed = Sign(Client, "meter data");
            byte[] data = null;
            Assert.True(DataEncryption.VerifyMsg(signed, ref data));
            Assert.Equal("meter data", Encoding.UTF8.GetString(data));
            Assert.Equal(Client, DataEncryption.ServerCert.Thumbprint);

            // Flipping every bit of the last byte breaks the signature, and an unknown thumbprint
            // fails at signing; both surface as ApplicationException.
            signed[signed.Length - 1] ^= 0xFF;
            Assert.Throws<ApplicationException>(() => DataEncryption.VerifyMsg(signed, ref data));
            Assert.Throws<ApplicationException>(() => Sign("0102030405060708090A0B0C0D0E0F1011121314", "x"));
        }

        [Fact]
        public void EnvelopeRoundTrip()
        {
            EnvelopeForPlatform();
            byte[] data = Encoding.UTF8.GetBytes("zip bytes");
            byte[] envelope = DataEncryption.EncryptMsg(data);
            Assert.Equal(data, DataEncryption.DecryptMsg(envelope));
            // An envelope missing its last byte must not decrypt.
            Assert.Throws<ApplicationException>(() => DataEncryption.DecryptMsg(envelope.Take(envelope.Length - 1).ToArray()));
        }

        [Fact]
        public void LogInEncodeAndDecode()
        {
            byte[] body = Body(LogIn.Encode(Client, "N01", "B01"), Datagram.CommandType.Login);
            byte[] xml = null;
            DataEncryption.VerifyMsg(body, ref xml);
            string text = Encoding.UTF8.GetString(xml);
            Assert.Contains("<node_id>N01</node_id><building_id>B01</building_id>", text);

            string reply = "<root><id_validate><result>{0}</result></id_validate></root>";
            // Decode reads the result inside id_validate of a platform-signed reply: pass gives
            // true and fail gives false.
            Assert.True(LogIn.Decode(Sign(Platform, string.Format(reply, "pass"))));
            Assert.False(LogIn.Decode(Sign(Platform, string.Format(reply, "fail"))));
        }

        [Fact]
        public void EnergyDataEncodeEnvelopesTheFile()
        {
            EnvelopeForPlatform();
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "building zip");
            string md5 = null;
            byte[] body = Body(Packagers.EnergyData.Encode(path, ref md5), Datagram.CommandType.EnergyData);
            Assert.Equal("building zip", Encoding.UTF8.GetString(DataEncryption.DecryptMsg(body)));
            // The md5 handed back covers the enveloped body as sent, not the plain file, and that
            // is the value the finish frame carries.
            Assert.Equal(MD5Helper.GetMD5Hash(body), md5);
            Assert.Matches("^[0-9a-f]{32}$", md5);
        }

        [Fact]
        public void RepliesMustBeXml()
        {
            byte[] xml = Encoding.UTF8.GetBytes("<root><result>ok</result></root>");
            byte[] notXml = Encoding.UTF8.GetBytes("not xml");
            // Well-formed XML whose result is ok gives true from all three decoders, and text that
            // doesn't parse gives false.
            Assert.True(Notify.Decode(xml));
            Assert.True(DataRequest.Decode(xml));
            Assert.True(DataFinish.Decode(xml));
            Assert.False(Notify.Decode(notXml));
            Assert.False(DataRequest.Decode(notXml));
            Assert.False(DataFinish.Decode(notXml));
        }
    }
}
