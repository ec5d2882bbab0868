/*
 * Declares a Grasshopper parameter holding one beam/shell slice resultant per item, kept off the
 * toolbar and creating empty values through InstantiateT.
 */
using Grasshopper.Kernel;
using pelrora.Goos;
using System;
using System.Drawing;

namespace pelrora.Parameters
{
    public class BeamShellSliceResultantsParameter : GH_Param<BeamShellSliceResultantsGoo>
    {
        public BeamShellSliceResultantsParameter()
            : base("Beam/Shell Slice Resultants", "BeamShellSlice", "Beam/Shell slice resultants utility.", "LORVILOR", "Utilities", GH_ParamAccess.item) { /*do nothing*/ }

        /// <summary>
        /// Saved definitions find this parameter by this GUID, so changing it breaks loading of
        /// existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("53cefb64-7b79-4ffd-b5b7-d68dafc54208");

        protected override Bitmap Icon => Properties.Resources.beam_shell_slice;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override BeamShellSliceResultantsGoo InstantiateT() => new BeamShellSliceResultantsGoo();
    }
}
