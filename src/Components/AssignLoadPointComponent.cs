/*
 * Builds a point-load assignment from a list of points, one load and one loadcase input, and emits
 * it as a single AssignLoadPointGoo. SolveInstance reduces the loadcase input to an
 * LPILoadcaseAssignmentScope. It then wraps the points as Rhino Point objects so the same Utils
 * change check and checksum helper used for other geometry can process them. The m_last* fields
 * keep the previous solve's inputs, and a timestamp is renewed only when Utils reports a
 * difference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using BIMExport.LPIModelObjects;
using pelrora.Parameters;
using pelrora.Goos;
using pelrora.Properties;

namespace pelrora.Components
{
    public class AssignLoadPointComponent : LorvilorComponent
    {
        /// <summary>
        /// State from the previous solve, read by the change check and overwritten at the end of
        /// each solve that produces output.
        /// </summary>
        private LoadGoo m_lastLoad = null;
        private LPILoadcaseAssignmentScope m_lastLoadcaseScope = null;
        private HashSet<uint> m_lastGeometryCRCs = new HashSet<uint>();
        /// <summary>
        /// Ticks of the most recent solve with changed inputs. It starts at -1 and is unchanged
        /// while the inputs repeat.
        /// </summary>
        private long m_lastModified = -1;

        public static readonly string COMPONENT_LONG_NAME = "Assign point load";

        // Messages displayed in the Grasshopper UI ribbon
        public AssignLoadPointComponent() : base(COMPONENT_LONG_NAME, "AssignPtLoad", "Assign a point load to a line member end node.", "LORVILOR", "3.Assignments") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => Resources.assign_point_load;

        /// <summary>
        /// Saved definitions find this component by this GUID, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("e64740bd-eb67-440a-b515-adbb1763e7b4");

        public override string pdfDestinationName => "nd_assign_load";

        // Input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point", "Pt", "Points to assign the load to. Only actual member nodes are allowed, eg line member endpoints.", GH_ParamAccess.list);

            string loadParameterDescription = ComponentTooltips.buildInputParameterTooltipDescription("Load to assign.", false, LoadComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new LoadParameter(), "Load", "L", loadParameterDescription, GH_ParamAccess.item);

            string loadcaseParameterDescription = ComponentTooltips.buildInputParameterTooltipDescription("Loadcase for the assignment.", false, "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME, LoadcaseAssignmentScopeComponent.COMPONENT_LONG_NAME);
            pManager.AddParameter(new LoadcaseAssignmentParameter(), "Loadcase", "LC", loadcaseParameterDescription, GH_ParamAccess.item);
        }


        // Output parameters
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new AssignLoadPointParameter());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> geometry = new List<Point3d>();
            LoadGoo load = null;
            IGH_Goo loadcaseInput = null;
            // A missing input makes GetData return false, and the solve ends with no output.
            if (!DA.GetDataList(0, geometry)) return;
            if (!DA.GetData(1, ref load)) return;
            if (!DA.GetData(2, ref loadcaseInput)) return;

            LPILoadcaseAssignmentScope loadcaseScope;
            // Three goo types are accepted for the loadcase, each turned into a scope. Anything
            // else becomes an error message.
            if (loadcaseInput is LoadcaseGoo loadcaseGoo)
            {
                if (loadcaseGoo == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Specified loadcase is invalid.");
                    return;
                }
                loadcaseScope = new LPILoadcaseAssignmentScopeSpecific(loadcaseGoo.Value.name);
            }
            else if (loadcaseInput is GH_String ghString)
            {
                // take the first line in the input parameter if there are many entered
                var parsedName = ghString.Value;
                // Splitting happens only when Environment.NewLine occurs in the text. "\r\n"
                // precedes the single-character breaks, so "Snow\r\nWind" gives "Snow".
                if (ghString.Value.Contains(Environment.NewLine))
                {
                    parsedName = ghString.Value.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)[0];
                }
                // Empty, whitespace-only or digit-first names stop the solve, e.g. "1Live" is
                // rejected and "Live1" accepted.
                if (string.IsNullOrWhiteSpace(parsedName) || char.IsDigit(parsedName.First()))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase name cannot be an empty string or start with a number.");
                    return;
                }

                loadcaseScope = new LPILoadcaseAssignmentScopeSpecific(parsedName);
            }
            else if (loadcaseInput is LoadcaseAssignmentScopeGoo loadcaseAssignmentScope)
            {
                // A scope goo passes through unchanged, with no name validation.
                loadcaseScope = loadcaseAssignmentScope.Value;
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Loadcase input could not be converted. Please contant LORVILOR support.");
                return;
            }

            // Each Point3d becomes a Rhino.Geometry.Point for the change check and checksum calls.
            // The goo itself still receives the plain Point3d list.
            var wrappedPoints = geometry.Select(p => new Rhino.Geometry.Point(p)).ToList();
            // This must run before the m_last* fields are overwritten below, or it would compare
            // the inputs with themselves.
            if (Utils.assignmentInputsWereModified(m_lastGeometryCRCs, wrappedPoints, m_lastLoad, load, m_lastLoadcaseScope, loadcaseScope))
            {
                m_lastModified = DateTime.Now.Ticks;
            }

            // InstanceGuid and the timestamp go into the output. The timestamp stays the same
            // across solves with unchanged inputs.
            AssignLoadPointGoo assignPointLoad = new AssignLoadPointGoo(geometry, load.Value, loadcaseScope, InstanceGuid, m_lastModified);
            DA.SetData(0, assignPointLoad);

            m_lastGeometryCRCs = Utils.getGeometryCRCs(wrappedPoints);
            m_lastLoad = load;
            m_lastLoadcaseScope = loadcaseScope;
        }
    }
}
