// Stands in for the CryptoLicensing library, which no package registry serves. It keeps only
// what LicenseManager calls. The real library checks a signed licence code against the public
// key; that check cannot be had here, so this stand-in NEVER validates: Status is never Valid,
// whatever the code or the licence file holds, and there is no validated user data.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace LogicNP.CryptoLicensing
{
    public enum LicenseStorageMode
    {
        XmlFile,
    }

    public enum LicenseStatus
    {
        Valid,
        /// <summary>The code could not be validated; this stand-in always reports it.</summary>
        Invalid,
    }

    public class CryptoLicense
    {
        private readonly string _licenseFilePath;

        public CryptoLicense(LicenseStorageMode storageMode, string licenseFilePath, string validationPublicKey)
        {
            _licenseFilePath = licenseFilePath;
        }

        /// <summary>The licence code, as loaded or set; null when there is none.</summary>
        public string LicenseCode { get; set; }

        /// <summary>Never <see cref="LicenseStatus.Valid"/>: signatures cannot be checked here.</summary>
        public LicenseStatus Status => LicenseStatus.Invalid;

        /// <summary>False: there is no validated user data.</summary>
        public bool HasUserData => false;

        /// <summary>Null: there is no validated user data.</summary>
        public string GetUserDataFieldValue(string fieldName, string separator) => null;

        /// <summary>
        /// Reads the licence code from the XML file; a missing or unreadable file leaves no code.
        /// </summary>
        public void Load()
        {
            LicenseCode = null;
            if (string.IsNullOrEmpty(_licenseFilePath) || !File.Exists(_licenseFilePath)) return;
            string code;
            try
            {
                code = XDocument.Load(_licenseFilePath).Root?.Element("LicenseCode")?.Value;
            }
            catch (System.Xml.XmlException)
            {
                return;
            }
            LicenseCode = string.IsNullOrWhiteSpace(code) ? null : code.Trim();
        }

        /// <summary>Writes the licence code to the XML file, creating its folder.</summary>
        public void Save()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(_licenseFilePath));
            Directory.CreateDirectory(folder);
            new XDocument(new XElement("License", new XElement("LicenseCode", LicenseCode ?? ""))).Save(_licenseFilePath);
        }

        /// <summary>
        /// A code for this machine, the same on every run: a hash of the machine name and, when
        /// present, /etc/machine-id, as five groups of five base-32 characters.
        /// </summary>
        public string GetLocalMachineCodeAsString()
        {
            string source = Environment.MachineName;
            try
            {
                if (File.Exists("/etc/machine-id")) source += "|" + File.ReadAllText("/etc/machine-id").Trim();
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }

            byte[] hash;
            using (var sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
            }

            const string alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var code = new StringBuilder();
            for (int i = 0; i < 25; i++)
            {
                if (i > 0 && i % 5 == 0) code.Append('-');
                code.Append(alphabet[hash[i] % 32]);
            }
            return code.ToString();
        }
    }
}
