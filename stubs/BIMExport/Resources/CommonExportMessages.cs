// Replacement of LORVILOR's BIMExport library (small working replacement): export message texts.
namespace BIMExport.Resources
{
    public static class CommonExportMessages
    {
        public static string RigidLinksDoNotHaveUniquePrimaryPoints => "Rigid links could not be arranged so that each has its own primary point. Check for points joined by more than one rigid link.";
        public static string CantCalculateRigidLinkMaterialProperties => "Rigid link material properties cannot be calculated: no member of the model has a material assigned.";
    }
}
