// Replacement of LORVILOR's BIMExport library (small working replacement): members (point, line, surface, volume) and rigid links.
using System.Collections.Generic;
using System.Linq;
using BIMExport.LPIGeometry;

namespace BIMExport.LPIModelObjects
{
    // A member is one geometric feature with its attribute assignments. Members are identities: equality is
    // by reference and deepCopy returns the member itself. Created by the LPIModelData factories.
    public abstract class LPIMember : LPIUniqueIdObject
    {
        protected readonly LPIModelData m_model;
        readonly List<string> m_groupNames = new List<string>();

        protected LPIMember(LPIModelData model, int id)
        {
            m_model = model;
            this.id = id;
        }

        public int id { get; }
        public IEnumerable<string> groupNames => m_groupNames;
        public List<LPIReferredAttribute> referredAttributes { get; } = new List<LPIReferredAttribute>();
        public List<LPICustomAttribute> customAttributes { get; } = new List<LPICustomAttribute>();
        public List<LPILoadAssignment> loadAssignments { get; } = new List<LPILoadAssignment>();
        public List<LPISupportAssignment> supportAssignments { get; } = new List<LPISupportAssignment>();
        public List<LPIMaterialAssignment> materialAssignments { get; } = new List<LPIMaterialAssignment>();
        // Activate or deactivate attribute with the loadcase it takes effect in, in assignment order.
        public List<(LPIAttribute attribute, string loadcase)> activateDeactivateAssignments { get; } = new List<(LPIAttribute, string)>();

        public void addToGroup(string groupName)
        {
            if (!m_groupNames.Contains(groupName))
            {
                m_groupNames.Add(groupName);
            }
        }

        public void assignReferredAttributes(IEnumerable<LPIReferredAttribute> attributes)
        {
            referredAttributes.AddRange(attributes);
        }

        public void assignCustomAttributes(IEnumerable<LPICustomAttribute> attributes)
        {
            customAttributes.AddRange(attributes);
        }

        public void assignActivateAttribute(LPIActivate activate, string loadcase)
        {
            activateDeactivateAssignments.Add((activate, loadcase));
        }

        public void assignDeactivateAttribute(LPIDeactivate deactivate, string loadcase)
        {
            activateDeactivateAssignments.Add((deactivate, loadcase));
        }

        // Walks the loadcases of the loadcase's analysis up to it: a member is active until a deactivate
        // takes effect and becomes active again with an activate. Unknown loadcases: active.
        public bool isActiveInLoadcase(string loadcase)
        {
            string analysisName = m_model.getAnalysisFromLoadcase(loadcase);
            LPIAnalysis analysis = m_model.analyses.FirstOrDefault(a => a.name == analysisName);
            if (analysis == null || activateDeactivateAssignments.Count == 0)
            {
                return true;
            }
            bool active = true;
            foreach (LPILoadcase lc in analysis.loadcases)
            {
                foreach ((LPIAttribute attribute, string _) in activateDeactivateAssignments.Where(a => a.loadcase == lc.name))
                {
                    active = attribute is LPIActivate;
                }
                if (lc.name == loadcase)
                {
                    break;
                }
            }
            return active;
        }

        public void assignLoad(LPILoadAssignment assignment)
        {
            loadAssignments.Add(assignment);
        }

        public void assignSupport(LPISupportAssignment assignment)
        {
            supportAssignments.Add(assignment);
        }

        public void assignMaterial(LPIMaterial material, string analysisName)
        {
            materialAssignments.Add(new LPIMaterialAssignment(material, analysisName ?? ""));
        }

