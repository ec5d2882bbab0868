/*
 * Holds an optional activation and an optional deactivation, each paired with a loadcase name, and
 * gives the pair value semantics for display, equality and hashing. The copy constructor copies
 * both tuples. Because tuples are value types, the copy gets its own tuples but refers to the same
 * LPIActivate and LPIDeactivate objects.
 */
using System.Collections.Generic;
using BIMExport.LPIModelObjects;
using BIMExport;

namespace pelrora.DataModels
{
    public class GHActivateDeactivate
    {
        private (LPIActivate activate, string) m_activate;
        private (LPIDeactivate deactivate, string) m_deactivate;

        public GHActivateDeactivate((LPIActivate activate, string) activate, (LPIDeactivate deactivate, string) deactivate)
        {
            m_activate = activate;
            m_deactivate = deactivate;
        }

        public GHActivateDeactivate(GHActivateDeactivate other)
        {
            m_activate = other.activate;
            m_deactivate = other.deactivate;
        }

        public (LPIActivate activate, string) activate
        {
            get { return m_activate; }
        }

        public (LPIDeactivate deactivate, string) deactivate
        {
            get { return m_deactivate; }
        }

        public override string ToString()
        {
            var list = new List<string>();

            // A side is printed when either its object or its name is set. When both are null it
            // is left out, so an instance with nothing set prints an empty string.
            var (activateObj, loadcaseName) = activate;
            if (activateObj != null || loadcaseName != null)
            {
                list.Add("Activate LC: " + m_activate.Item2);
            }

            var (deactivateObj, loadcaseName2) = deactivate;
            if (deactivateObj != null || loadcaseName2 != null)
            {
                // The method description from GlobalHelpers.getDescription is used only when a
                // deactivate object exists; otherwise the parentheses stay empty, for example
                // "Deactivate () LC: LC2".
                list.Add("Deactivate (" + (deactivateObj == null ? "" : GlobalHelpers.getDescription(deactivateObj.deactivateMethod)) + ") LC: " + m_deactivate.Item2);
            }

            return string.Join("\r\n", list);
        }

        public override bool Equals(object obj)
        {
            var activGoo = obj as GHActivateDeactivate;
            if (activGoo == null) return false;

            // object.Equals on the ValueTuples compares them element by element using each
            // element's default equality, so the loadcase names compare by content.
            return object.Equals(this.activate, activGoo.activate) && object.Equals(this.deactivate, activGoo.deactivate);
        }

        public override int GetHashCode()
        {
            // Each of the four parts is multiplied by the same 31 and summed, with a null part
            // counting as 0. Two instances that Equals accepts therefore always get the same hash.
            return 17 + (activate.Item1?.GetHashCode() ?? 0) * 31 +
                        (activate.Item2?.GetHashCode() ?? 0) * 31 +
                        (deactivate.Item1?.GetHashCode() ?? 0) * 31 +
                        (deactivate.Item2?.GetHashCode() ?? 0) * 31;
        }
    }
}
