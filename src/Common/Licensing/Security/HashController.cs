using System;
using System.Management;
using System.Text;
using System.Security.Cryptography;

namespace IxreLio.Common.Licensing.Security
{
    internal static class HashController
    {
        /// <summary>
        /// Hashes the given value with SHA256
        /// </summary>
        /// <returns>lower case hex string of the SHA256 hash</returns>
        internal static string Hash256(string value)
        {
            using ( var sha256 = new SHA256Managed() )
            {
                var bytes = Encoding.UTF8.GetBytes( value );
                var result = sha256.ComputeHash( bytes );
                // BitConverter yields "AB-CD-..."; stripping dashes and lowering gives 64 hex
                // characters for the 32-byte hash.
                return BitConverter.ToString( result ).Replace( "-", "" ).ToLower();
            }
        }

        /// <summary>
        /// Hashes the given value with SHA512
        /// </summary>
        /// <returns>SHA512 hash bytes</returns>
        internal static byte[] Hash512(string value)
        {
            using ( var sha512 = new SHA512Managed() )
            {
                // ASCII encoding turns each non-ASCII character into '?' before hashing. The same
                // string can therefore hash differently here than Hash256's UTF-8 input would.
                var bytes = Encoding.ASCII.GetBytes( value );
                return sha512.ComputeHash( bytes );
            }
        }

    }
}