        // Rules of LORVILOR: a support assigned in a loadcase holds from that loadcase on, in the later loadcases of its
        // analysis, until another support assignment to the member replaces it; what is assigned in the base analysis
        // holds in every analysis. So the last one found holds, walking the assignments to all loadcases, then those
        // in the base analysis' loadcases, then those in the loadcases of the loadcase's analysis up to it.
        public LPISupportAssignment getSupportAssignmentActiveInLoadcase(string loadcase)
        {
            string analysisName = m_model.getAnalysisFromLoadcase(loadcase);
            LPISupportAssignment held = supportAssignments.LastOrDefault(s => string.IsNullOrEmpty(s.loadcaseName));
            foreach (LPIAnalysis analysis in m_model.analyses.Where(a => a.name == m_model.baseAnalysis && a.name != analysisName).Concat(m_model.analyses.Where(a => a.name == analysisName)))
            {
                foreach (LPILoadcase lc in analysis.loadcases)
                {
                    held = supportAssignments.LastOrDefault(s => s.loadcaseName == lc.name) ?? held;
                    if (lc.name == loadcase)
                    {
                        break;
                    }
                }
            }
            return held;
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return id;
        }

        public override object deepCopy()
        {
            return this;
        }

        public override string ToString()
        {
            return $"{GetType().Name.Substring(3)} {id}";
        }
    }

    public class LPIPointMember : LPIMember
    {
        internal LPIPointMember(LPIModelData model, int id, LPIPoint point) : base(model, id)
        {
            this.point = point;
        }

        public LPIPoint point { get; }
    }

    // Members with geometric attributes per analysis ("" = all analyses).
    public abstract class LPIGeometricMember : LPIMember
    {
        protected LPIGeometricMember(LPIModelData model, int id) : base(model, id)
        {
        }

        public List<LPIGeometricAssignment> geometricAssignments { get; } = new List<LPIGeometricAssignment>();

        protected void addGeometric(LPIGeometricAttribute attribute, string analysisName)
        {
            geometricAssignments.Add(new LPIGeometricAssignment(attribute, analysisName ?? ""));
        }

        // The assignment to the analysis itself, else the one to all analyses or to the base analysis (rule of LORVILOR:
        // what is assigned in the base analysis holds in every analysis).
        public LPIGeometricAssignment getGeometricAssignmentActiveInAnalysis(string analysisName)
        {
            return geometricAssignments.LastOrDefault(g => g.analysisName == analysisName && !string.IsNullOrEmpty(analysisName))
                ?? geometricAssignments.LastOrDefault(g => g.analysisName == "" || g.analysisName == m_model.baseAnalysis);
        }
    }

    public class LPILineMember : LPIGeometricMember
    {
        internal LPILineMember(LPIModelData model, int id, LPICurve curve) : base(model, id)
        {
            this.curve = curve;
        }

        public LPICurve curve { get; }
        public LPILineMeshAssignment lineMeshAssignment { get; private set; }

        public void assignGeometricAttribute(LPIGeometricLine attribute, string analysisName)
        {
            addGeometric(attribute, analysisName);
        }

        public void assignLineMesh(LPILineMesh mesh, double betaAngle)
        {
            lineMeshAssignment = new LPILineMeshAssignment(mesh, betaAngle);
        }
    }

    public class LPISurfaceMember : LPIGeometricMember
    {
        internal LPISurfaceMember(LPIModelData model, int id, LPISurface surface) : base(model, id)
        {
            this.surface = surface;
        }

        public LPISurface surface { get; }
        public LPISurfaceMesh mesh { get; private set; }

        public void assignGeometricAttribute(LPIGeometricSurface attribute, string analysisName)
        {
            addGeometric(attribute, analysisName);
        }

        public void assignMesh(LPISurfaceMesh mesh)
        {
            this.mesh = mesh;
        }
    }

    public class LPIVolumeMember : LPIMember
    {
        internal LPIVolumeMember(LPIModelData model, int id, LPIVolume volume) : base(model, id)
        {
            this.volume = volume;
        }

        public LPIVolume volume { get; }
        public LPIVolumeMesh mesh { get; private set; }

        public void assignMesh(LPIVolumeMesh mesh)
        {
            this.mesh = mesh;
        }
    }

    // Joins the secondary point to the primary point rigidly.
    public class LPIRigidLink
    {
        public LPIRigidLink(LPIPointMember primary, LPIPointMember secondary)
        {
            this.primary = primary;
            this.secondary = secondary;
        }

        public LPIPointMember primary { get; internal set; }
        public LPIPointMember secondary { get; internal set; }
    }
}
