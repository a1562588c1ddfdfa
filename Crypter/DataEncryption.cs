/*
 * Wraps a native PKCS#7 library to sign, verify, and envelope-encrypt or decrypt byte messages.
 * Every native call fills a preallocated buffer, reports the used length through a ref argument,
 * and returns 0 on success. Any other code is logged and thrown as ApplicationException, and the
 * used bytes are copied into an array of exact size. Static fields carry state between calls: the
 * thumbprint from SetSignerCert selects the local certificate for SignMsg and EncryptMsg, and the
 * two-argument VerifyMsg stores the peer's certificate in ServerCert, which EncryptMsg uses as
 * recipient. So SetSignerCert must run before signing or encrypting, and a verification must
 * happen before EncryptMsg.
 */
namespace Crypter
{
    using LogsLibrary;
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;

    public class DataEncryption
    {
        /// <summary>
        /// Selects the local certificate; null until SetSignerCert runs, and getSignerCert may
        /// replace it with its space-free form.
        /// </summary>
        private static string CertThumbprint;
        /// <summary>
        /// Copy of the local certificate bytes, refreshed only when getSignerCert sees a space-free
        /// thumbprint that differs from the stored one.
        /// </summary>
        public static byte[] LocalCert;
        /// <summary>
        /// Set by the two-argument VerifyMsg and read by EncryptMsg as envelope recipient; null
        /// before any verification.
        /// </summary>
        public static X509Certificate2 ServerCert = null;

        [DllImport("DechnicCrypt.dll")]
        private static extern int DECHNIC_DecodeEnvelop(byte[] pbEncodedDataBuf, int nEncodedDataBufLen, byte[] pbDataBuf, ref int pnDataBufLen);
        [DllImport("DechnicCrypt.dll")]
        private static extern int DECHNIC_EncodeEnvelop(byte[] pbSenderCertData, int nSenderCertDataLen, byte[] pbRecipientCertData, int nRecipientCertDataLen, byte[] pbDataBuf, int nDataLen, byte[] pbEncodedDataBuf, ref int pnEncodedDataBufLen);
        [DllImport("DechnicCrypt.dll")]
        private static extern int DECHNIC_GetCertByPrm(byte[] certPrm, int certPrmLen, byte[] pCert, ref int pCertLen);
        [DllImport("DechnicCrypt.dll")]
        private static extern int DECHNIC_PKCS7Sign(byte[] pbCertData, int nCertDataLen, byte[] pbDataBuf, int nDataBufLen, byte[] pbSignedDataBuf, ref int pnSignedDataLen);
        [DllImport("DechnicCrypt.dll")]
        private static extern int DECHNIC_PKCS7Verify(byte[] pbSignedDataBuf, int nSignedDataLen, byte[] pbDataBuf, ref int pnDataBufLen, byte[] pchSenderCertData, ref int pnSenderCertDataLen, byte[] pchRootCertData, int nRootCertDataLen, byte[] pchCRLData, int nCRLDataLen);
        /// <summary>
        /// Looks up a certificate in the native store by thumbprint: spaces are stripped, the hex
        /// becomes bytes, and nLen goes in as the 2048-byte capacity and comes back as the
        /// certificate length. A null thumbprint throws before any native call.
        /// </summary>
        private static byte[] getSignerCert(string signerCertThumbprint)
        {
            byte[] pCert = new byte[0x800];
            int nLen = pCert.Length;
            signerCertThumbprint = signerCertThumbprint.Replace(" ", "");
            byte[] thumbprintBytes = Utils.HexStrToByte(signerCertThumbprint);
            int result = -1;
            try
            {
                result = DECHNIC_GetCertByPrm(thumbprintBytes, thumbprintBytes.Length, pCert, ref nLen);
            }
            catch (Exception exception)
            {
                Log4netHelper.ErrorFormat("调用DECHNIC_GetCertByPrm错误:{0}", exception.Message);
                // Load or marshalling failures of the native call arrive as exceptions rather than
                // result codes, so they are logged and rewrapped in the same exception type.
                throw new ApplicationException(string.Format("调用DECHNIC_GetCertByPrm错误:{0}", exception.Message));
            }
            if (result != 0)
            {
                throw new ApplicationException(string.Format("读取证书错误:{0}", result));
            }
            byte[] cert = new byte[nLen];
            Buffer.BlockCopy(pCert, 0, cert, 0, nLen);
            // Example: SetSignerCert("AB CD") stores "AB CD"; the first lookup compares "ABCD"
            // with it, finds a difference, stores "ABCD" and fills LocalCert; later lookups match
            // and skip the copy.
            if ((CertThumbprint == null) || !CertThumbprint.Equals(signerCertThumbprint))
            {
                CertThumbprint = signerCertThumbprint;
                LocalCert = new byte[nLen];
                Buffer.BlockCopy(pCert, 0, LocalCert, 0, nLen);
            }
            pCert = null;
            return cert;
        }

