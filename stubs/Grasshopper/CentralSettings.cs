// Stand-in of Grasshopper (plain, for pelrora): the canvas setting "full names" and its change event.
using System;

namespace Grasshopper
{
    public static class CentralSettings
    {
        private static bool m_canvasFullNames;

        public static event Action CanvasFullNamesChanged;

        public static bool CanvasFullNames
        {
            get { return m_canvasFullNames; }
            set
            {
                if (m_canvasFullNames != value)
                {
                    m_canvasFullNames = value;
                    CanvasFullNamesChanged?.Invoke();
                }
            }
        }
    }
}
