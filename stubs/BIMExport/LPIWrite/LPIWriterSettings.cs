// Replacement of LORVILOR's BIMExport library (small working replacement): settings of the LPI script writer.
using System.IO;
using BIMExport.Common;

namespace BIMExport.LPIWrite
{
    public class LPIWriterSettings
    {
        public const uint DEFAULT_ENCRYPTION_MAGIC_NUMBER = 0xE6E4CB9A;

        // The script starts a new database at modelFilePath (else it adds to the open model).
        public bool createNewDatabase { get; set; }
        // With createNewDatabase: fail when modelFilePath exists already.
        public bool checkIfDatabaseExistsAlready { get; set; }
        public string modelFilePath { get; set; }
        // Analyses/loadcases of the same name are replaced (else kept and added to).
        public bool overwriteExistingAnalyses { get; set; }
        public bool overwriteExistingLoadcases { get; set; }
        // writeLPIToFile encodes the file (.elvb): the magic number, then the text XOR-ed with its bytes.
        public bool encryptOutput { get; set; }
        public uint encryptionMagicNumber { get; set; } = DEFAULT_ENCRYPTION_MAGIC_NUMBER;

        // A script that creates a new model file.
        public static LPIWriterSettings getDefaultNewModelSettings(string modelFilePath)
        {
            return new LPIWriterSettings
            {
                createNewDatabase = true,
                modelFilePath = modelFilePath,
                overwriteExistingAnalyses = true,
                overwriteExistingLoadcases = true
            };
        }

        // A script for the user to run: it creates the model <modelName>.mdl, unless that exists.
        public static LPIWriterSettings getDefaultOnlyLvbSettings(string modelName)
        {
            return new LPIWriterSettings
            {
                createNewDatabase = true,
                checkIfDatabaseExistsAlready = true,
                modelFilePath = modelName == null ? null : modelName + ".mdl",
                overwriteExistingAnalyses = true,
                overwriteExistingLoadcases = true
            };
        }

        // A script run in the linked, open model.
        public static LPIWriterSettings getDefaultLiveLinkSettings()
        {
            return new LPIWriterSettings();
        }

        public static LPIWriterSettings fromExportSettings(ExportSettings s)
        {
            bool model = s.mode == ExportSettings.ExportMode.CreateModel;
            LPIWriterSettings settings = model ? getDefaultNewModelSettings(s.filepath) : getDefaultOnlyLvbSettings(Path.ChangeExtension(s.filepath, null));
            settings.encryptOutput = model;
            return settings;
        }
    }

    public static class AttributeNames
    {
        // Name of the Point mesh, Joint and Joint material attributes the writer assigns to rigid links.
        public static string rigidLinkMeshAttributeName()
        {
            return "GH_RigidLink";
        }
    }
}
