// Replacement of LORVILOR's BIMExport library (small working replacement): link to the running Modeller instances (here: the in-process Modeller stand-in).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BIMExport.Logging;
using BIMExport.LPIModelObjects;

namespace BIMExport.ModellerLink
{
    // One running Modeller; `modeller` is the late-bound application object.
    public class ModellerInstance : Copyable
    {
        private readonly Modeller.Application m_app;

        public ModellerInstance(Modeller.Application app)
        {
            m_app = app;
        }

        public dynamic modeller => m_app;
        public bool hasInitialized => m_app.hasInitialized;
        public string modelFilename => m_app.modelFilename;
        public string modelTitle => m_app.modelTitle;
        public int versionMajor => m_app.versionMajor;
        public int versionMinor => m_app.versionMinor;

        // A copy refers to the same running Modeller, as a second COM reference would.
        public object deepCopy()
        {
            return new ModellerInstance(m_app);
        }
    }

    public static class ModellerInstanceManager
    {
        public static bool existsLorvilorInstance(Logger logger = null)
        {
            return Modeller.Instances.running.Count > 0;
        }

        public static List<ModellerInstance> getAllRunningModellerInstances(Logger logger = null)
        {
            List<ModellerInstance> result = Modeller.Instances.running.Select(a => new ModellerInstance(a)).ToList();
            logger?.appendLineWithTimestamp($"ModellerInstanceManager: {result.Count} running Modeller instance(s).");
            return result;
        }
    }

    public static class COMExceptions
    {
        private static readonly uint[] s_serverUnavailable =
        {
            0x800706BA, // RPC server unavailable
            0x80010108, // object disconnected from its clients
            0x80010007, // callee no longer available
            0x80010012  // server died
        };

        public static bool isServerUnavailableException(COMException e)
        {
            return s_serverUnavailable.Contains(unchecked((uint)e.ErrorCode));
        }
    }
}
