// Stand-in of Grasshopper (plain, for pelrora): the GUI half of Instances (the editor window and its canvas).
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static partial class Instances
    {
        // Null until the host creates the editor (plug-in code waits for it, e.g. GhWindowMenu).
        public static GH_DocumentEditor DocumentEditor { get; private set; }

        public static GH_Canvas ActiveCanvas
        {
            get { return DocumentEditor?.Canvas; }
        }

        // Host entry: creates the editor once (its canvas shows ActiveDocument, or a new one that becomes active) and shows it.
        public static GH_DocumentEditor ShowEditor()
        {
            if (DocumentEditor == null || DocumentEditor.IsDisposed)
            {
                DocumentEditor = new GH_DocumentEditor();
                DocumentEditor.Canvas.Document = ActiveDocument ?? new GH_Document();
            }
            DocumentEditor.Show();
            return DocumentEditor;
        }
    }
}
