/*
 * Bundles a line support with the curves it runs along and a target kind and name, so the bundle
 * can travel between Grasshopper components as one value. The full constructor sets every field,
 * and nothing in the class changes them afterwards. Duplicate deep-copies only the support and
 * passes the same curve list to the copy. The wire-drawing method splits each curve into evenly
 * spaced points and reads the support's six states, the first three and the last three in separate
 * passes.
 */
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using BIMExport.LPIModelObjects;
using BIMExport;
using BIMExport.Common.Enums;

using pelrora.DataModels;
using pelrora.Common;

namespace pelrora.Goos
{
	public class AssignSupportLineGoo : GH_Goo<LPISupport>, IModificationAwareGoo
	{
		private List<Curve> m_curves;
		private string m_targetName;
		private SupportAssignmentTarget m_assignmentTarget;
		private Guid m_componentId;
		private long m_lastModified;

		public AssignSupportLineGoo()
		{
			this.Value = null;
		}
		public AssignSupportLineGoo(List<Curve> curves, LPISupport support, SupportAssignmentTarget assignmentTarget, string targetName, Guid instanceGuid, long lastModified)
		{
			this.Value = support;
			m_curves = curves;
			m_assignmentTarget = assignmentTarget;
			m_targetName = targetName;

			m_componentId = instanceGuid;
			m_lastModified = lastModified;
		}

		public Guid componentId => m_componentId;
		public long lastModified => m_lastModified;

		/// <summary>
		/// This is a read-only view over the stored curve list, not a snapshot of it.
		/// </summary>
		public IReadOnlyList<Curve> curves => m_curves.AsReadOnly();
		internal SupportAssignmentTarget assignmentTarget => m_assignmentTarget;
		internal string targetName => m_targetName;
		public override bool IsValid => Value != null;

		public override string TypeName => "AssignSupportLine";

		public override string TypeDescription => "Assign a line support.";

		public override IGH_Goo Duplicate()
		{
			// Only the support is deep-copied; the copy shares the curve list and keeps the same
			// target, id and stamp.
			return (new AssignSupportLineGoo(m_curves, Value.getDeepCopy(), m_assignmentTarget, m_targetName, componentId, lastModified));
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public override bool CastTo<Q>(ref Q target)
		{
			// The cast succeeds only for types this wrapper can be assigned to; an empty wrapper
			// still returns true, with a default target.
			if (typeof(Q).IsAssignableFrom(typeof(AssignSupportLineGoo)))
			{
				if (Value is null)
				{
					target = default;
				}
				else
				{
					target = (Q)(object)this;
				}
				return true;
			}
			target = default;
			return false;
		}

		public override bool CastFrom(object source)
		{
			return false;
		}

		public BoundingBox ClippingBox => BoundingBox.Empty;

		public void DrawViewportWires(GH_PreviewWireArgs args)
		{
			Vector3d[] symbolAxes = new Vector3d[] {
				new Vector3d(1,0,0),
				new Vector3d(0,1,0),
				new Vector3d(0,0,1)
			};
		
			foreach (Curve curve in m_curves)
			{
				// The segment count is the curve length cut down to a whole number and held
				// between 4 and 20, so a curve 2.7 long gets 4 segments, one 13.4 long gets 13 and
				// one 55 long gets 20.
				var subDivs = Math.Min(20, Math.Max(4, (int)(curve.GetLength() / 1)));
				// With ends included, RhinoCommon returns one more point than the segment count,
				// so 4 segments give 5 points.
				curve.DivideByCount(subDivs, true, out Point3d[] pts);
				for (var i = 0; i < 3; i++)
				{
					if (m_value.supportStates[i] != SupportState.Free)
					{
						foreach (Point3d pt in pts)
						{
						}
					}
				}
				for (var i = 3; i < 6; i++)
				{
					if (m_value.supportStates[i] != SupportState.Free)
					{
						foreach (Point3d pt in pts)
						{
						}
					}
				}
			}

		}

		public void DrawViewportMeshes(GH_PreviewMeshArgs args)
		{
		}
	}
}
