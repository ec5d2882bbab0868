/*
 * Assigns one support to a list of Breps for an optional analysis and outputs the assignment as
 * one item. The Brep and support inputs are required, and the solve returns without output when
 * either is missing. An analysis name that is supplied is cut to its first line and must not be
 * blank or start with a digit. When no analysis name is supplied, it stays null and is passed on
 * as null. The component caches the Brep checksums, support and analysis from the last successful
 * solve, and renews its ticks stamp only when Utils reports a change.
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
    public class AssignSupportAreaComponent_OBSOLETE2100 : GH_Component
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign area support";
        private SupportGoo m_lastSupport = null;
        private string m_lastAnalysis = null;
        private HashSet<uint> m_lastGeometryCRCs = new HashSet<uint>();
        /// <summary>
        /// The stamp stays -1 until a solve finds changed inputs. An unchanged solve passes on the
        /// stamp from the previous solve.
        /// </summary>
        private long m_lastModified = -1;

        public AssignSupportAreaComponent_OBSOLETE2100() : base(COMPONENT_LONG_NAME, "AssignAreaSupp", "Assign an area support to a surface member.", "LORVILOR", "3.Assignments") { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Properties.Resources.assign_area_support;
        public override Guid ComponentGuid => new Guid("0a6e6a06-7d64-454a-b463-7db7332ead23");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep to assign the load to. ", GH_ParamAccess.list);

            string supportTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Support to assign.", false, SupportComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new SupportParameter(), "Support", "Sup", supportTooltip, GH_ParamAccess.item);

            pManager.AddTextParameter("Analysis", "An", "Optional analysis for the assignment. If left empty, the base analysis will be assumed.", GH_ParamAccess.item);
            pManager[2].Optional = true;

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AssignSupportAreaParameter());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var breps = new List<Brep>();
            SupportGoo support_goo = null;
            string analysis_in = null;

            // Get inputs
            if (!DA.GetDataList(0, breps))
                return;
            if (!DA.GetData(1, ref support_goo))
                return;

            if (DA.GetData(2, ref analysis_in))
            {
                // The split always runs, so any CRLF, CR or LF ends the name. For example,
                // "Stage2\nOld" becomes "Stage2".
                analysis_in = analysis_in.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None).First();

                // The blank check comes first so that First() never runs on an empty string. For
                // example, "2ndPhase" is rejected.
                if (string.IsNullOrWhiteSpace(analysis_in) || char.IsDigit(analysis_in.First()))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Analysis name cannot be an empty string or start with a number.");
                    return;
                }
            }

            // The Breps are compared directly against the cached checksums, without wrapping.
            if (Utils.assignmentInputsWereModified(m_lastGeometryCRCs, breps, m_lastSupport, support_goo, m_lastAnalysis, analysis_in)) {
                m_lastModified = DateTime.Now.Ticks;
            }

            // Assign
            DA.SetData(0, new AssignSupportAreaGoo(breps, support_goo.Value, SupportAssignmentTarget.Analysis, analysis_in, InstanceGuid, m_lastModified));

            // update cached inputs
            m_lastGeometryCRCs = Utils.getGeometryCRCs(breps);
            // The cached values change only after the output is set, so a failed solve leaves the
            // cache from the last good one.
            m_lastSupport = support_goo;
            m_lastAnalysis = analysis_in;
        }
    }
}
