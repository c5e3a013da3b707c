/*
 * Loads a license from an XML file in a fixed subfolder of the machine-wide application data
 * folder when constructed. It records whether the license is valid and how many loggers its user
 * data allows, and exposes the license and machine codes. ActivateLicense checks a LicenseCode set
 * on the instance against the same file path and validation key, and writes it to that file only
 * when the code is valid.
 */
using System;
using System.IO;

using LogicNP.CryptoLicensing;

using System.Windows.Forms;

namespace BeldeRa
{
    public class LicenseManager
    {
        /// <summary>
        /// Starts false and is set true only by the constructor or ActivateLicense when the status
        /// is Valid; nothing in this class sets it back to false.
        /// </summary>
        public bool IsLicensed { get; set; } = false;
        /// <summary>
        /// Stays 0 when there is no valid license or the license carries no user data.
        /// </summary>
        public int LoggerCount { get; set; } = 0;
        public string LicenseCode { get; set; }
        public string ComputerCode { get; set; }

        /// <summary>
        /// Passed unchanged to every CryptoLicense this class creates, so loading and activation
        /// validate against the same key.
        /// </summary>
        string validationPublicKey =
            "AAAEAAGVTxo9nWxHHP+RPtzHmF/ruKKZA8Pqj2YcWO7qpZlva5vl8sjDb" +
            "K+PxtbQmZ9CG93YbVLh+gUvqBoPQIJQyKleZRRyqinMeIt22BiMe/wNYn" +
            "TbO8IN4Sis7Pvpixxplut/h3Urqn1iezV5CR99/6JWxSrIhxgGdV1qob3" +
            "Qp35bAtlk1AWZ5AqVTYqONrLDaD4puO7Ypp1hbIifd1RXJurUZexr0C32" +
            "xtDxpEkBo+vnzYpno5hWfGTTn0c2sC/E2toqwVVjZGO9DWwu2R915lJEf" +
            "cC2y888JV7lvrehRNcuZrrfzwW8xUCZxYbfNCJOUS2lUlqeqEgFMs47wH" +
            "lYVGDnAwABAAE=";

        /// <summary>
        /// Set once in the constructor and reused by ActivateLicense, so activation saves to the
        /// same file the constructor loads from.
        /// </summary>
        string licenseFilePath;

        public LicenseManager()
        {
            string appDataFolderPath = Path.Combine
                (Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Brasatec", "Logger");

            string filePath = Path.Combine(appDataFolderPath, "license.lic");
            Console.WriteLine("License file location: {0}", filePath);

            licenseFilePath = filePath;

            CryptoLicense license = new CryptoLicense(LicenseStorageMode.XmlFile,
                licenseFilePath, validationPublicKey);

            license.Load();
            if (license.Status == LicenseStatus.Valid)
            {
                IsLicensed = true;  // has a valid license, enable all features

                if (license.HasUserData)
                {
                    // The user data field is read as a string and converted to the logger limit.
                    LoggerCount = Convert.ToInt32(license.GetUserDataFieldValue("LoggerCount", "#"));  
                }
            }

            // Get license code
            LicenseCode = license.LicenseCode;
            // Get computer code
            ComputerCode = license.GetLocalMachineCodeAsString();
        }

        /// <summary>
        /// Callers must set LicenseCode before calling this. The constructor has already run by
        /// then, so a valid license loaded from the file leaves IsLicensed true even when the new
        /// code is not valid.
        /// </summary>
        public bool ActivateLicense()
        {
            CryptoLicense license = new CryptoLicense(LicenseStorageMode.XmlFile,
                   licenseFilePath, validationPublicKey);

            // No Load call is made here, so the status reflects only the code just assigned.
            license.LicenseCode = LicenseCode;
            if (license.Status == LicenseStatus.Valid)
            {
                // Saving happens only after validation, so a code that does not validate never
                // overwrites the license file.
                license.Save();
                IsLicensed = true;  // has a valid license, enable all features

                if (license.HasUserData)
                {
                    LoggerCount = Convert.ToInt32(license.GetUserDataFieldValue("LoggerCount", "#"));
                }
            }

            return IsLicensed;
        }
    }
}
