/*
 * Assigns one area load to a list of Breps under a loadcase scope, and outputs the assignment with
 * this component's instance GUID and a modification timestamp. The loadcase input can be a
 * loadcase object, plain text or an assignment scope object, and each is turned into an
 * LPILoadcaseAssignmentScope. Utils compares geometry CRCs, the load and the scope with those from
 * the last solve, and the timestamp advances only when they differ.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Goos;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.Components
{
    public class AssignLoadAreaComponent : LorvilorComponent
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign area load";

        // Last inputs for processing modified flag
        private HashSet<uint> m_lastGeometryCRCs = new HashSet<uint>();
        /// <summary>
        /// The load from the previous solve, compared with the new one to decide whether the
        /// timestamp should change.
        /// </summary>
        private LoadGoo m_lastLoad;
        private LPILoadcaseAssignmentScope m_lastLoadcaseScope;
        /// <summary>
        /// -1 until a modification is first detected; after that, it keeps the ticks of the last
        /// detected change.
        /// </summary>
        private long m_lastModified = -1;

        public AssignLoadAreaComponent() : base(
            COMPONENT_LONG_NAME, 
            "AssignAreaLoad", 
            "Assign an area load to a surface member.", 
            "LORVILOR",
            "3.Assignments")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.assign_area_load;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("1c739372-990f-4d2e-a3e6-63c0b7bd4400"); }
        }

        public override string pdfDestinationName => "nd_assign_load";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // List access lets one load and scope apply to many Breps in a single assignment.
            pManager.AddBrepParameter("Brep", "B", "Brep to assign the area load to.", GH_ParamAccess.list);
            string loadTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Area load to assign (any specified moments will be ignored).", false, LoadComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new Parameters.LoadParameter(), "Load", "L", loadTooltip, GH_ParamAccess.item);
            string loadcaseScopeTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Loadcase for the assignment.",
                false,
                "Plain text (e.g. Panel)",
                LoadcaseComponent.COMPONENT_LONG_NAME,
                LoadcaseAssignmentScopeComponent.COMPONENT_LONG_NAME);
            // This parameter accepts several input kinds. SolveInstance branches on the goo type
            // it actually receives.
            pManager.AddParameter(new Parameters.LoadcaseAssignmentParameter(), "Loadcase", "LC", loadcaseScopeTooltip, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Parameters.AssignLoadAreaParameter());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Brep> inBreps = new List<Brep>();
            LoadGoo load = null;
            IGH_Goo loadcaseScope = null;

            if (!DA.GetDataList(0, inBreps))
            {
                return;
            }

            if (!DA.GetData(1, ref load))
            {
                return;
            }

            if (!DA.GetData(2, ref loadcaseScope))
            {
                return;
            }

            // It is assigned in each branch below that continues; the final else returns, so it is
            // always set before use.
            LPILoadcaseAssignmentScope lps;

            // Loadcase object passed in
            if (loadcaseScope is LoadcaseGoo lg)
            {
                if (lg == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Specified loadcase is invalid.");
                    return;
                }

                // Get the loadcase name
                lps = new LPILoadcaseAssignmentScopeSpecific(lg.Value.name);
            }
            // Use plain text for loadcase name
            else if (loadcaseScope is GH_String ghStr)
            {
                // Check if the loadcase is multi-line. We only take the first entry
                string firstGhStrValue = ghStr.Value;
                // Only the first line is kept; for example, on Windows "Wind\r\nSnow" becomes
                // "Wind". The split accepts all three newline forms, so mixed line endings still
                // cut at the first break.
                if (ghStr.Value.Contains(Environment.NewLine))
                {
                    firstGhStrValue = ghStr.Value.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0];
                }

                // Check the name of the input loadcase string
                if (string.IsNullOrWhiteSpace(firstGhStrValue) || char.IsNumber(firstGhStrValue.First()))
                {
                    // For example, "1A" fails because '1' is numeric. The check applies only to
                    // the first line of text.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase name cannot be an empty string or start with a number.");
                    return;
                }

                // Specific loadcase scope
                lps = new LPILoadcaseAssignmentScopeSpecific(firstGhStrValue);
            }
            // Loadcase scope validation has already verified the input so this user input will either be a specific loadcase, or a reference to another assignment
            else if (loadcaseScope is LoadcaseAssignmentScopeGoo las)
            {
                // The scope object is used as supplied, without the name checks applied to plain
                // text.
                lps = las.Value;
            }
            else
            {
                // This should not be hit. The specified parameter check should have caught this earlier
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase input could not be converted. Please contant LORVILOR support.");
                return;
            }

            // Check if the inputs were modified
            if (Utils.assignmentInputsWereModified(m_lastGeometryCRCs, inBreps, m_lastLoad, load, m_lastLoadcaseScope, lps))
            {
                // The timestamp changes only when geometry, load or scope differ from the last
                // solve, so unchanged re-solves keep the previous timestamp.
                m_lastModified = DateTime.Now.Ticks;
            }

            // Output
            DA.SetData(0, new AssignLoadAreaGoo(inBreps, load.Value, lps, InstanceGuid, m_lastModified));

            // Store
            m_lastGeometryCRCs = Utils.getGeometryCRCs(inBreps);
            // The stored load and scope are updated only after the output is set, so they always
            // reflect the last successful solve.
            m_lastLoad = load;
            m_lastLoadcaseScope = lps;
        }
    }
}
