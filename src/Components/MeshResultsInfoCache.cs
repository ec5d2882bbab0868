/*
 * Reads node and element coordinates from a modeller's database into a cache that holds either
 * per-node points or per-element arrays of node points, with isNodal telling which kind is filled.
 * The two factories call the modeller through late-bound dynamic calls, look up each object by id
 * and read its XYZ through ref parameters. The output helpers put nodal or internal result values
 * into Grasshopper data trees. Each result and requested component gets its own branch path, built
 * from the result's position, the component's position and the caller's iteration index.
 */
using Rhino.Geometry;

using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel.Data;
namespace pelrora.Components
{
    /// <summary>
    /// Holds one of two shapes of data, and the fields of the other shape stay null, so callers
    /// should check isNodal before reading ids or coordinates.
    /// </summary>
    internal class MeshResultsInfoCache
    {
        private bool m_isNodal;
        private long[] m_nodeIds;
        private Point3d[] m_nodeCoordinates;
        private long[] m_elementIds;
        private Point3d[][] m_elementNodeCoordinates;

        /// <summary>
        /// Keeps input order, so coordinates[i] belongs to nodeIds[i], and an empty list gives
        /// empty arrays. getXYZ fills each coordinate through its ref arguments, which start at
        /// zero.
        /// </summary>
        internal static MeshResultsInfoCache createFromNodes(List<long> nodeIds, dynamic modeller)
        {
            List<Point3d> coordinates = new List<Point3d>();

            foreach (long nodeId in nodeIds)
            {
                dynamic node = modeller.db().getObject("Node", nodeId);
                double x = 0, y = 0, z = 0;
                node.getXYZ(ref x, ref y, ref z);
                coordinates.Add(new Point3d(x, y, z));
            }

            return new MeshResultsInfoCache(
                nodeIds.ToArray(),
                coordinates.ToArray()
                );
        }
        internal static MeshResultsInfoCache createFromElements(List<long> elementIds, dynamic modeller)
        {
            // This is a jagged array with one inner array per element, sized by that element's
            // node count, so elements with different node counts fit side by side.
            Point3d[][] nodeCoordinates = new Point3d[elementIds.Count][];
            for (int i = 0; i < elementIds.Count; i++)
            {
                dynamic element = modeller.db().getObject("element", elementIds[i]);
                object[] nodes = element.getNodes();
                nodeCoordinates[i] = new Point3d[nodes.Length];
                for (int j = 0; j < nodes.Length; j++)
                {
                    double x = 0, y = 0, z = 0;
                    dynamic node = nodes[j];
                    node.getXYZ(ref x, ref y, ref z);
                    nodeCoordinates[i][j] = new Point3d(x, y, z);
                }
            }

            // The Point3d[][] argument selects the element constructor from the two private
            // overloads.
            return new MeshResultsInfoCache(
                elementIds.ToArray(),
                nodeCoordinates
                );
        }


        /// <summary>
        /// The overloads differ only in the rank of the coordinate array, and that rank decides
        /// whether the cache is nodal.
        /// </summary>
        private MeshResultsInfoCache(long[] elementIds, Point3d[][] elementNodeCoordinates)
        {
            m_elementIds = elementIds;
            m_elementNodeCoordinates = elementNodeCoordinates;
            m_isNodal = false;
        }

        private MeshResultsInfoCache(long[] nodeIds, Point3d[] nodeCoordinates)
        {
            m_nodeIds = nodeIds;
            m_nodeCoordinates = nodeCoordinates;
            m_isNodal = true;
        }

        public bool isNodal { get { return m_isNodal; } }

        public long[] nodeIds { get { return m_nodeIds; } }
        public Point3d[] nodeCoordinates { get { return m_nodeCoordinates; } }


        public long[] elementIds { get { return m_elementIds; } }
        public Point3d[][] elementNodeCoordinates { get { return m_elementNodeCoordinates; } }
    }


    internal static class ResultsComponentOutput {
        /// <summary>
        /// Each result gets the branches {idBranch; componentBranch; iterationIndex}. For example,
        /// two results, components Ux and Uy and iteration 3 give the paths {0;0;3}, {0;1;3},
        /// {1;0;3} and {1;1;3}, and each path holds one id, one load case, one component name and
        /// one value.
        /// </summary>
        internal static void fillNodalResultsComponentOutputs(
                IEnumerable<Results.NodalResults> results, 
                string[] components, int iterationIndex,
                ref DataTree<long> outputElementIds, ref DataTree<long> outputNodeIds,
                ref DataTree<string> outputLoadcases, ref DataTree<string> outputComponents, ref DataTree<double> resultsOutput) {
            int idBranch = 0;
            foreach (Results.NodalResults r in results) {

                for (int componentBranch = 0; componentBranch < components.Length; componentBranch++) {
                    GH_Path path = getResultsTreePath(idBranch, componentBranch, iterationIndex);
                    // A negative elementId means there is no element, so that branch is left out
                    // of outputElementIds, and that tree can have fewer branches than the others.
                    if (r.elementId >= 0) {
                        outputElementIds.Add(r.elementId, path);
                    }
                    outputNodeIds.Add(r.nodeId, path);
                    outputLoadcases.Add(r.loadcase, path);
                    outputComponents.Add(components[componentBranch], path);
                    resultsOutput.Add(r.resultPerComponent[components[componentBranch]], path);
                }

                idBranch++;
            }
        }


        internal static void fillInternalResultsComponentOutputs(
                IEnumerable<Results.InternalResults> results, 
                string[] components, int iterationIndex,
                ref DataTree<long> outputElementIds, ref DataTree<string> outputLoadcases, 
                ref DataTree<string> outputComponents, ref DataTree<double> resultsOutput) {
            int idBranch = 0;
            foreach (Results.InternalResults r in results) {

                for (int componentBranch = 0; componentBranch < components.Length; componentBranch++) {
                    GH_Path path = getResultsTreePath(idBranch, componentBranch, iterationIndex);
                    if (r.elementId >= 0) { outputElementIds.Add(r.elementId, path); }
                    
                    outputLoadcases.Add(r.loadcase, path);
                    outputComponents.Add(components[componentBranch], path);
                    // Internal results hold a sequence of values per component, and all of them
                    // are appended to the same branch, unlike the single value added for nodal
                    // results.
                    resultsOutput.AddRange(r.resultsPerComponent[components[componentBranch]], path);
                }

                idBranch++;
            }
        }

        /// <summary>
        /// iterationIndex comes last, so repeated calls with different indices keep their values on
        /// separate branches.
        /// </summary>
        private static GH_Path getResultsTreePath(int idBranch, int componentBranch, int iterationIndex) {
            return new GH_Path(idBranch, componentBranch, iterationIndex);
        }

    }
}
