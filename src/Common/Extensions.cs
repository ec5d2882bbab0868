using BIMExport.LPIModelObjects;
using Grasshopper.Kernel;
using Grasshopper.Plugin;
using Rhino.Runtime;
using System;
using System.Collections.Generic;

namespace pelrora.Common
{
    internal static class Extensions
    {
        /// <summary>
        /// The cast back to T throws InvalidCastException if deepCopy returns an object of another
        /// type.
        /// </summary>
        internal static T getDeepCopy<T>(this T obj) where T : Copyable
        {
            return (T)obj.deepCopy();
        }

        /// <summary>
        /// Expires only the display, not the solution, so nothing is recomputed.
        /// </summary>
        internal static void forceRender(this IGH_Component component)
        {
            component.OnDisplayExpired(false);
        }
        /// <summary>
        /// Forces the component to expire and re-solve.
        /// </summary>
        /// <param name="component"></param>
        internal static void forceSolution(this IGH_Component component)
        {
            component.ExpireSolution(true);
        }
        /// <summary>
        /// Document.Objects is in draw order, so its last entry is the one drawn on top.
        /// </summary>
        internal static void bringToFront(this IGH_Component component)
        {
            // The top check reads the active canvas's document, while the reorder below works on
            // the component's own document.
            var objects = Grasshopper.Instances.ActiveCanvas.Document.Objects;
            // do nothing if already on top
            if (objects[objects.Count - 1].InstanceGuid.Equals(component.InstanceGuid))
            {
                return;
            }
            // OnPingDocument gives null for a component that is not in a document, and then
            // nothing is moved.
            GH_Document ghdoc = component.OnPingDocument();
            if (ghdoc != null)
            {
                // The current selection is cleared and not restored, so only this component moves
                // to the top.
                ghdoc.DeselectAll();
                component.Attributes.Selected = true;
                ghdoc.BringSelectionToTop();
            }
        }

        /// <summary>
        /// Checks every edge and the untrimmed surface of every face. All failing logs are
        /// collected rather than stopping at the first, and an empty list means valid.
        /// </summary>
        public static bool isValid(this Rhino.Geometry.Brep brep, out List<string> errorLog)
        {
            bool valid = true;
            errorLog = new List<string>();
            foreach (var edge in brep.Edges)
            {
                if (!edge.IsValidWithLog(out string log))
                {
                    errorLog.Add(log);
                    valid = false;
                }
            }

            foreach (var face in brep.Faces)
            {
                if (!face.UnderlyingSurface().IsValidWithLog(out string log))
                {
                    errorLog.Add(log);
                    valid = false;
                }
            }
            return valid;
        }

        /// <summary>
        /// Recursively explodes the specified curve until all contained curves are primitives.
        /// If the curve is already a primitive, the original array is returned.
        /// </summary>
        public static Rhino.Geometry.Curve[] getSubCurves(this Rhino.Geometry.Curve curve)
        {
            // Only a PolyCurve is split. Any other curve comes back as a new one-element array
            // holding the same instance.
            var polyCurve = curve as Rhino.Geometry.PolyCurve;
            if (polyCurve != null)
            {
                return polyCurve.Explode();
            }

            return new Rhino.Geometry.Curve[] { curve };
        }

        /// <summary>
        /// Converts guid to lower case, non hyphenated string suitable for LORVILOR (whilst maintaining same GH_ID in behaviour between 7.13 and newer)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string toFlattenedString(this Guid id)
        {
            // Guid.ToString() gives lower-case hex with hyphens, so this yields 32 lower-case hex
            // digits, the same text as ToString("N").
            return id.ToString().Replace("-", string.Empty);
        }

        public static int getHashCodeOfItems<T>(IEnumerable<T> source)
        {
            // Item hashes are summed, so order does not matter: hashes 1 and 2 give 17 + 31 + 62 =
            // 110 either way. Overflow wraps in an unchecked context, and a null item throws.
            int hash = 17;
            foreach (T item in source)
            {
                hash += item.GetHashCode() * 31;
            }
            return hash;
        }
    }
}
