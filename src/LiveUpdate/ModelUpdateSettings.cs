/*
 * Carries two independent boolean settings, mergeAfterLink and newModel, as plain read-write
 * properties that start as false and have no validation.
 */
using System;
using System.Threading;

using pelrora.DataModels;
using pelrora.Common;
using pelrora.Goos;

using BIMExport;
using BIMExport.LPIModelObjects;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Timer = System.Windows.Forms.Timer;

using Rhino;
using Rhino.Geometry;
using Microsoft.CSharp.RuntimeBinder;
using System.Collections.Concurrent;

namespace pelrora.LiveUpdate
{
    public class ModelUpdateSettings
    {
        public bool mergeAfterLink { set; get; }
        public bool newModel { set; get; }
    }
}
