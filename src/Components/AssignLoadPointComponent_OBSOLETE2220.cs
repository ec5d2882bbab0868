/*
 * Assigns one load to a list of points under a single loadcase and outputs the assignment as one
 * item. The load and loadcase inputs are required, and each SolveInstance returns without output
 * when any of them is missing. The loadcase name is cut to its first line and must not be blank or
 * start with a digit. The component caches the point checksums, load and loadcase from the last
 * successful solve. It renews its modification stamp only when Utils reports that these inputs
 * changed, so unchanged inputs pass on the previous stamp.
 */
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using pelrora.Common;
using pelrora.Goos;
using pelrora.Parameters;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace pelrora.Components
{
    public class AssignLoadPointComponent_OBSOLETE2220 : GH_Component
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign point load";
        private LoadGoo m_lastLoad = null;
        private string m_lastLoadcase = null;
        private HashSet<uint> m_lastGeometryCRCs = new HashSet<uint>();
        /// <summary>
        /// The stamp stays -1 until a solve finds changed inputs, and then it holds the DateTime
        /// ticks of that solve.
        /// </summary>
        private long m_lastModified = -1;

        public AssignLoadPointComponent_OBSOLETE2220() : base(COMPONENT_LONG_NAME, "AssignPtLoad", "Assign a point load to a line member end node.", "LORVILOR", "3.Assignments") { }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override Bitmap Icon => Properties.Resources.assign_point_load;
        public override Guid ComponentGuid => new Guid("685d63dd-921a-4150-8ee6-6f2c2ed898f2");
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point", "Pt", "Points to assign the load to. Only actual member nodes are allowed, eg line member endpoints.", GH_ParamAccess.list);
            string loadTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Load to assign.", false, LoadComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new LoadParameter(), "Load", "L", loadTooltip, GH_ParamAccess.item);
            string loadCaseTooltip = ComponentTooltips.buildInputParameterTooltipDescription("Loadcase for the assignment.", false, "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME);
            pManager.AddTextParameter("Loadcase", "LC", loadCaseTooltip, GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AssignLoadPointParameter());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var pointList = new List<Point3d>();
            LoadGoo loadInput = null;
            var loadcaseInput = "";

            if (!DA.GetDataList(0, pointList))
                return;
            if (!DA.GetData(1, ref loadInput))
                return;
            if (!DA.GetData(2, ref loadcaseInput))
                return;
            // The text is cut only when it contains the platform newline. For example,
            // "Roof\r\nSnow" becomes "Roof".
            if (loadcaseInput.Contains(Environment.NewLine))
            {
                loadcaseInput = loadcaseInput.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).First();
            }
            // IsNullOrWhiteSpace runs first so that First() is never called on an empty string.
            // For example, "3rdFloor" is rejected and "Floor3" is accepted.
            if (string.IsNullOrWhiteSpace(loadcaseInput) || char.IsDigit(loadcaseInput.First()))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase name cannot be an empty string or start with a number.");
                return;
            }
            LPILoadcaseAssignmentScope loadcaseAssignmentScope = new LPILoadcaseAssignmentScopeSpecific(loadcaseInput);

            // The points are wrapped as Point geometry so that they can be checksummed and
            // compared like the other geometry assignments.
            var plist = pointList.Select(p => new Rhino.Geometry.Point(p)).ToList();

            if (Utils.assignmentInputsWereModified(m_lastGeometryCRCs, plist, m_lastLoad, loadInput, m_lastLoadcase, loadcaseInput)) {
                m_lastModified = DateTime.Now.Ticks;
            }

            DA.SetData(0, new AssignLoadPointGoo(pointList, loadInput.Value, loadcaseAssignmentScope, InstanceGuid, m_lastModified));

            // The cache is updated only after a successful output, so an early return keeps the
            // previous inputs as the basis for the next comparison.
            m_lastGeometryCRCs = Utils.getGeometryCRCs(plist);
            m_lastLoad = loadInput;
            m_lastLoadcase = loadcaseInput;
        }
    }
}
