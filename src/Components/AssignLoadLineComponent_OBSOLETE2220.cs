/*
 * Hidden Grasshopper component that turns a list of curves, one load and one loadcase name into a
 * line-load assignment goo for line members or surface member edges. All three inputs are
 * required, and a missing one ends the solve without a message. The loadcase name is cut to its
 * first line and must be non-blank and must not start with a digit. Fields remember the previous
 * solve's curve checksums, load and loadcase, so the output timestamp is refreshed only when the
 * helper detects a change. The fields are updated after the output is written, so each comparison
 * uses the previous solve's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BIMExport.BasicModelObjects;
using BIMExport.LPIModelObjects;

using Grasshopper.Kernel;

using Rhino.Geometry;

using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;


namespace pelrora.Components
{
    public class AssignLoadLineComponent_OBSOLETE2220 : GH_Component
    {
        public static readonly string COMPONENT_LONG_NAME = "Assign line load";

        /// <summary>
        /// Previous solve's inputs. m_lastModified is -1 until a change is first found, then holds
        /// DateTime ticks.
        /// </summary>
        private LoadGoo m_lastLoad;
        private string m_lastLoadcase;
        private HashSet<uint> m_lastGeometryCRCs = new HashSet<uint>();
        private long m_lastModified = -1;

        public AssignLoadLineComponent_OBSOLETE2220()
            : base(
                  COMPONENT_LONG_NAME, "AssignLnLoad",
                  "Assign a line load to a line member or surface member edge.",
                  "LORVILOR", "3.Assignments"
            )
        {
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.assign_line_load; }
        }
        public override Guid ComponentGuid { get { return new Guid("95801c26-b96c-44a6-b786-f6eb4d524cf6"); } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "Crv", "Curves to assign the load to.", GH_ParamAccess.list);  // 0

            var loadTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Load to assign.", false, new string[] { LoadComponent.COMPONENT_LONG_NAME });
            pManager.AddParameter(
                new LoadParameter(), "Load", "L", loadTooltip, GH_ParamAccess.item
            );

            var loadcasesTooltip = ComponentTooltips.buildInputParameterTooltipDescription(
                "Loadcase for the assignment.", false,
                new string[] { "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME });
            pManager.AddTextParameter("Loadcase", "LC", loadcasesTooltip, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AssignLoadLineParameter());  // 0
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curveList = new List<Curve>();
            LoadGoo load = null;
            string loadcaseName = "";

            if (!DA.GetDataList(0, curveList)) return;
            if (!DA.GetData(1, ref load)) return;
            if (!DA.GetData(2, ref loadcaseName)) return;

            // Only the first line is kept: "Wind", the platform newline, then "Snow" yields
            // "Wind". The split handles \r\n, \r and \n, but is entered only when the platform
            // newline is present.
            if (loadcaseName.Contains(Environment.NewLine))
                loadcaseName = loadcaseName.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0];

            // The whitespace test comes first so First() cannot throw on an empty name. "2Wind"
            // gives the error, but a name starting with a space does not.
            if (string.IsNullOrWhiteSpace(loadcaseName) || char.IsDigit(loadcaseName.First()))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase name cannot be an empty string or start with a number.");
                return;
            }

            var assignmentScope = new LPILoadcaseAssignmentScopeSpecific(loadcaseName);

            // Ordering matters: comparing after the fields below are overwritten would compare
            // each input with itself.
            if (Utils.assignmentInputsWereModified(m_lastGeometryCRCs, curveList, m_lastLoad, load, m_lastLoadcase, loadcaseName))
            {
                m_lastModified = DateTime.Now.Ticks;
            }

            DA.SetData(0, new AssignLoadLineGoo(curveList, load.Value, assignmentScope, InstanceGuid, m_lastModified));

            // The stored checksums come from the current curves and become the reference for the
            // next solve.
            m_lastGeometryCRCs = Utils.getGeometryCRCs(curveList);
            m_lastLoad = load;
            m_lastLoadcase = loadcaseName;
        }
    }
}
