/*
 * Keeps a list of Grasshopper components for each owning document and re-solves them when Rhino's
 * model unit system changes. PriorityLoad has to run before any register or deregister call,
 * because it creates the dictionary. Both Rhino document events go to one handler. It compares the
 * event's document units with the last units seen and, on a change, expires the components of the
 * active Grasshopper document and schedules a new solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace pelrora
{
  public class ModelUnitsAwareComponents : GH_AssemblyPriority
  {
    static UnitSystem m_lastUsedRhinoModelUnits;

    static Dictionary<GH_Document, List<GH_Component>> m_registeredComponents;

    internal static void registerComponent(GH_Document owningDocument, GH_Component component)
    {
      // Components that have no owning document are silently ignored.
      if (owningDocument == null)
      {
        return;
      }

      if (!m_registeredComponents.ContainsKey(owningDocument))
      {
        m_registeredComponents.Add(owningDocument, new List<GH_Component>());
      }

      // A component registered twice is still kept only once.
      if (!m_registeredComponents[owningDocument].Contains(component))
      {
        m_registeredComponents[owningDocument].Add(component);
      }
    }

    internal static void deregisterComponent(GH_Document owningDocument, GH_Component component)
    {
      if (owningDocument == null)
      {
        return;
      }

      // Deregistering from an unknown document does nothing. A document whose list becomes empty
      // stays in the dictionary.
      if (m_registeredComponents.ContainsKey(owningDocument))
      {
        m_registeredComponents[owningDocument].Remove(component);
      }
    }

    public override GH_LoadingInstruction PriorityLoad()
    {
      m_registeredComponents = new Dictionary<GH_Document, List<GH_Component>>();

      m_lastUsedRhinoModelUnits = RhinoDoc.ActiveDoc.ModelUnitSystem;
      RhinoDoc.DocumentPropertiesChanged += rhinoModelUnitsChanged;
      RhinoDoc.ActiveDocumentChanged += rhinoModelUnitsChanged;

      return GH_LoadingInstruction.Proceed;
    }

    void rhinoModelUnitsChanged(Object sender, DocumentEventArgs e)
    {
      // For example, a switch from millimetres to metres triggers a re-solve. Activating another
      // Rhino document with the same units does not.
      if (e.Document.ModelUnitSystem != m_lastUsedRhinoModelUnits)
      {
        m_lastUsedRhinoModelUnits = e.Document.ModelUnitSystem;

        foreach (GH_Document doc in m_registeredComponents.Keys)
        {
          // Only the active Grasshopper document is refreshed. Registered components in other
          // documents stay as they are.
          if (doc == Instances.ActiveDocument)
          {
            foreach (GH_Component component in m_registeredComponents[doc])
            {
              // ExpireSolution(false) only marks each component as out of date, without starting a
              // solve per component.
              component.ExpireSolution(false);
            }

            // For units components... carry out a new solution
            if (m_registeredComponents[doc].Any())
            {
              // One solve per document is scheduled after a 1 ms delay, and only if there is
              // something to recompute.
              doc.ScheduleSolution(1);
            }
          }
        }
      }
    }
  }
}
