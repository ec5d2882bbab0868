/*
 * Wraps a list of Point3d values that define a section. The first constructor keeps the caller's
 * own list. The copy constructor builds a new list, and since Point3d is a struct, the copy shares
 * no points with the source.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace pelrora.DataModels
{
    public class GHSection
    {
        private List<Point3d> m_sectionDefinition = new List<Point3d>();

        public GHSection(List<Point3d> sectionDefinition)
        {
            m_sectionDefinition = sectionDefinition;
        }

        public GHSection(GHSection other)
        {
            m_sectionDefinition = new List<Point3d>(other.m_sectionDefinition);
        }
        public List<Point3d> sectionDefinition
        {
            get { return m_sectionDefinition; }
        }
    }
}
