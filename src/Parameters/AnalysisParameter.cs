/*
 * Hidden item-access parameter for AnalysisGoo values in the LORVILOR "Analysis" subcategory.
 * Unlike AnalysisInputParameter it adds no post-collection conversion and leaves casting to the
 * GH_Param base class.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using pelrora.Properties;
using System;

namespace pelrora.Parameters
{
    public class AnalysisParameter : GH_Param<AnalysisGoo>
    {
        public AnalysisParameter()
            : base("Analysis", "A", "Analysis for a LORVILOR model.", "LORVILOR", "Analysis", GH_ParamAccess.item)
        {
        }

        /// <summary>
        /// Grasshopper stores this Guid in saved documents, so changing it disconnects existing
        /// files from this parameter.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("357a4902-8914-4b7e-9215-6942a2e3a341"); }
        }

        protected override System.Drawing.Bitmap Icon => Resources.analysis;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override AnalysisGoo InstantiateT()
        {
            return new AnalysisGoo();
        }
    }
}
