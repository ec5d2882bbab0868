/*
 * Assigns one support to a list of curves for an optional analysis and outputs the assignment as
 * one item. The curve and support inputs are required, and the solve returns without output when
 * either is missing. An analysis name that is supplied is cut to its first line and must not be
 * blank or start with a digit. When no analysis name is supplied, it stays null and is passed on
 * as null. The component keeps the curve checksums, support and analysis from its last successful
 * solve, and refreshes its ticks stamp only when Utils reports that they changed.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Common;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace pelrora.Components
{
    public class AssignSupportLineComponent_OBSOLETE2100 : GH_Component
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign line support";
        private SupportGoo m_lastSupport = null;
        private string m_lastAnalysis = null;
        private HashSet<uint> m_lastGeometryCRCs = new HashSet<uint>();
        /// <summary>
        /// The stamp stays -1 until a solve finds changed inputs. Repeated solves with the same
        /// inputs keep the same stamp.
        /// </summary>
        private long m_lastModified = -1;

        public AssignSupportLineComponent_OBSOLETE2100() : base(COMPONENT_LONG_NAME, "AssignLnSupp", "Assign a line support to a line member or surface member edge.", "LORVILOR", "3.Assignments") { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override Bitmap Icon => Properties.Resources.assign_line_support;
        public override Guid ComponentGuid => new Guid("9509bfa2-f3a2-4bd0-9469-df793015790f");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "Crv", "Curves to assign the load to.", GH_ParamAccess.list);

            string supportTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Support to assign.", false, SupportComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new SupportParameter(), "Support", "Sup", supportTooltip, GH_ParamAccess.item);

            pManager.AddTextParameter("Analysis", "An", "Optional analysis for the assignment. If left empty, the base analysis will be assumed.", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AssignSupportLineParameter());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var crvs = new List<Curve>();
            SupportGoo support_goo = null;
            string analysis_in = null;

            // Get inputs
            if (!DA.GetDataList(0, crvs))
                return;
            if (!DA.GetData(1, ref support_goo))
                return;

            if (DA.GetData(2, ref analysis_in))
            {
                // Every CR, LF or CRLF splits the name and only the first part is kept. For
                // example, "Erection\r\nTemp" becomes "Erection".
                analysis_in = analysis_in.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None).First();

                // Short-circuiting keeps First() from running on an empty string. Names such as
                // "1Stage" are rejected, while "Stage1" passes.
                if (string.IsNullOrWhiteSpace(analysis_in) || char.IsDigit(analysis_in.First()))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot be an empty string or start with a number.");
                    return;
                }
            }

            // The curves go straight into the change check. Any one of the geometry, the support
            // or the analysis name differing from the cache renews the stamp.
            if (Utils.assignmentInputsWereModified(m_lastGeometryCRCs, crvs, m_lastSupport, support_goo, m_lastAnalysis, analysis_in)) {
                m_lastModified = DateTime.Now.Ticks;
            }

            // Assign
            DA.SetData(0, new AssignSupportLineGoo(crvs, support_goo.Value, SupportAssignmentTarget.Analysis, analysis_in, InstanceGuid, m_lastModified));
            
            // update cached inputs
            m_lastGeometryCRCs = Utils.getGeometryCRCs(crvs);
            // The cache is written only after the output, so an early return leaves it as it was
            // after the last good solve.
            m_lastSupport = support_goo;
            m_lastAnalysis = analysis_in;
        }
    }
}
