/*
 * Maps each StorageLocation to a folder under the user's roaming application data folder, and for
 * some locations to a fixed file in that folder. GetFilePath calls GetFolderPath, which creates
 * the folder when it is missing, so asking for a file path makes sure its folder exists. Failures
 * come back as null rather than as exceptions.
 */
using System;
using System.IO;
using IxreLio.Common.Errors;

namespace IxreLio.Common.LocalStorage
{
    internal static class LocalStorageController
    {
        /// <summary>
        /// License, Log, Usage, the three help locations and ExcelLock have file names.
        /// DebuggingTarget, Temp and any other value give null here, though their folder may still
        /// have been created.
        /// </summary>
        internal static string GetFilePath(StorageLocation location)
        {
            string folder = GetFolderPath(location);
            
            if (!string.IsNullOrEmpty(folder))
            {
                switch (location)
                {
                    case StorageLocation.License:
                        return Path.Combine(folder, "license.json");
                    case StorageLocation.Log:
                        return Path.Combine(folder, "log.txt");
                    case StorageLocation.Usage:
                        return Path.Combine(folder, "usage.json");
                    case StorageLocation.PPHelp:
                    case StorageLocation.ExcelHelp:
                    case StorageLocation.WordHelp:
                        return Path.Combine(folder, GetHelpPath(location));
                    case StorageLocation.ExcelLock:
                        return Path.Combine(folder, "lock.txt");

                }
            }
            return null;
        }
        /// <summary>
        /// Appends "Help.html" to the enum member's name, so ExcelHelp gives "ExcelHelpHelp.html".
        /// </summary>
        private static string GetHelpPath(StorageLocation location)
        {
            return Enum.GetName(typeof(StorageLocation), location) + "Help.html";
        }
        internal static string GetFolderPath(StorageLocation location)
        {
            string vvFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalmeRia");
            

            if (string.IsNullOrEmpty(vvFolder))
            {
                return null;
            }

            string folder = null;
            switch (location)
            {
                case StorageLocation.License:
                    folder = Path.Combine(vvFolder, "License");
                    break;
                case StorageLocation.Log:
                    folder = Path.Combine(vvFolder, "Log");
                    break;
                case StorageLocation.Usage:
                    folder = Path.Combine(vvFolder, "Usage");
                    break;
                case StorageLocation.PPHelp:
                case StorageLocation.ExcelHelp:
                case StorageLocation.WordHelp:
                    folder = Path.Combine(vvFolder, "Help");
                    break;
                case StorageLocation.ExcelLock:
                    folder = Path.Combine(vvFolder, "Addin");
                    break;
                case StorageLocation.DebuggingTarget:
                    folder = Path.Combine(vvFolder, "Debug");
                    break;
                case StorageLocation.Temp:
                    folder = Path.Combine(vvFolder, ".temp");
                    break;
            }
            // A location with no case leaves folder null. CreateDirectory then throws
            // ArgumentNullException, which is logged and turned into a null result.
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return folder;
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Library, false, "GetFolderPath");
            }

            return null;
        }
    }
}
