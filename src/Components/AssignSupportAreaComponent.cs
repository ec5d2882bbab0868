/*
 * Builds an area-support assignment from a list of Breps, one support and an optional analysis or
 * loadcase target, and emits it as a single AssignSupportAreaGoo. SolveInstance records which
 * optional inputs delivered data, and Utils.parseSupportAssignmentTarget turns them into a target
 * kind and name. The current geometry, support and target are then compared with the previous
 * solve's values held in the m_last* fields. A timestamp is refreshed only when the comparison
 * reports a change. The fields are overwritten only after the output is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using pelrora.Parameters;
using pelrora.Goos;
using pelrora.Properties;
using pelrora.DataModels;

namespace pelrora.Components
{
    public class AssignSupportAreaComponent : LorvilorComponent
    {
        /// <summary>
        /// Previous solve's support, target kind, target name and geometry checksums. They are
        /// compared against the current inputs, then replaced at the end of the solve.
        /// </summary>
        private SupportGoo m_lastSupport = null;
        private SupportAssignmentTarget m_lastAssignmentTarget;
        private string m_lastAssignmentTargetName;
        private HashSet<uint> m_lastGeometryCRCs = new HashSet<uint>();
        /// <summary>
        /// Ticks of the last solve with changed inputs. It is -1 until a change is first reported.
        /// </summary>
        private long m_lastModified = -1;

        public static readonly string COMPONENT_LONG_NAME = "Assign area support";

        // Messages displayed in the Grasshopper UI ribbon
        public AssignSupportAreaComponent() : base(COMPONENT_LONG_NAME, "AssignAreaSupp", "Assign an area support to a surface member.", "LORVILOR", "3.Assignments") { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override Bitmap Icon => Resources.assign_area_support;

        /// <summary>
        /// Grasshopper restores saved instances by this GUID, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("74aeb8ec-3e6f-4da4-b320-77f1969f3703");

        public override string pdfDestinationName => "nd_assign_support";

        // Input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep", "B", "Brep to assign the load to. ", GH_ParamAccess.list);

            string supportParameterDescription = ComponentTooltips.buildInputParameterTooltipDescription("Support to assign.", false, SupportComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new SupportParameter(), "Support", "Sup", supportParameterDescription, GH_ParamAccess.item);

            string analysisDescription = ComponentTooltips.buildInputParameterTooltipDescription("Optional analysis for the assignment. If left empty, the base analysis will be assumed. If a loadcase is specified, this parameter will be ignored.", false, "Plain text (e.g. Panel)", AnalysisComponent.COMPONENT_LONG_NAME);
            pManager.AddTextParameter("Analysis", "An", analysisDescription, GH_ParamAccess.item);

            string loadcaseParameterDescription = ComponentTooltips.buildInputParameterTooltipDescription("Optional loadcase for the assignment. If left empty, the analysis parameter will take precedence.", false, "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new LoadcaseInputParameter(), "Loadcase", "Lc", loadcaseParameterDescription, GH_ParamAccess.item);

            // analysis and loadcase are optional
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }


        // Output parameters
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AssignSupportAreaParameter());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Brep> geometry = new List<Brep>();
            SupportGoo support = null;
            string analysisInput = null;
            IGH_Goo loadcaseInput = null;
            // Breps and support are required, and a missing one ends the solve with no output.
            if (!DA.GetDataList(0, geometry)) return;
            if (!DA.GetData(1, ref support)) return;
            // The flags record whether each optional input delivered data. They are passed to the
            // parser alongside the raw values.
            bool analysisNameSpecified = DA.GetData(2, ref analysisInput);
            bool loadCaseSpecified = DA.GetData(3, ref loadcaseInput);

            // The parser receives this component, both flags and both raw inputs, and outputs a
            // target kind and name. When it returns false the solve stops without output.
            if (!Utils.parseSupportAssignmentTarget(this, loadCaseSpecified, analysisNameSpecified, loadcaseInput, analysisInput, out var assignmentTarget, out var assignmentTargetName)) return;

            // Geometry, support, target name and target kind are each handed over together with
            // their previous values.
            if (Utils.assignmentInputsWereModified(m_lastGeometryCRCs, geometry, m_lastSupport, support, m_lastAssignmentTargetName, assignmentTargetName, m_lastAssignmentTarget, assignmentTarget))
            {
                m_lastModified = DateTime.Now.Ticks;
            }

            // The goo carries InstanceGuid and the timestamp, which stays equal across solves with
            // unchanged inputs.
            AssignSupportAreaGoo assignSupportArea = new AssignSupportAreaGoo(geometry, support.Value, assignmentTarget, assignmentTargetName, InstanceGuid, m_lastModified);
            DA.SetData(0, assignSupportArea);

            // Updating state only after the comparison and output keeps the next solve comparing
            // against this one.
            m_lastGeometryCRCs = Utils.getGeometryCRCs(geometry);
            m_lastSupport = support;
            m_lastAssignmentTarget = assignmentTarget;
            m_lastAssignmentTargetName = assignmentTargetName;
        }
    }
}
