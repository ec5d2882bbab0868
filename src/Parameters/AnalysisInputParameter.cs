/*
 * Parameter that takes any goo and rewrites its own collected data in place once Grasshopper has
 * gathered it. AnalysisGoo and GH_String items pass through unchanged. Every other non-null item
 * is cast to AnalysisGoo, and any item that fails the cast becomes null and raises an error on the
 * parameter.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using pelrora.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace pelrora.Parameters
{
    public class AnalysisInputParameter : GH_Param<IGH_Goo>
    {
        public static readonly string PARAMETER_LONG_NAME = "Analysis";

        public AnalysisInputParameter()
            : base(PARAMETER_LONG_NAME, "An", "Analysis for a LORVILOR model.", "LORVILOR", "Model", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("9b788729-1c37-4b51-8544-b76c90d75898"); }
        }

        protected override Bitmap Icon => Resources.analysis;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// A general GH_ObjectWrapper is the blank instance because the parameter's type is IGH_Goo
        /// rather than AnalysisGoo.
        /// </summary>
        protected override IGH_Goo InstantiateT()
        {
            return new GH_ObjectWrapper();
        }

        protected override void OnVolatileDataCollected()
        {
            for (int i = 0; i < m_data.PathCount; i++)
            {
                List<IGH_Goo> branch = m_data.Branches[i];
                for (int j = 0; j < branch.Count; j++)
                {
                    IGH_Goo goo = branch[j];

                    if (goo == null)
                        continue;

                    if (goo is AnalysisGoo)
                        continue;

                    // Text is left as GH_String instead of being cast, so string inputs reach the
                    // consuming component as text.
                    if (goo is GH_String)
                        continue;

                    if (goo.CastTo(out AnalysisGoo gooAnalysis))
                    {
                        branch[j] = gooAnalysis;
                        continue;
                    }

                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from type " + goo.TypeName + " to " + PARAMETER_LONG_NAME + ".");
                    // Nulling the item instead of removing it keeps the branch length and the
                    // loop's indices unchanged.
                    branch[j] = null;
                }
            }
        }
    }
}
