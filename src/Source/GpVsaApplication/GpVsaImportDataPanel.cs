/*
 * Extends the import data panel with a Demod State Definition button. It is offered only when
 * playback is enabled and, when the current measurement is a VSA measurement, only for digital
 * demod. Each time the panel becomes active, the button's visibility and its place in the one-of-N
 * selection list are recomputed. Opening with that button selected imports segmented CSD data from
 * file before the base open handling runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Keysight.SA.Data;

using Agilent.SA.InstInterfaces;
using Agilent.SA.AppCommon;
using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.SA.Measurements.VSA;
using Agilent.SA.Measurements.DemodDig;
using Agilent.SA.Serialize;
using Agilent.SA.GPVSA;

namespace Agilent.SA.UI.VSA.SoftPanels
{
	/// <summary>
	/// Summary description for GpVsaImportDataPanel.
	/// </summary>
	public class GpVsaImportDataPanel : ImportDataPanel
	{
		private System.ComponentModel.Container components = null;
        private OneOfNSelectionButton btnCsdData;

        public GpVsaImportDataPanel(IDataDictionary data, GpVsaAppDisplay appDisp) : base( data, appDisp )
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// This overrides the Key4 position set in the designer code.
			btnCsdData.Position = SoftKeyPosition.Key3;
			btnCsdData.Click += new EventHandler(btnData_Click);

			this.ActiveContext += new EventHandler(OnActiveContext);
			this.HelpContext = 30195;
		}

		private void OnActiveContext(Object sender, EventArgs e)
		{
			IBooleanParameter bp = _appDisp.DataDictionary[NameStringApp.PlaybackEnabled] as IBooleanParameter;
			bool playbackEnabled = bp.Value;

			VsaMeasurementBase vsaMeas = _appDisp.Application.CurrentMeasurement as VsaMeasurementBase;
			if (vsaMeas != null)
			{
				// A current measurement that is not a VSA measurement leaves the playback flag
				// unchanged. A VSA one must also be digital demod; for example, playback on with
				// Vector gives false.
				playbackEnabled &= vsaMeas is DemodDigMeasurement;
			}

			btnCsdData.Visible = playbackEnabled;
			// The Contains checks keep the selection list free of duplicates across repeated
			// activations.
			if (playbackEnabled && !m_oneOfNList.Contains(btnCsdData))
			{
				m_oneOfNList.Add(btnCsdData);
			}
			else if (!playbackEnabled && m_oneOfNList.Contains(btnCsdData))
			{
				m_oneOfNList.Remove(btnCsdData);
			}
		}

		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCsdData = new OneOfNSelectionButton();
			this.SuspendLayout();
			// 
			// btnCsdData
			// 
			this.btnCsdData.BoolEnabled = false;
			this.btnCsdData.BoolValue = false;
			this.btnCsdData.BranchContextInfo = null;
			this.btnCsdData.ButtonStyle = ImmediateActionStyle.Bitmap;
			this.btnCsdData.DataEnabled = false;
			this.btnCsdData.DataText = "DataText";
			this.btnCsdData.EnumEnabled = false;
			this.btnCsdData.EnumValue = null;
			this.btnCsdData.HelpContext = -1;
			this.btnCsdData.Hint = "";
			this.btnCsdData.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.btnCsdData.KeyState = SoftKeyStates.Enabled;
			this.btnCsdData.LabelText1 = "Demod State";
			this.btnCsdData.LabelText2 = "Definition";
			this.btnCsdData.Location = new System.Drawing.Point(1, 325);
			this.btnCsdData.Name = "btnCsdData";
			this.btnCsdData.Position = SoftKeyPosition.Key4;
			this.btnCsdData.SelectedBooleanParameter = null;
			this.btnCsdData.SelectedDataParameter = null;
			this.btnCsdData.SelectedEnumParameter = null;
			this.btnCsdData.SelectedKeyState = false;
			this.btnCsdData.SelectedStringParameter = null;
			this.btnCsdData.Size = new System.Drawing.Size(153, 81);
			this.btnCsdData.SupplementalText = "(Supplemental)";
			this.btnCsdData.SupplementalText2 = "(Supplemental2)";
			this.btnCsdData.TabIndex = 4;
			this.btnCsdData.Text = "oneOfNSelectionButton1";
			this.btnCsdData.TextAlignment = System.Drawing.ContentAlignment.MiddleRight;
			this.btnCsdData.UserEnabled = false;
			// 
			// GpVsaImportDataPanel
			// 
			this.Controls.Add(this.btnCsdData);
			this.Name = "GpVsaImportDataPanel";
			this.Controls.SetChildIndex(this.btnTrcData, 0);
			this.Controls.SetChildIndex(this.btnRecData, 0);
			this.Controls.SetChildIndex(this.btnCsdData, 0);
			this.Controls.SetChildIndex(this.m_selectedButton, 0);
			this.Controls.SetChildIndex(this.m_open, 0);
			this.ResumeLayout(false);
		}
		#endregion
       
        protected override void OnClickOpen(object sender, EventArgs e)
        {
            // While help mode is on, the click does nothing, not even the base open.
            if (AppHelpProvider.State)
            {
                return;
            }

            // If the load CSD pane is selected, we need to pop up the proper file dialog
            if ((m_saveRecallService != null) && (m_selectedButton == btnCsdData))
            {
                // The CSD import runs first, and base.OnClickOpen still runs afterwards for every
                // selection.
                m_saveRecallService.ImportDataFromFile(DataContainerType.SegmentedCSDW, 0);
            }

            base.OnClickOpen(sender, e);
        }
	}
}
