/*
 * Keeps a hidden gravity component with its old inputs and output so it still exists for documents
 * that reference it. Each solve only raises an error that directs users to the gravity inputs on
 * the analysis and loadcase components, and it never reads inputs or sets output. Its
 * COMPONENT_LONG_NAME is reused by the analysis component's gravity tooltip.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using static pelrora.CustomControls.UndoRedo.CustomControlUndo;
using Grasshopper.Kernel.Special;
using System.Linq.Expressions;
using System.Drawing.Text;
using pelrora.CustomControls;
using static pelrora.Common.Extensions;

namespace pelrora.Components
{
    public class GravityComponent_OBSOLETE2000 : GH_Component
    {
        #region fields

        public static readonly string COMPONENT_LONG_NAME = "Gravity";

        const double DEFAULT_LOAD_FACTOR = 1;

        #endregion
        #region constructors

        public GravityComponent_OBSOLETE2000() : base(
            COMPONENT_LONG_NAME,
            "Gravity",
            "Add gravity to an entire analysis or to specific loadcases.",
            "LORVILOR",
            "5.Model")
        { }
        #endregion
        #region GH_Component overrides

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override Bitmap Icon => Properties.Resources.load_gravity;

        public override Guid ComponentGuid => new Guid("{1FFD3017-911E-4B56-B4A6-F66AC9E9EC61}");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The default factor of 1 lets the input stay unwired without the component waiting
            // for data.
            pManager.AddNumberParameter("Factor", "F", "Set gravity load factor.", GH_ParamAccess.item, DEFAULT_LOAD_FACTOR);
            pManager.AddTextParameter("Loadcase", "LC", "Loadcase to add gravity to. If left empty, gravity will be added to the entire analysis.", GH_ParamAccess.item);

            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Gravity", "Grav", "Gravity for an entire analysis or specific loadcases.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Neither input is read and the output is left empty, so anything downstream receives
            // no gravity data.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component is now obsolete. Use the Gravity input parameters on the Analysis and Loadcase components.");
        }

        #endregion
    }

}
