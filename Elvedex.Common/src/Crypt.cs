/*
 * Encrypts and decrypts bytes or strings with Rijndael, deriving a 16-byte key from the password
 * through PasswordDeriveBytes without salt. Encrypt and InternalDecrypt build the key and IV the
 * same way, so data encrypted with a password decrypts only with that password. The string
 * overloads add UTF-8 encoding and Base64 on top of the byte path.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Elvedex.Common
{
    public class Crypt
    {
        public static byte[] Decrypt(byte[] data, string password)
        {
            var decrypted = new MemoryStream();
            // CopyTo reads the CryptoStream to its end, which is where the padding of the last
            // block gets removed.
            InternalDecrypt(data, password).CopyTo(decrypted);
            return decrypted.ToArray();
        }

        public static string Decrypt(string data, string password)
        {
            // Reverses Encrypt(string): decodes the Base64 text first, then reads the decrypted
            // bytes as text.
            return new StreamReader(InternalDecrypt(Convert.FromBase64String(data), password)).ReadToEnd();
        }

        public static byte[] Encrypt(byte[] data, string password)
        {
            var encryptor = Rijndael.Create().CreateEncryptor(new PasswordDeriveBytes(password, null).GetBytes(16), new byte[16]);
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            // Writes the padded final block; without this call the returned array would lack the
            // last block.
            cs.FlushFinalBlock();
            return ms.ToArray();
        }

        public static string Encrypt(string data, string password)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(data), password));
        }

        private static CryptoStream InternalDecrypt(byte[] data, string password)
        {
            // Must stay identical to the key and IV setup in Encrypt.
            var decryptor = Rijndael.Create().CreateDecryptor(new PasswordDeriveBytes(password, null).GetBytes(16),new byte[16]);
            var ms = new MemoryStream(data);
            return new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
        }
    }
}
