/*
 * Turns a list of points into LORVILOR point member goos that share the same optional other
 * attributes and group names, and echoes the valid points on a second output. SolveInstance reads
 * the inputs and merges the group texts into one set. It drops invalid points and builds one
 * member per point. Each member is stamped with the component's InstanceGuid and a timestamp. The
 * fields keep the previous solve's inputs so that the timestamp only moves forward when the point
 * set, the groups or the attributes differ from the last solve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using pelrora.Converter;
using pelrora.DataModels;
using pelrora.Goos;
using pelrora.Parameters;
using pelrora.Properties;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Point = Rhino.Geometry.Point;

namespace pelrora.Components;

public class PointMemberComponent : LorvilorComponent
{

    /// <summary>
    /// Hashes of the points from the previous solve, rebuilt after the outputs are set so the next
    /// solve compares against this one.
    /// </summary>
    private HashSet<int> m_lastPointHashes = [];
    /// <summary>
    /// Other attributes and groups from the previous solve, stored at the end of SolveInstance.
    /// </summary>
    private List<IGH_Goo> m_lastOtherAttributes = [];
    private HashSet<string> m_lastGroups = [];
    /// <summary>
    /// Ticks of the last detected input change, handed to every member. It stays -1 until a solve
    /// sees a difference.
    /// </summary>
    private long m_lastModified = -1;

    public static readonly string COMPONENT_LONG_NAME = "Point member";

    public PointMemberComponent() :
        base(COMPONENT_LONG_NAME,
            "PtMember",
            "Create a LORVILOR point member with all of its attributes.",
            "LORVILOR",
            "1.Members")
    {
    }

    public override GH_Exposure Exposure
    {
        get
        {
            return GH_Exposure.primary;
        }
    }

    protected override System.Drawing.Bitmap Icon
    {
        get
        {
            return Resources.point_member;
        }
    }

    public override Guid ComponentGuid
    {
        get
        {
            return new Guid("9506ad17-40c0-44e3-85c4-eee9137a3c61");
        }
    }

    public override string pdfDestinationName
    {
        get
        {
            return "nd_point_member";
        }
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddPointParameter("Point",
                                   "Pt",
                                   "Member point.",
                                   GH_ParamAccess.list);

        string otherAttributesDescription = ComponentTooltips.buildInputParameterTooltipDescription("Other attributes assigned to the member.",
                                                                                                     false,
                                                                                                     ReferAttributeComponent.COMPONENT_LONG_NAME,
                                                                                                     CustomAttributeComponent.COMPONENT_LONG_NAME,
                                                                                                     ActivateDeactivateComponent.COMPONENT_LONG_NAME);

        pManager.AddParameter(new OtherAttributeParameter(),
                              "Other attributes",
                              "Attrs",
                              otherAttributesDescription,
                              GH_ParamAccess.list);

        pManager.AddTextParameter("Groups",
                                  "Grps",
                                  "Define group names to add this member to.",
                                  GH_ParamAccess.list);

        // Attributes and groups may be left empty. Only the point input stops the solve when it
        // has no data.
        pManager[1].Optional = true;
        pManager[2].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddParameter(new PointMemberParameter(),
                              "Point member",
                              "Mem",
                              "Point member for a LORVILOR model.",
                              GH_ParamAccess.list);

        pManager.AddPointParameter("Point",
                                   "Pt",
                                   "Outputs the input member points for convenience.",
                                   GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        //  PRE-LOAD=============
        var points = new List<Point3d>();
        var otherAttributes = new List<IGH_Goo>();
        var groups = new List<string>();

        if (!DA.GetDataList(0, points)) return;
        DA.GetDataList(1, otherAttributes);
        DA.GetDataList(2, groups);
        //  =====================

        //  PRE-CHECK=============
        bool hasErrors = false;

        if (points.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least one curve must be specified.");
            hasErrors = true;
        }

        if (hasErrors) return;

        // Each group text is split at Environment.NewLine with empty pieces dropped, and all
        // pieces are merged into one set, so "A" + newline + "B" and "B" give {A, B}.
        HashSet<string> filteredGroups = [];

        foreach (var group in groups)
        {
            var subGroups = group.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            filteredGroups.UnionWith(subGroups);
        }
        //  =====================

        //  PROCESS==============
        //  Filter out invalid points
        points = [.. points.Where(p => p.IsValid)];

        // Runs before m_lastPointHashes, m_lastOtherAttributes and m_lastGroups are overwritten,
        // so it compares the current inputs with the previous solve's.
        if (inputsWereModified())
        {
            m_lastModified = DateTime.Now.Ticks;
        }

        List<PointMemberGoo> pointMembers = [];

        foreach (var point in points)
        {
            PointMemberGoo pointMemberGoo = new(
                new GHPointMember(GeometryConversions.rhinoPointToLPIPoint(point, true),
                              otherAttributes,
                              filteredGroups),
                point,
                InstanceGuid,
                m_lastModified);

            pointMembers.Add(pointMemberGoo);
        }

        // The point output carries the filtered valid points, so it can be shorter than the input.
        DA.SetDataList(0, pointMembers);
        DA.SetDataList(1, points);

        var imPoints = points.Select(p => new Point(p));
        m_lastPointHashes = [.. imPoints.Select(p => (int)p.DataCRC(0))];

        // Order is ignored throughout. Point hashes and groups are compared as sets. Each previous
        // attribute only has to be contained in the current list of equal length. For example,
        // reversing the points, or adding a copy of a point already present, changes neither the
        // distinct count nor the hash set.
        bool inputsWereModified()
        {
            if (m_lastPointHashes.Count != points.Distinct().Count()) return true;
            if (!m_lastGroups.SetEquals(filteredGroups)) return true;

            if (m_lastOtherAttributes.Count != otherAttributes.Count) return true;
            foreach (var otherAttribute in m_lastOtherAttributes)
            {
                if (!otherAttributes.Contains(otherAttribute)) return true;
            }

            if (!points.Select(p => new Point(p)).Select(p => (int)p.DataCRC(0)).ToHashSet().SetEquals(m_lastPointHashes)) return true;

            return false;
        }

        // Stored after the check so the next solve sees these as the previous inputs.
        m_lastOtherAttributes = otherAttributes;
        m_lastGroups = filteredGroups;
        //  =====================
    }
}
