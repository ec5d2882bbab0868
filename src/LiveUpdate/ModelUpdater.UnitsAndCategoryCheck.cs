/*
 * Checks whether the live model's units and analysis category match the Grasshopper model data. If
 * either differs, it asks the user in an OK/Cancel dialog whether to proceed, and returns false
 * only when the user cancels.
 */
using System;
using System.Windows.Forms;
using System.Text;
using Rhino.Geometry;
using Grasshopper.GUI.Canvas;
using BIMExport;
using BIMExport.ModellerLink;
using GH_IO.Serialization;
using BIMExport.LPIModelObjects;
using Grasshopper.Kernel.Types;

namespace pelrora.LiveUpdate
{
    public partial class ModelUpdater
    {
        /// <summary>
        /// Returns true when both properties match or the user presses OK, so a false result means
        /// the user chose Cancel.
        /// </summary>
        private bool checkUnitsAndAnalysisCategoryWithLiveModel()
        {
            string modelUnits = m_db.getModelUnits().getName();
            string analysisCategory = m_db.getAnalysisCategory();
            // The comparison ignores case and surrounding whitespace, so "Metric " and "metric"
            // count as equal, but the dialog below shows the untrimmed values.
            bool unitsEqual = string.Equals(modelUnits.Trim().ToLower(), m_lpiModelData.unitSet.LORVILORUnitSetName.Trim().ToLower());
            bool analysisCategoryEqual = string.Equals(analysisCategory.Trim().ToLower(), GlobalHelpers.getDescription(m_lpiModelData.analysisCategory).Trim().ToLower());
            if (!(unitsEqual && analysisCategoryEqual))
            {
                StringBuilder message = new StringBuilder();
                message.AppendLine(
                    "The live link operation will modify the following model properties in LORVILOR to match the data in Grasshopper:");
                message.AppendLine();
                string diffLine = string.Empty;
                // Each row starts empty and is built by passing diffLine by reference to
                // AddTextToColumn once per column, with a blank first header column above the
                // property names.
                AddTextToColumn(ref diffLine, string.Empty);
                AddTextToColumn(ref diffLine, "LORVILOR");
                AddTextToColumn(ref diffLine, "Grasshopper");
                message.AppendLine(diffLine);
                // Only properties that differ get a row, so the table holds one or two rows below
                // the header.
                if (!unitsEqual)
                {
                    diffLine = string.Empty;
                    AddTextToColumn(ref diffLine, "Model units");
                    AddTextToColumn(ref diffLine, modelUnits);
                    AddTextToColumn(ref diffLine, m_lpiModelData.unitSet.LORVILORUnitSetName);
                    message.AppendLine(diffLine);
                }
                if (!analysisCategoryEqual)
                {
                    diffLine = string.Empty;
                    AddTextToColumn(ref diffLine, "Analysis category");
                    AddTextToColumn(ref diffLine, analysisCategory);
                    AddTextToColumn(ref diffLine, GlobalHelpers.getDescription(m_lpiModelData.analysisCategory));
                    message.AppendLine(diffLine);
                }
                message.AppendLine();
                message.AppendLine("Do you wish to proceed?");
                // Any result other than Cancel lets the live link go ahead.
                if (MessageBox.Show(message.ToString(), "Live link - Choose an action", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
