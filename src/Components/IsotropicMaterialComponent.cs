/*
 * Collects the three required numeric properties of an isotropic material, plus an optional
 * thermal expansion coefficient and an optional name. It checks that none of the numbers is
 * negative and wraps the result as a material for downstream components. All checks run before any
 * return, so each failing value gets its own error message in one solve. The material is built
 * only when no check failed.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using System;
using System.Drawing;

namespace pelrora.Components
{
    public class IsotropicMaterialComponent : LorvilorComponent
    {
        #region Constants

        public static readonly string COMPONENT_LONG_NAME = "Isotropic material";

        #endregion

        public IsotropicMaterialComponent() : base(
            COMPONENT_LONG_NAME, "IsoMat", "Define an isometric material compatible with LORVILOR components.", "LORVILOR", "2.Attributes")
        {
        }

        #region Component methods

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override Bitmap Icon => Resources.isotropic_material;

        public override Guid ComponentGuid => new Guid("{473e3c9d-c5b9-43d8-b4fa-a7637dc1f2da}");

        public override string pdfDestinationName => "nd_isotropic_material";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Material name", GH_ParamAccess.item);
            pManager.AddNumberParameter("Young's modulus", "E", "Young's modulus", GH_ParamAccess.item);
            pManager.AddNumberParameter("Poisson", "ν", "Poisson ratio", GH_ParamAccess.item);
            pManager.AddNumberParameter("Density", "ρ", "Density", GH_ParamAccess.item);
            pManager.AddNumberParameter("Thermal", "t", "Thermal expansion coefficient (optional)", GH_ParamAccess.item);

            pManager[0].Optional = true;
            // Name and thermal expansion are optional; when not connected they keep the initial
            // values set in SolveInstance, so thermal expansion defaults to 0.
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MaterialParameter(), "Material", "Mat", "Defines a LORVILOR material.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double matYoungsMod = 0.0, poissonRatio = 0.0, materialDensity = 0.0, thermalExpansionCoefficient = 0.0;
            var materialName = "";
            var errorsFound = false;

            // The check fires only on supplied text that is empty or whitespace; an unconnected
            // name keeps its initial value and is passed on as it is.
            if (DA.GetData(0, ref materialName) && string.IsNullOrWhiteSpace(materialName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Name cannot be empty.");
                errorsFound = true;
            }

            // A missing Young's modulus, Poisson ratio or density ends the solve with no output
            // and no message of its own.
            if (!DA.GetData(1, ref matYoungsMod))
                return;
            if (!DA.GetData(2, ref poissonRatio))
                return;
            if (!DA.GetData(3, ref materialDensity))
                return;
            // The input is optional, so the result is ignored and an unconnected input leaves the
            // value at 0.0.
            DA.GetData(4, ref thermalExpansionCoefficient);

            // Each check rejects only values below zero; a value of exactly 0 passes, so for
            // example E = 0 or ρ = 0 reaches the material constructor.
            if (matYoungsMod < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Young's modulus must be a positive number.");
                errorsFound = true;
            }

            if (poissonRatio < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Poisson's ratio must be a positive number.");
                errorsFound = true;
            }

            if (materialDensity < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Density must be a positive number.");
                errorsFound = true;
            }

            if (thermalExpansionCoefficient < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Thermal expansion coefficient must be a positive number.");
                errorsFound = true;
            }

            // Returning here skips the output entirely, so downstream components receive no
            // material rather than a partial one.
            if (errorsFound)
                return;

            var isoMaterial = new MaterialGoo(
                new LPIIsotropicMaterial(
                    materialName,
                    matYoungsMod,
                    poissonRatio,
                    materialDensity,
                    thermalExpansionCoefficient));
            DA.SetData(0, isoMaterial);
        }

        #endregion
    }
}
