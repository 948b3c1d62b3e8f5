/*
 * Derives the ID sent with each login by hashing the Windows user name with SHA-256 into
 * lower-case hex. Private helpers read hardware identifiers through WMI.
 */
using System;
using System.Management;
using System.Security.Cryptography;

namespace IxreLio.Common.Licensing.Security
{
    internal static class UserIDController
    {
        #region Private Methods

        /// <summary>
        /// retrieves the CPUID of the PC
        /// </summary>
        private static string GetCPUID()
        {
            ManagementObjectSearcher mOS = new ManagementObjectSearcher( "Select * From Win32_processor" );
            ManagementObjectCollection mCollection = mOS.Get();

            string strCPUID = "";

            foreach ( ManagementObject mObject in mCollection )
            {
                // With several processors, their IDs are joined in enumeration order with no
                // separator.
                strCPUID += mObject[ "ProcessorID" ].ToString();
            }

            return strCPUID;
        }

        /// <summary>
        /// retrieves the hard disk ID
        /// </summary>
        private static string GetDriveID()
        {
            String drivid = "c"; //Drive letter
            // Targets logical disk C: and reads its volume serial, which belongs to the formatted
            // volume rather than the physical disk.
            ManagementObject drv = new ManagementObject( @"win32_logicaldisk.deviceid=""" + drivid + @":""" );
            drv.Get();
            String volSN = drv[ "VolumeSerialNumber" ].ToString();
            return volSN;
        }

        /// <summary>
        /// Motherboard ID
        /// </summary>
        private static string GetMotherboardID()
        {
            ManagementObjectSearcher mOS = new ManagementObjectSearcher( "SELECT * FROM Win32_BaseBoard" );
            ManagementObjectCollection mCollection = mOS.Get();

            string strBaseBoardID = "";

            foreach ( ManagementObject mObject in mCollection )
            {
                // The serials of all base boards are joined; a null serial adds nothing.
                strBaseBoardID += ( string ) mObject[ "SerialNumber" ];
            }

            return strBaseBoardID;
        }

        /// <summary>
        /// Gets the username
        /// </summary>
        private static string GetUsername()
        {
            return Environment.UserName;
        }

        #endregion
        internal static string GetUniqueUserID()
        {
            // Depends only on the user name, so the same account name yields the same 64-character
            // hex ID on any machine.
            return HashController.Hash256( GetUsername() );
        }

    }
}