        public static byte[] SignMsg(byte[] dataBuffer)
        {
            // Capacity is twice the data length plus 1024 bytes to leave room for the certificate
            // and signature; 100 bytes of data gives 2248.
            int nSignedDataBufLen = (dataBuffer.Length + 0x400) * 2;
            byte[] pbSignedDataBuf = new byte[nSignedDataBufLen];
            // Requires SetSignerCert first, since a null thumbprint fails inside getSignerCert.
            byte[] signerCert = getSignerCert(CertThumbprint);
            int pnSignedDataLen = 0;
            int result = DECHNIC_PKCS7Sign(signerCert, signerCert.Length, dataBuffer, dataBuffer.Length, pbSignedDataBuf, ref pnSignedDataLen);
            if (result != 0)
            {
                Log4netHelper.ErrorFormat("签名错误:{0}", result);
                throw new ApplicationException(string.Format("签名错误:{0}", result));
            }
            byte[] signedData = new byte[pnSignedDataLen];
            Buffer.BlockCopy(pbSignedDataBuf, 0, signedData, 0, pnSignedDataLen);
            pbSignedDataBuf = null;
            return signedData;
        }

        public static void SetSignerCert(string signerCertThumbprint)
        {
            CertThumbprint = signerCertThumbprint;
        }

        public static bool VerifyMsg(byte[] encodedSignedCms, ref byte[] decodeData)
        {
            return VerifyMsg(encodedSignedCms, ref decodeData, ref ServerCert);
        }

        public static bool VerifyMsg(byte[] encodedSignedCms, ref byte[] decodeData, ref X509Certificate2 senderCert)
        {
            // The extracted content is part of the signed message, so the input length serves as
            // capacity and is overwritten with the content length.
            int nDataBufLen = encodedSignedCms.Length;
            int pnSenderCertDataLen = 0;
            // 4096 bytes are reserved for the signer's certificate returned by the library.
            byte[] pchSenderCertData = new byte[0x1000];
            byte[] pbDataBuf = new byte[nDataBufLen];
            // No root certificate or revocation list is supplied; both are passed as null with
            // zero length.
            int result = DECHNIC_PKCS7Verify(encodedSignedCms, encodedSignedCms.Length, pbDataBuf, ref nDataBufLen, pchSenderCertData, ref pnSenderCertDataLen, null, 0, null, 0);
            if (result != 0)
            {
                Log4netHelper.ErrorFormat("验证签名出错:{0}", result);
                throw new ApplicationException(string.Format("验证签名出错:{0}", result));
            }
            decodeData = new byte[nDataBufLen];
            Buffer.BlockCopy(pbDataBuf, 0, decodeData, 0, nDataBufLen);
            byte[] senderCertData = new byte[pnSenderCertDataLen];
            Buffer.BlockCopy(pchSenderCertData, 0, senderCertData, 0, pnSenderCertDataLen);
            // Replaces the caller's reference; through the two-argument overload this becomes
            // ServerCert for later EncryptMsg calls.
            senderCert = new X509Certificate2(senderCertData);
            senderCertData = null;
            pchSenderCertData = null;
            pbDataBuf = null;
            // Reached only on success, because every nonzero result throws above.
            return (result == 0);
        }

        public static byte[] EncryptMsg(byte[] msg)
        {
            // The local certificate is the sender and ServerCert the recipient; a null ServerCert
            // throws at GetRawCertData before any native call.
            byte[] pbSenderCertData = getSignerCert(CertThumbprint);
            byte[] rawCertData = ServerCert.GetRawCertData();
            // Capacity is (length + 4096) * 2, so 1000 bytes gives 10192; the ref argument goes in
            // as this capacity and returns the envelope length.
            int nEncodedDataBufLen = (msg.Length + 0x1000) * 2;
            byte[] pbEncodedDataBuf = new byte[nEncodedDataBufLen];
            int result = DECHNIC_EncodeEnvelop(pbSenderCertData, pbSenderCertData.Length, rawCertData, rawCertData.Length, msg, msg.Length, pbEncodedDataBuf, ref nEncodedDataBufLen);
            if (result != 0)
            {
                Log4netHelper.ErrorFormat("数字信封加密出错:{0}", result);
                throw new ApplicationException(string.Format("数字信封加密出错:{0}", result));
            }
            byte[] envelopedData = new byte[nEncodedDataBufLen];
            Buffer.BlockCopy(pbEncodedDataBuf, 0, envelopedData, 0, nEncodedDataBufLen);
            pbEncodedDataBuf = null;
            return envelopedData;
        }

        public static byte[] DecryptMsg(byte[] encodedEnvelopedCms)
        {
            // The input length serves as capacity for the recovered content and is overwritten
            // with its actual length.
            int nDataBufLen = encodedEnvelopedCms.Length;
            byte[] pbDataBuf = new byte[nDataBufLen];
            int result = DECHNIC_DecodeEnvelop(encodedEnvelopedCms, encodedEnvelopedCms.Length, pbDataBuf, ref nDataBufLen);
            if (result != 0)
            {
                Log4netHelper.ErrorFormat("数字信封解密出错:{0}", result);
                throw new ApplicationException(string.Format("数字信封解密出错:{0}", result));
            }
            byte[] data = new byte[nDataBufLen];
            Buffer.BlockCopy(pbDataBuf, 0, data, 0, nDataBufLen);
            pbDataBuf = null;
            return data;
        }
    }
}
