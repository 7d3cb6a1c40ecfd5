/*
 * Builds a machine-bound serial from a hardware UUID and a board identifier, encrypts it with
 * AES-CBC and returns it as uppercase hex, and can reverse that encoding. The constructor derives
 * the IV by XORing a fixed byte table with the characters of AppName. Key and IV never change
 * after that, so the same input always gives the same output. Each 16-byte block is encrypted as a
 * separate CBC operation with the same IV, so blocks are not chained to one another. The hardware
 * identifiers are cached in static fields, so they are gathered once per process and shared by all
 * instances.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using DeviceId;
using DeviceId.Encoders;
using DeviceId.Formatters;

namespace GalbeLor
{
    internal partial class Encgen
    {
        private readonly byte[] key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private readonly byte[] vi;
        private readonly int BLOCKSIZE = 16;
        private string AppName = string.Empty;
        /// <summary>
        /// Static caches: the first call to GetHardwareUUIAddress fills them, and later calls by
        /// any instance reuse the values.
        /// </summary>
        private static string LocMacAddress = string.Empty;
        private static string LocBoradAddress = string.Empty;
        /// <summary>
        /// Maps each nibble value 0–15 to its ASCII hex digit. DecryptString uses it in reverse
        /// through IndexOf.
        /// </summary>
        private readonly byte[] Bin2Hex = Encoding.UTF8.GetBytes("0123456789ABCDEF");
        public string HostName = "";
        public Encgen()
        {
            HostName = Dns.GetHostName();
            AppName = "FICLFICLFICLFICL";

            vi = new byte[] { 0x5e, 0x39, 0x91, 0x6e, 0x38, 0x62, 0x71, 0x24, 0x87, 0xfb, 0x0d, 0x10, 0xb1, 0x12, 0x13, 0xfb };

            int len = AppName.Length;
            // Caps the XOR at the 16 IV bytes; here AppName has exactly 16 characters, so every IV
            // byte is altered.
            len = (len <= 16) ? len : 16;
            for (int counter = 0; counter < len; counter++)
            {
              // Each character code is XORed into the IV byte at the same position and truncated
              // to a byte.
              vi[counter] = (byte)(AppName[counter] ^ vi[counter]);
            }

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public string EncryptString(string plainText)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Key = key;
            aes.Padding = PaddingMode.Zeros;
            aes.IV = vi;
            // Every encrypted byte becomes two hex characters
            int totalLen = (int)(Math.Ceiling((double)Encoding.UTF8.GetByteCount(plainText) / (double)BLOCKSIZE) * BLOCKSIZE) * 2;
            // For example, 20 UTF-8 bytes round up to 32, which gives 64 hex characters; a 64-byte
            // input gives 128.
            int pos = 0, counter = 0;

            // by coding into a fixed byte array a lot of RAM transfer can be saved!
            byte[] enc = new byte[totalLen];

            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            int blockCount = 0;
            while (pos < plainBytes.Length)
            {
                //we copy into a fixed portion of 16 bytes (right will be filled with zero!)
                byte[] tempBlock = new byte[BLOCKSIZE];
                // Copies at most 16 bytes. With 20 bytes, the first pass copies 16 and the second
                // copies 4, followed by 12 zeros.
                Array.Copy(plainBytes, pos, tempBlock, 0, plainBytes.Length > BLOCKSIZE + pos ? BLOCKSIZE : plainBytes.Length - pos);

                using MemoryStream msEncrypt = new MemoryStream();
                using CryptoStream csEncrypt = new CryptoStream(msEncrypt, aes.CreateEncryptor(), CryptoStreamMode.Write);
                // Write all data to the stream.
                csEncrypt.Write(tempBlock, 0, tempBlock.Length);
                // The input is exactly one block and padding is Zeros, so no extra block is added
                // and encBlock holds 16 bytes (32 hex characters), matching totalLen.
                csEncrypt.FlushFinalBlock();
                // A new encryptor is created from the same IV for each block, so two identical
                // 16-byte plaintext blocks produce identical ciphertext.
                byte[] encBlock = msEncrypt.ToArray();
                for (int i = 0; i < encBlock.Length; i++)
                {
                    // The high nibble is written first, then the low one, so 0x3C becomes '3' then
                    // 'C'.
                    enc[counter++] = Bin2Hex[encBlock[i] >> 4];
                    enc[counter++] = Bin2Hex[encBlock[i] & 0x0F];
                }
                csEncrypt.Close();
                msEncrypt.Close();

                // we need 16 new initial chars
                blockCount++;
                pos = blockCount * BLOCKSIZE;

            }
            aes.Dispose();
            // An empty input gives a zero-length array and returns an empty string.
            return Encoding.ASCII.GetString(enc, 0, enc.Length);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public string DecryptString(string cipherText)
        {
            Aes aes = Aes.Create();

            aes.Mode = CipherMode.CBC;
            aes.Key = key;
            aes.IV = vi;
            aes.Padding = PaddingMode.Zeros;

            string plain = string.Empty;

            // Expects the uppercase hex produced by EncryptString. A character not found in
            // Bin2Hex gives index -1, and integer division drops an odd trailing character.
            byte[] tempArr = Encoding.UTF8.GetBytes(cipherText);
            int byte1, byte2;

            // Our buffer can be reduced due to the fact that we combine 2 chars to 1 byte!
            int bufferLen = tempArr.Length / 2;
            byte[] buffer = new byte[bufferLen];

            int counter = 0;
            for (int i = 0; i < bufferLen; i++)
            {
                byte1 = Array.IndexOf(Bin2Hex, (byte)tempArr[counter++]);
                byte2 = Array.IndexOf(Bin2Hex, (byte)tempArr[counter++]);
                buffer[i] = (byte)((byte1 << 4) + byte2);
            }


            int pos = 0;
            counter = 0;
            while (pos < buffer.Length)
            {
                //we copy into a fixed portion of 16 bytes (right will be filled with zero!)
                byte[] tempBlock = new byte[BLOCKSIZE];
                // A final short block is zero-filled before decryption, just as in EncryptString.
                Array.Copy(buffer, pos, tempBlock, 0, buffer.Length > BLOCKSIZE + pos ? BLOCKSIZE : buffer.Length - pos);

                // Create the streams used for decryption.
                MemoryStream msDecrypt = new MemoryStream();
                CryptoStream csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(), CryptoStreamMode.Write);

                try
                {
                    // Write all data to the stream.
                    csDecrypt.Write(tempBlock, 0, tempBlock.Length);
                    csDecrypt.FlushFinalBlock();

                    byte[] decBlock = msDecrypt.ToArray();
                    // Zeros padding is not stripped on decryption, so trailing NUL characters stay
                    // in the result. ASCII decoding turns bytes above 127 into '?'.
                    plain += Encoding.ASCII.GetString(decBlock, 0, decBlock.Length);
                }
                finally
                {
                    msDecrypt.Close();
                    csDecrypt.Close();
                }
                counter++;
                pos = counter * BLOCKSIZE;
            }

            aes.Dispose();
            return plain;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GenerateSerial()
        {
            string serialNumber = "";
            // serialNumber starts empty, so the hardware-based branch is taken.
            if (string.IsNullOrEmpty(serialNumber))
            {
                string HardwareId = GetHardwareUUIAddress();
                if (HardwareId != "")
                {
                    int expiryDate = 5;
                    int licenceType = 6;
                    // Appends the digits 565656 after the hardware ID, then pads with '0' and cuts
                    // to 64. A 50-character ID plus 6 digits gets 8 zeros, and the 64 bytes
                    // encrypt to 128 hex characters. An ID longer than 58 characters loses some of
                    // those digits.
                    string keyUnencrypted = HardwareId + expiryDate.ToString() + licenceType.ToString() + expiryDate.ToString() + licenceType.ToString() + expiryDate.ToString() + licenceType.ToString();
                    keyUnencrypted = keyUnencrypted.PadRight(64, '0');
                    return EncryptString(keyUnencrypted.Substring(0, 64));
                }
                else
                    return "Invalid";
            }
            else
                return serialNumber;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string GetHardwareUUIAddress()
        {
            string outputUUID = string.Empty;
            // Only the first call in the process queries the hardware; later calls return the
            // cached string.
            if (string.IsNullOrEmpty(LocMacAddress))
            {
                outputUUID = MachineUUID();
                if (string.IsNullOrEmpty(outputUUID))
                {
                    // Falls back to the DeviceId system UUID when the first source returns
                    // nothing.
                    outputUUID = MachineUUIDV2();
                }
                if (string.IsNullOrEmpty(outputUUID))
                {
                    // When both sources are empty, this yields 36 '0' characters; a non-empty UUID
                    // is kept at whatever length it has.
                    outputUUID = outputUUID.PadRight(36, '0').Substring(0, 36);
                }
                LocMacAddress = outputUUID;
            }
            else
            {
                outputUUID = LocMacAddress;
            }
            string outputBoardUUID = "";
            if (string.IsNullOrEmpty(LocBoradAddress))
            {
                string mkBoard = SerialNumber();
                if (string.IsNullOrEmpty(mkBoard))
                {
                    mkBoard = SerialNumberV2();
                    if (string.IsNullOrEmpty(mkBoard))
                    {
                        // The host name is the last fallback when both board serial sources are
                        // empty.
                        mkBoard = HostName;
                    }
                }
                // Forces exactly 14 characters, so "ABC" becomes "ABC00000000000" and longer
                // serials are cut.
                mkBoard = mkBoard.PadRight(14, '0');
                outputBoardUUID = mkBoard.Substring(0, 14);
                LocBoradAddress = outputBoardUUID;
            }
            else
            {
                outputBoardUUID = LocBoradAddress;
            }
            // The result is the UUID followed by the 14-character board part.
            return outputUUID + outputBoardUUID;
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private string SerialNumberV2()
        {
            // The plain-text encoder returns the motherboard serial as a readable string rather
            // than a hash.
            return new DeviceIdBuilder()
                .AddMotherboardSerialNumber()
                .UseFormatter(new StringDeviceIdFormatter(
                    new PlainTextDeviceIdComponentEncoder()))
                .ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private string MachineUUIDV2()
        {
            return new DeviceIdBuilder()
                .AddSystemUUID()
                .UseFormatter(new StringDeviceIdFormatter(
                    new PlainTextDeviceIdComponentEncoder()))
                .ToString();
        }
    }
}
