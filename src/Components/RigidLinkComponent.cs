/*
 * Builds one rigid link goo for each valid input line, joining the line's start and end points.
 * Each goo is stamped with the component's InstanceGuid and the current ticks, so every solve
 * gives a new timestamp whether or not the lines changed. There is no state kept between solves.
 */
using Grasshopper.Kernel;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelrora.Components;

public class RigidLinkComponent : LorvilorComponent
{
    public static readonly string COMPONENT_LONG_NAME = "Rigid link";

    public RigidLinkComponent() :
        base(COMPONENT_LONG_NAME,
            "RigLnk",
            "Create a rigid link between two points.",
            "LORVILOR",
            "1.Members")
    {
    }

    public override GH_Exposure Exposure
    {
        get
        {
            return GH_Exposure.secondary;
        }
    }

    protected override System.Drawing.Bitmap Icon
    {
        get
        {
            return Resources.rigid_link;
        }
    }

    public override Guid ComponentGuid
    {
        get
        {
            return new Guid("14078786-9370-48ed-8671-b7cf7c78f6f8");
        }
    }

    public override string pdfDestinationName
    {
        get
        {
            return "nd_rigid_link";
        }
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddLineParameter("Line",
                                  "Ln",
                                  "In the resulting model, a rigid link will connect the start and end point of the specified line.",
                                  GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddParameter(new RigidLinkParameter(),
                              "Rigid link",
                              "RL",
                              "Rigid link between two points in a LORVILOR model.",
                              GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        //  PRE-LOAD=============
        var lines = new List<Line>();

        // Stops without setting outputs when the line input provides no data.
        if (!DA.GetDataList(0, lines)) return;
        //  =====================

        List<RigidLinkGoo> rigidLinkGoos = [];

        // Invalid lines are skipped without a message, so the output can be shorter than the input
        // or empty.
        foreach (var line in lines.Where(l => l.IsValid))
        {
            // The line's endpoints are read through a LineCurve. PointAtStart and PointAtEnd give
            // the line's From and To points.
            var lineCurve = new LineCurve(line);

            RigidLinkGoo rigidLinkGoo = new(
                new GHRigidLink(
                    lineCurve.PointAtStart,
                    lineCurve.PointAtEnd
                ),
                InstanceGuid,
                DateTime.Now.Ticks);
            rigidLinkGoos.Add(rigidLinkGoo);
        }

        DA.SetDataList(0, rigidLinkGoos);
    }
}
