/*
 * Builds the general purpose VSA application view. The constructor first creates a view container
 * for each of up to five known measurements that the application provides, then connects each VSA
 * container back to this display. Creation must run before connection. It then registers an export
 * panel and a custom import panel, both with the panel provider and with the save/recall UI under
 * the application's name. Finally it hides the trace update button on the recall panel, if one is
 * registered.
 */
#region Using directives

using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.SA.AppCommon;
using Agilent.SA.Types;
using Agilent.SA.SchedulerInterfaces;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Common;
using Agilent.SA.Measurement;
using Agilent.SA.Measurements.VSA;
using Agilent.SA.Measurements.VSA.Display;
using Agilent.SA.Measurements.DemodDig;
using Agilent.SA.Measurements.DemodAna;
using Agilent.SA.Measurements.WlanDsss;
using Agilent.SA.Measurements.WlanOfdm;
using Agilent.SA.Measurements.Vector;
using Agilent.SA.UI.VSA.SoftPanels;
using Keysight.SA.Data;
using Keysight.SA.DisplayObject;

#endregion

namespace Agilent.SA.GPVSA
{
	public class GpVsaAppDisplay : ApplicationView
    {
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Creates the application view for general purpose VSA
        /// </summary>
        /// <param name="theStyle"></param>
        /// <param name="theApp"></param>
        public GpVsaAppDisplay(InstrumentStyle theStyle, IApplication theApp)
            : base(theStyle, theApp)
        {
            InitializeComponent();

            CreateMeasurementDisplay();
			ConnectMeasurementToDisplay();        // Connect display and measurement

            // The same panel instance is added to the provider and registered as the soft export
            // panel, keyed by the application name, so save/recall finds this app's panel.
            SoftPanel panel = new ExportDataPanel(DataDictionary, this);
            PanelBase.AppPanelProvider.Add(panel);
            ISaveRecallUI saveRecallUI = InstrumentServiceProvider.GetService<ISaveRecallService>() as ISaveRecallUI;
            saveRecallUI.Register(SaveRecallPanelType.SoftExportPanel, theApp.Name, panel);

            // A custom set import data panel
            panel = new GpVsaImportDataPanel(DataDictionary, this);
            PanelBase.AppPanelProvider.Add(panel);
            saveRecallUI.Register(SaveRecallPanelType.SoftImportPanel, theApp.Name, panel);

			InitializeRecallSoftPanel();
        }

		private void ConnectMeasurementToDisplay()
		{
			// With no application or no measurement list there is nothing to connect, so the
			// display is left unconnected.
			if ((Application == null) || (Application.Measurements == null))
			{
				return;
			}

			foreach (DictionaryEntry de in _measurementViews)
			{
				// Entries that are not VSA view containers cast to null here and are skipped.
				VsaMeasViewContainer vsaMeasView = de.Value as VsaMeasViewContainer;
				if (vsaMeasView != null)
				{
					vsaMeasView.ConnectMeasurementToDisplay(this);
				}
			}
		}

        /// <summary>
		/// Create new measurement to display specific to this instrument.
		/// </summary>
		private void CreateMeasurementDisplay()
		{
			if (Application == null)
			{
				return;
			}

			// Vector
			IMeasurement meas = Application.GetMeasurement(VectorMeasurement.MeasName);
			if (meas != null)
			{
				VectorMeasViewContainer container = new VectorMeasViewContainer(meas, this);
				AddView(meas, container);
				if (Application.CurrentMeasurement.Name == meas.Name)
				{
					_currentMeasView = container;
				}
			}

			// Digital Demod
			meas = Application.GetMeasurement(DemodDigMeasurement.MeasName);
			if (meas != null)
			{
				DemodDigMeasViewContainer container = new DemodDigMeasViewContainer(meas, this);
				this.AddView(meas, container);
				if (Application.CurrentMeasurement.Name == meas.Name)
				{
					this._currentMeasView = container;
				}
			}

			// Analog Demod
			meas = Application.GetMeasurement(DemodAnaMeasurement.MeasName);
			if (meas != null)
			{
				DemodAnaMeasViewContainer container = new DemodAnaMeasViewContainer(meas, this);
				AddView(meas, container);
				if (Application.CurrentMeasurement.Name == meas.Name)
				{
					_currentMeasView = container;
				}
			}

			// Wlan Dsss
			meas = Application.GetMeasurement(WlanDsssMeasurement.MeasName);
			if (meas != null)
			{
				WlanDsssMeasViewContainer container = new WlanDsssMeasViewContainer(meas, this);
				AddView(meas, container);
				if (Application.CurrentMeasurement.Name == meas.Name)
				{
					_currentMeasView = container;
				}
			}

			// Wlan Ofdm
			meas = Application.GetMeasurement(WlanOfdmMeasurement.MeasName);
			if (meas != null)
			{
				WlanOfdmMeasViewContainer container = new WlanOfdmMeasViewContainer(meas, this);
                AddView(meas, container);
				if (Application.CurrentMeasurement.Name == meas.Name)
				{
					_currentMeasView = container;
				}
			}

			// Set the current measurement to the selected container.
			if (_currentMeasView != null)
			{
				// This is set only when a created container matched the current measurement;
				// otherwise the active view is left as it was.
				ActiveMeasurementView = _currentMeasView;
			}
		}

		private VsaMeasViewContainer VsaMeasView
		{
			// Returns null when the current view is not a VSA container.
			get { return _currentMeasView as VsaMeasViewContainer; }
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Size = new System.Drawing.Size(800, 273);
            this.Name = "GpVsaAppDisplay";
            this.ResumeLayout(false);

        }
		#endregion

		private void InitializeRecallSoftPanel()
		{
			RecallPanel panel = 
				PanelBase.AppPanelProvider[typeof(RecallPanel)] as RecallPanel;
			// If no recall panel is registered, nothing is hidden.
			if (panel != null)
			{
				panel.TraceUpdateButton.Visible = false;
			}
		}

        protected override void ProcessModeSetup()
        {
            // Mode setup switches the soft panel container's context to the ModeSetupPanel.
            _softPanelContainer.SetContext(new SoftPanelActivationInfo(typeof(ModeSetupPanel)));
        }
    }
}
