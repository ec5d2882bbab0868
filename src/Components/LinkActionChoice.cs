/*
 * Modal three-button dialog whose DialogResult encodes the user's choice: Yes means create a new
 * model, No means open an existing one, Cancel means neither. The caller reads the result set by
 * whichever button closes it, and Enter maps to New model while Escape maps to Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace pelrora.Components
{
    /// <summary>
    /// Asked by the Link component when no LORVILOR is running: create a new model (Yes), open an existing model (No), or Cancel.
    /// </summary>
    internal class LinkActionChoice : Form
    {
        public LinkActionChoice()
        {
            Text = "Live link - Choose an action";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 110);

            Label message = new Label();
            message.Text = "No running LORVILOR instance was found. Create a new model or open an existing model in LORVILOR to link with.";
            message.Location = new Point(12, 12);
            message.Size = new Size(376, 40);
            Controls.Add(message);

            Button newModel = addButton("New model...", DialogResult.Yes, 12);
            addButton("Open model...", DialogResult.No, 142);
            Button cancel = addButton("Cancel", DialogResult.Cancel, 272);

            AcceptButton = newModel;
            CancelButton = cancel;
        }

        /// <summary>
        /// Adds a button at horizontal offset x on the shared row at y 70, and clicking it closes
        /// the modal form with the given result. The offsets 12, 142 and 272 step by the 116 button
        /// width plus a 14 gap.
        /// </summary>
        private Button addButton(string text, DialogResult result, int x)
        {
            Button button = new Button();
            button.Text = text;
            button.DialogResult = result;
            button.Location = new Point(x, 70);
            button.Size = new Size(116, 28);
            Controls.Add(button);
            return button;
        }
    }
}
