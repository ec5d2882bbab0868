/*
 * Reads eigenvalue analysis results for one loadcase from a live-linked LORVILOR model and
 * publishes them on seven outputs. SolveInstance takes the linked model from input 0 and the
 * loadcase from input 1, given either as a loadcase object or as its name in plain text. It checks
 * that the link still answers before extracting anything. An EigenvalueResultsExtractor does the
 * retrieval, and its messages are always passed on to the canvas. Outputs are written only when
 * the extractor reports success, and each mode's triple of factors becomes its own branch of a
 * data tree.
 */
using BIMExport;
using BIMExport.Logging;
using BIMExport.ModellerLink;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using pelrora.Common;
using pelrora.CustomControls;
using pelrora.Goos;
using pelrora.Parameters;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace pelrora.Components
{
    public class EigenvalueResultsComponent : LorvilorComponent
    {
        //=========================================================================================
        // Members

        public static readonly string COMPONENT_LONG_NAME = "Eigenvalue results";


        //=========================================================================================
        // Constructors

        public EigenvalueResultsComponent() : base(COMPONENT_LONG_NAME, "EigenRes", "Enables getting eigenvalue results from a linked LORVILOR model.", "LORVILOR", "6.Results") { }


        //=========================================================================================
        // Properties

        public override GH_Exposure Exposure { get => GH_Exposure.primary; }

        protected override Bitmap Icon { get { return Properties.Resources.eigenvalue; } }

        /// <summary>
        /// Grasshopper identifies this component type by this Guid in saved definitions, so
        /// changing it would stop existing files from finding the component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("0bd087f9-45e1-453e-8f31-77a4ad93fd15"); } }

        public override string pdfDestinationName { get { return "nd_eigenvalue_results"; } }


        //=========================================================================================
        // Setup

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The tooltip names the components whose output is meant to feed this input.
            var descEnforcingBounds = ComponentTooltips.buildInputParameterTooltipDescription("LORVILOR model connected with a live link to this script.", isNumeric: false, acceptsInputFromComponentNames: new string[] { LinkComponent.COMPONENT_LONG_NAME, SolveComponent.COMPONENT_LONG_NAME });
            pManager.AddParameter(new LinkedLorvilorInstanceParameter(), "Linked model", "LnkMdl", descEnforcingBounds, GH_ParamAccess.item);

            var descNodeSpecification = ComponentTooltips.buildInputParameterTooltipDescription("Loadcase to get results for.", isNumeric: false, acceptsInputFromComponentNames: new string[] { "Plain text (e.g. Panel)", LoadcaseComponent.COMPONENT_LONG_NAME });
            // The parameter is item access, and SolveInstance accepts either a LoadcaseGoo or a
            // GH_String from it and rejects every other type.
            pManager.AddParameter(new LoadcaseInputParameter(), "Loadcase", "LC", descNodeSpecification, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // SolveInstance writes outputs by position 0 to 6, so reordering or inserting outputs
            // here must be mirrored in its SetData calls.
            pManager.AddIntegerParameter("Modes", "Modes", "Number of modes in the eigenvalue analysis.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Eigenvalue", "Eigen", "Eigenvalues for the specified loadcase. The index of a number in the list of results represents the mode index.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Natural frequency", "NFreq", "Natural frequencies for the specified loadcase. The index of a number in the list of results represents the mode index.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Natural period", "NPeri", "Natural periods for the specified loadcase. The index of a number in the list of results represents the mode index.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Participation factors", "PFac", "Participation factors for the specified loadcase. The index in the data tree of results represents the mode index. The values in each branch represent PX,PY,PZ.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Mass participation factors", "MPFac", "Mass participation factors for the specified loadcase. The index in the data tree of results represents the mode index. The values in each branch represent MPX,MPY,MPZ.", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Sum mass participation factors", "SMPFac", "Sum mass participation factors for the specified loadcase. The index in the data tree of results represents the mode index. The values in each branch represent SMPX,SMPY,SMPZ.", GH_ParamAccess.tree);
        }


        //=========================================================================================
        // Solution

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Turns each inner sequence into one branch, with paths numbered from 1 upward; for
            // example [[0.1,0.2,0.3],[0.4,0.5,0.6]] becomes {1}: 0.1,0.2,0.3 and {2}: 0.4,0.5,0.6.
            DataTree<double> treeFromNestedList(IEnumerable<IEnumerable<double>> list)
            {
                var tree = new DataTree<double>();

                var index = 1;

                foreach (var innerList in list)
                {
                    var path = new GH_Path(index);
                    tree.AddRange(innerList, path);

                    index++;
                }

                return tree;
            }


            LinkedLorvilorInstanceGoo goo = null;

            // Without a linked model the component warns and stops, leaving every output empty.
            if (!DA.GetData(0, ref goo))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Linked model is invalid.");
                return;
            }


            IGH_Goo gooInput = null;
            // A missing loadcase ends the solution quietly, with no runtime message.
            if (!DA.GetData(1, ref gooInput))
                return;

            String loadcaseName;
            // The loadcase name is taken from a loadcase object's name or used directly when plain
            // text is connected.
            if (gooInput is LoadcaseGoo goo_lc)
            {
                if (goo_lc == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Specified loadcase is invalid.");
                    return;
                }

                loadcaseName = goo_lc.Value.name;
            }
            else if (gooInput is GH_String goo_str)
                loadcaseName = goo_str.Value;
            else
            {
                // Any other input type ends the solution with a warning that names the unsupported
                // type.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not convert " + gooInput.GetType().Name + " to a loadcase.");
                return;
            }

            // The db() call is made only to reach the COM server; its result is discarded, and a
            // COMException recognised as "server unavailable" becomes a warning asking the user to
            // relink. Other exceptions are not caught here.
            try
            {
                dynamic modeller_dynamic = goo.Value.modeller;
                var db = modeller_dynamic.db();
            }
            catch (System.Runtime.InteropServices.COMException e) when (COMExceptions.isServerUnavailableException(e))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Linked LORVILOR instance unavailable. Please re-run the Live link component to connect to a LORVILOR instance.");
                return;
            }

            // The extractor receives the modeller and the resolved loadcase name; getResults must
            // run before its messages and succeeded flag are read.
            var extractor = new Results.EigenvalueResultsExtractor(goo.Value.modeller, loadcaseName);
            var results = extractor.getResults();

            // Extractor messages are relayed whether or not extraction succeeded, with their
            // severity mapped to Grasshopper message levels.
            foreach ((MessageSeverity severity, string message) in extractor.getMessages())
                AddRuntimeMessage(Helpers.messageSeverityToGHMessageLevel(severity), message);

            // Outputs are set only on success; on failure an error is added and all seven outputs
            // stay empty.
            if (extractor.succeeded)
            {
                DA.SetData(0, results.modes);
                DA.SetDataList(1, results.eigenvalues);
                DA.SetDataList(2, results.naturalFrequencies);
                DA.SetDataList(3, results.naturalPeriods);
                DA.SetDataTree(4, treeFromNestedList(results.participationFactors));
                DA.SetDataTree(5, treeFromNestedList(results.massParticipationFactors));
                DA.SetDataTree(6, treeFromNestedList(results.sumMassParticipationFactors));
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to extract eigenvalue results.");
            }
        }
    }
}
