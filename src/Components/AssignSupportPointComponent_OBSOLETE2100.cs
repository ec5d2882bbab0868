/*
 * Assigns one support to a list of points for an optional analysis and outputs the assignment as
 * one item. The point and support inputs are required, and the solve returns without output when
 * either is missing. An analysis name that is supplied is cut to its first line and must not be
 * blank or start with a digit. When no analysis name is supplied, it stays null and is passed on
 * as null. The points are wrapped as Point geometry for the checksum comparison against the last
 * successful solve, and the ticks stamp is renewed only when Utils reports a change.
 */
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
    public class AssignSupportPointComponent_OBSOLETE2100 : GH_Component
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign point support";
        private SupportGoo m_lastSupport = null;
        private string m_lastAnalysis = null;
        private HashSet<uint> m_lastGeometryCRCs = new HashSet<uint>();
        /// <summary>
        /// The stamp stays -1 until a solve finds changed inputs, so identical inputs keep the
        /// stamp of the previous solve.
        /// </summary>
        private long m_lastModified = -1;

        public AssignSupportPointComponent_OBSOLETE2100() : base(COMPONENT_LONG_NAME, "AssignPtSupp", "Assign a point support to a line member end node.", "LORVILOR", "3.Assignments") { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override Bitmap Icon => Properties.Resources.assign_point_support;
        public override Guid ComponentGuid => new Guid("ccfa1704-4475-43d6-8d21-9c3819dab2ca");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point", "Pt", "Points to assign the support to.  Only actual member nodes are allowed, eg line member endpoints.", GH_ParamAccess.list);

            string supportTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Support to assign.", false, SupportComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new SupportParameter(), "Support", "Sup", supportTooltip, GH_ParamAccess.item);

            pManager.AddTextParameter("Analysis", "An", "Optional analysis for the assignment. If left empty, the base analysis will be assumed.", GH_ParamAccess.item);
            pManager[2].Optional = true;

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AssignSupportPointParameter());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var pointList = new List<Point3d>();
            SupportGoo support_goo = null;
            string analysis_in = null;

            // Get inputs
            if (!DA.GetDataList(0, pointList))
                return;
            if (!DA.GetData(1, ref support_goo))
                return;

            if (DA.GetData(2, ref analysis_in))
            {
                // The split runs unconditionally, so "Base\nX" becomes "Base" whatever the newline
                // style.
                analysis_in = analysis_in.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None).First();

                // The blank check comes before First(), so an empty name never reaches it. For
                // example, "9A" is rejected and "A9" passes.
                if (string.IsNullOrWhiteSpace(analysis_in) || char.IsDigit(analysis_in.First()))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot be an empty string or start with a number.");
                    return;
                }
            }

            // The wrapped list is used only for the checksums. The output still receives the
            // original Point3d list.
            var plist = pointList.Select(p => new Rhino.Geometry.Point(p)).ToList();
            if (Utils.assignmentInputsWereModified(m_lastGeometryCRCs, plist, m_lastSupport, support_goo, m_lastAnalysis, analysis_in)) {
                m_lastModified = DateTime.Now.Ticks;
            }

            // Assign
            DA.SetData(0, new AssignSupportPointGoo(pointList, support_goo.Value, SupportAssignmentTarget.Analysis, analysis_in, InstanceGuid, m_lastModified));
            // The cache is updated after a successful output only, so a rejected analysis name
            // leaves it as it was for the next comparison.
            m_lastGeometryCRCs = Utils.getGeometryCRCs(plist);
            m_lastSupport = support_goo;
            m_lastAnalysis = analysis_in;
        }

    }
}
