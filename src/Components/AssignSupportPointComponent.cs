/*
 * Grasshopper component that assigns one support to a list of points, scoped to an analysis or to
 * a loadcase. Points and support are required, and a missing one ends the solve. The analysis and
 * loadcase inputs are optional. Their presence flags and raw values go to
 * Utils.parseSupportAssignmentTarget, which yields the target kind and name or ends the solve. The
 * previous solve's checksums, support, target kind and target name are kept in fields. They decide
 * whether the modification timestamp is refreshed and are replaced only after the output goo is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino;

using pelrora.Common;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;


namespace pelrora.Components
{
    public class AssignSupportPointComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign point support";

        /// <summary>
        /// Snapshot of the previous solve's inputs. m_lastModified is -1 until a change is first
        /// detected and then holds DateTime ticks.
        /// </summary>
        private SupportGoo m_lastSupport;
        private SupportAssignmentTarget m_lastAssignmentTarget;
        private string m_lastAssignmentTargetName;
        private HashSet<uint> m_lastGeometryCRCs = new HashSet<uint>();
        private long m_lastModified = -1;

        public AssignSupportPointComponent()
            : base(
                  COMPONENT_LONG_NAME, "AssignPtSupp",
                  "Assign a point support to a point in the model.",
                  "LORVILOR", "3.Assignments"
            )
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.assign_point_support; }
        }
        public override Guid ComponentGuid { get { return new Guid("eaf36844-865c-4d7f-87c6-11f859f3ad50"); } }

        public override string pdfDestinationName { get { return "nd_assign_support"; } }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter(
                "Point", "Pt",
                "Points to assign the support to.  Only actual member nodes are allowed, eg line member endpoints.",
                GH_ParamAccess.list);  // 0

            var supportTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Support to assign.", false, new string[] { SupportComponent.COMPONENT_LONG_NAME });
            pManager.AddParameter(
                new SupportParameter(), "Support", "Sup", supportTooltip, GH_ParamAccess.item);  // 1
            
            var analysisTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Optional analysis for the assignment. If left empty, the base analysis will be assumed. If a loadcase is specified, this parameter will be ignored.",
                false,
                new string[] { "Plain text (e.g. Panel)", AnalysisComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddTextParameter("Analysis", "An", analysisTooltip, GH_ParamAccess.item);
            
            var loadcaseTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Optional loadcase for the assignment. If left empty, the analysis parameter will take precedence.",
                false,
                new string[] { "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME }
            );
            pManager.AddParameter(new LoadcaseInputParameter(), "Loadcase", "Lc", loadcaseTooltip, GH_ParamAccess.item);

            // Only the analysis and loadcase inputs are optional, so SolveInstance treats an empty
            // one as normal rather than stopping.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AssignSupportPointParameter());  // 0
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> pts = new List<Point3d>();
            SupportGoo support = null;
            string analysis = null;

            // The loadcase is read as untyped goo, leaving its interpretation to the parsing
            // helper together with the analysis text.
            IGH_Goo lcArg = null;

            if (!DA.GetDataList(0, pts)) return;
            if (!DA.GetData(1, ref support)) return;
            // Unlike inputs 0 and 1, a false return here does not end the solve. The flags only
            // record which optional inputs were supplied.
            bool isAnalysis = DA.GetData(2, ref analysis);
            bool isLoadcase = DA.GetData(3, ref lcArg);

            SupportAssignmentTarget assignmentTarget;
            string assignmentTargetName;

            // When parsing fails the solve ends with no output. Otherwise both out values are set
            // for the comparison and the goo below.
            if (!Utils.parseSupportAssignmentTarget(this, isLoadcase, isAnalysis, lcArg, analysis,
                out assignmentTarget, out assignmentTargetName)) return;

            // Point3d is a struct, so each point is wrapped in a Rhino Point geometry object for
            // the checksum and comparison helpers. The output goo still receives the raw Point3d
            // list.
            var pointsWrapped = pts.Select(p => new Point(p)).ToList();

            // Target kind and target name are both passed to the comparison, alongside the wrapped
            // points and the support.
            if (Utils.assignmentInputsWereModified(m_lastGeometryCRCs, pointsWrapped, m_lastSupport, support,
                m_lastAssignmentTargetName, assignmentTargetName,
                m_lastAssignmentTarget, assignmentTarget))
            {
                m_lastModified = DateTime.Now.Ticks;
            }

            DA.SetData(0, new AssignSupportPointGoo(pts, support.Value, assignmentTarget,
                assignmentTargetName, InstanceGuid, m_lastModified)
            );

            // Checksums are taken from the wrapped points after output is set, becoming the
            // reference for the next solve.
            m_lastGeometryCRCs = Utils.getGeometryCRCs(pointsWrapped);
            m_lastSupport = support;
            m_lastAssignmentTarget = assignmentTarget;
            m_lastAssignmentTargetName = assignmentTargetName;
        }
    }
}
