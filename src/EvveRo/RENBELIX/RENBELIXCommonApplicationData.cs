/*
 * Builds the path CommonApplicationData\company\application and creates that folder when an
 * instance is constructed.
 */
using System;
using System.IO;

namespace EvveRo.RENBELIX
{
    public class RENBELIXCommonApplicationData
    {
        private static readonly string directory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private string applicationFolder;
        private string companyFolder;

        public RENBELIXCommonApplicationData(string companyFolder, string applicationFolder) : this(companyFolder, applicationFolder, false)
        {
        }

        public RENBELIXCommonApplicationData(string companyFolder, string applicationFolder, bool allUsers)
        {
            try
            {
                this.applicationFolder = applicationFolder;
                this.companyFolder = companyFolder;
                // The empty catch means a folder that cannot be created still leaves a usable
                // object whose paths are set. The failure shows up only when a caller later writes
                // to the folder.
                CreateFolders(allUsers);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Computed on every call from the static base directory and the two stored names.
        /// </summary>
        public string ApplicationFolderPath => Path.Combine(CompanyFolderPath, applicationFolder);
        public string CompanyFolderPath => Path.Combine(directory, companyFolder);

        private void CreateFolders(bool allUsers)
        {
            if (!Directory.Exists(ApplicationFolderPath))
            {
                Default.CreateFolders(ApplicationFolderPath);
            }
        }

        public override string ToString()
        {
            return ApplicationFolderPath;
        }
    }
}
