/*
 * Encrypts and decrypts a binder login password with RSA, using two embedded XML key strings.
 * EncryptBinderPassword loads the public key, encrypts the UTF-8 bytes with PKCS#1 v1.5 padding
 * (the false argument) and returns Base64. DecryptBinderPassword reverses each step with the
 * private key. Both map null or empty input to an empty string without touching RSA.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TELDANEX.Raku2.ConvertData
{
    /// <summary>
    /// 暗号化ライブラリのラッパー機能を提供します。
    /// </summary>
    public class EncryptClass
    {
        //製品BinderKeyIdをシリアライズしたもの
        private const string PUBLIC_KEY = "<RSAKeyValue>"
            + "<Modulus>u3iz2i7SKL6PAJ0AEnvObRXCnldOdER6wO/ZjwkiWXlnGUx7F5jz8kSvEJ0mVNOz"
            + "qtvEAlC1VLw7P+RBwDcwSwkCloukGPhVP7bI7MvP6fB1w+TMa1I8FMvIQzk5i5nOX5hOF3or"
            + "R+sZwfk2H3EGSV8sVm0UQNkoCVXEO7VsyCU=</Modulus>"
            + "<Exponent>AQAB</Exponent>"
            + "</RSAKeyValue>";

        //製品BinderKeyIdをシリアライズしたもの
        private const string PRIVATE_KEY = "<RSAKeyValue>"
            + "<Modulus>MODULUS_PLACEHOLDER</Modulus>"
            + "<Exponent>EXPONENT_PLACEHOLDER</Exponent>"
            + "<P>P_PLACEHOLDER</P>"
            + "<Q>Q_PLACEHOLDER</Q>"
            + "<DP>DP_PLACEHOLDER</DP>"
            + "<DQ>DQ_PLACEHOLDER</DQ>"
            + "<InverseQ>INVERSEQ_PLACEHOLDER</InverseQ>"
            + "<D>D_PLACEHOLDER</D>"
            + "</RSAKeyValue>";

        /// <summary>
        /// RSA暗号化アルゴリズムでバインダーログインパスワードを暗号化します。
        /// </summary>
        /// <param name="password">バインダーログインパスワード</param>
        /// <returns>暗号化されたバインダーログインパスワード</returns>
        public static string EncryptBinderPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return string.Empty;
            }
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(PUBLIC_KEY);
            byte[] plain_password = Encoding.UTF8.GetBytes(password);
            // With PKCS#1 v1.5 padding the UTF-8 byte count may be at most the key size in bytes
            // minus 11; longer passwords make Encrypt throw a CryptographicException.
            byte[] encrypted_password = rsa.Encrypt(plain_password, false);
            return Convert.ToBase64String(encrypted_password);
        }

        /// <summary>
        /// RSA暗号化アルゴリズムでバインダーログインパスワードを復号化します。
        /// </summary>
        /// <param name="encrypted_password">暗号化されたバインダーログインパスワード</param>
        /// <returns>復号化されたバインダーログインパスワード</returns>
        public static string DecryptBinderPassword(string encrypted_password)
        {
            if (string.IsNullOrEmpty(encrypted_password))
            {
                return string.Empty;
            }
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(PRIVATE_KEY);
            // Input that is not Base64 throws FormatException here, and Decrypt throws
            // CryptographicException for data not produced with the matching public key.
            byte[] encrypted_c = Convert.FromBase64String(encrypted_password);
            byte[] plain_c = rsa.Decrypt(encrypted_c, false);
            return Encoding.UTF8.GetString(plain_c);
        }
    }
}
