#region Using directives

using System;
using System.Collections;
using System.Collections.Specialized;

using Keysight.SA.Data;
using Keysight.Ccl.Api.UI.Scpi;

using Xsa.Measurement.Core;

using Agilent.Physics;
using Agilent.SA.Types;
using Agilent.SA.Common;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurement;
using Agilent.SA.FrameworkInterfaces;
using Agilent.SA.EmbeddedScpiInterfaces;
using Agilent.SA.EmbeddedScpiCore;
using Agilent.SA.LogicalLicenseInterfaces;
using Agilent.SA.SchedulerInterfaces;
// these are for physics license checking
using Agilent.SA.Platform.View;
using Agilent.Sa.System;
using Agilent.SA.LogicalLicenses.Vsa;
using Agilent.SA.Measurements.Vector;
using Agilent.SA.Measurements.DemodAna;
using Agilent.SA.Measurements.DemodDig;
using Agilent.SA.Measurements.VSA;
using Agilent.SA.AppCommon;
using Agilent.SA.Visa;
using Agilent.SA.UI.VSA.Common;
using Agilent.SA.LicenseHandlerInterfaces;
using Agilent.SA.UI.VSA.SoftPanels;
#endregion

namespace Agilent.SA.GPVSA
{
    /// <summary>
    /// General purpose VSA application. It registers the Vector, Analog Demod and Digital Demod
    /// measurements. License state gates Digital Demod, the trace count and the playback, BBIQ and
    /// AFP/BFP flags.
    /// </summary>
    public class GpVsaApplication : VsaApplicationBase
    {
    	/// <summary>
    	/// These counts are written to the data dictionary before base.Initialize runs. The license
    	/// may later replace NUM_TRACES.
    	/// </summary>
    	private const int NUM_MARKERS = 12;
		private const int NUM_TRACES = 6;
		private const int NUM_DATAREGISTERS = 8;

    	private IMessageService _msgService;
        private bool _hasBeenLicensed;

		#region ctors and initialization
		/// <summary>
		/// set the application name to GPVSA.
		/// If we weren't required to maintain this old name, we would use something
		/// that better reflects our app's abilities. As an example the BTVSA app, sets its
		/// name as BTVSA, which is the app's name that matches the one used in the app shortcut
		/// </summary>
		public GpVsaApplication()
		{
			// Keep this in step with the "GPVSA" literal used for the license subscription and
			// query, and with the name passed to Start in GpVsaMainForm.
			base.ApplicationName = "GPVSA";  // AppConfig.xml will point to the app under this name
            HelpContext = 3535;
		}

        public override void Initialize(IApplicationInfo appInfo, string measName)
        {
            IPhysicsRequestFactories factories = InstrumentServiceProvider.GetService<IPhysicsRequestFactories>();
            PhysicsRequestFactory saPhysFac = factories.SAPhysicsRequestFactory;

            // Must come before base.Initialize so the marker, trace and register counts are
            // already in the dictionary.
            InitVsaApplicationCommon(DataDictionary);
			base.Initialize(appInfo, measName);

			using(StateFactoryManager stateMgr = new StateFactoryManager(DataDictionary, this._scpiExtender))
			{	// true = remove this state factory when stateMgr is disposed.
				stateMgr.Add(new AppStateFactory(this), true);
			}

		    _msgService = InstrumentServiceProvider.GetService<IMessageService>();

			// No measurement has been added yet, so the digital demod step finds nothing. This
			// first call still sets the licensed trace count, the one time it is written, and the
			// feature flags.
			SetMeasurementLicense();

            bool physicsAmpcorAvail = false;
            // Ampcor support stays false when the platform database has no PhysicsAmpcorAvail
            // entry.
            Hashtable h = DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
            if (h.Contains("PhysicsAmpcorAvail"))
            {
                physicsAmpcorAvail = (bool)h["PhysicsAmpcorAvail"];
            }

            // Each measurement gets its own config instance, with identical settings.
            VsaBaseMeasConfig cfg1 = new VsaBaseMeasConfig(DataDictionary, NameStringApp.BbiqEnabled);
            cfg1.SupportAmpcor = physicsAmpcorAvail;
            cfg1.SupportExternalMixing = true;
            VectorMeasurement vect = new VectorMeasurement(saPhysFac, this, _msgService, cfg1);
            AddMeasurement(vect.Name, vect);

            VsaBaseMeasConfig cfg2 = new VsaBaseMeasConfig(DataDictionary, NameStringApp.BbiqEnabled);
            cfg2.SupportAmpcor = physicsAmpcorAvail;
            cfg2.SupportExternalMixing = true;
            DemodAnaMeasurement demodana = new DemodAnaMeasurement(saPhysFac, this, _msgService, cfg2);
            AddMeasurement(demodana.Name, demodana);

            VsaBaseMeasConfig cfg3 = new VsaBaseMeasConfig(DataDictionary, NameStringApp.BbiqEnabled);
            cfg3.SupportAmpcor = physicsAmpcorAvail;
            cfg3.SupportExternalMixing = true;
            DemodDigMeasurement demoddig = new DemodDigMeasurement(saPhysFac, this, _msgService, cfg3);
            AddMeasurement(demoddig.Name, demoddig);

            // vect is the fallback when measName selects no other measurement.
            SetDefaultOrSelectedMeasurement(vect, measName);
            InitializeParameterSharing();

            // Need to do this after the measurement has been added to the application
            // Otherwise a null object gets sent as an argument when adding streaming monitors
            try
            {
                ILogicalLicenseHandler licensehandler = LicenseHandlerHelper.GetLicenseHandler();
                licensehandler.Subscribe("GPVSA", new EventHandler(GpVsaLicense_StateChanged));
                // Run again now that DemodDig is registered, so its enable state is applied.
                SetMeasurementLicense();
            }
            catch
            {
                // something is not right, turn off physics license handling for now.
                // nothing we can do about it.
            }

            // Must follow AddMeasurement, so every measurement is in the container when it is
            // connected.
            VxaUxaUtil.ConnectMeasToDisplay(_measurementContainer);
		}

    	private void InitVsaApplicationCommon(IDataDictionary dict)
    	{
			dict[NameStringMarker.NumMarkers] = NUM_MARKERS;
			dict[NameStringTrace.NumTraces] = NUM_TRACES;
			dict[NameStringApp.NumDataRegisters] = NUM_DATAREGISTERS;
    		// The register count and the register step use the same constant, and must stay equal.
    		dict[NameStringApp.StepDataRegisters] = new DataRegistersStep(NUM_DATAREGISTERS);
    	}

		/// <summary>
		/// Configure the input list AFTER the license key is checked.
		/// </summary>
		private void EnableMeasurement(IMeasurement meas, bool enable, ArrayList listEnable, ArrayList listDisable)
		{
			// A null measurement goes into neither list.
			if (meas == null)
				return;

			if (enable)
				listEnable.Add(meas);
			else listDisable.Add(meas);
		}

        /// <summary>
        /// Get license status for this application.
        /// </summary>
        private ILogicalLicenseInfo GetLicenseInfo
        {
            get
            {
                try
                {
                    // Get the reference to the Serial License Handler instance
                    ILogicalLicenseHandler licensehandler = LicenseHandlerHelper.GetLicenseHandler();
                    // Query if this app has logical licenses, we syn name with app name
                    return licensehandler.GetLicenseInfo("GPVSA");
                }
                catch
                {
                    // Any failure counts as no license info, and SetMeasurementLicense then falls
                    // back to GpVsaLicenses.Empty().
                    return null;
                }
            }
        }

        /// <summary>
        /// For the specified license key, determine the feature set (e.g. feature
        /// options) for the application and in turn setup the Measurements and
        /// Data Dictionary based on those options. 
        /// This method gets called during initialization of the application and also
        /// when the license key is updated, thus it must re-enable / disable features
        /// where required. 
        /// </summary>
        private void SetMeasurementLicense()
        {
            SetMeasurementLicense(GetLicenseInfo);
        }

        /// <summary>
        /// For the specified license key, determine the feature set (e.g. feature
        /// options) for the application and in turn setup the Measurements and
        /// Data Dictionary based on those options. 
        /// This method gets called during initialization of the application and also
        /// when the license key is updated, thus it must re-enable / disable features
        /// where required. 
        /// </summary>
        private void SetMeasurementLicense(ILogicalLicenseInfo info)
        {
            // default license is NONE (no demod licenses, DD opt 1)...
            GpVsaLicenses licenses = GpVsaLicenses.Empty()
                ;

            // ...and is replaced by the real license if we are granted
            var property = (info != null ? info.Property : null) as ILogicalLicenseProperty<GpVsaLicenses>;
            // The real license applies only when info exists, its State is true and its property
            // carries GpVsaLicenses. Otherwise the empty defaults stay.
            if ((info != null) && info.State && (property != null))
            {
                licenses = property.Value;
            }

            IMeasurement meas;
            // Build the parameters for VEnableInputMeasurement command.
            ArrayList listEnable = new ArrayList();
            ArrayList listDisable = new ArrayList();

            meas = GetMeasurement(DemodDigMeasurement.MeasName);    // opt 005
            if (meas != null)
            {
                EnableMeasurement(meas, licenses.IsDigDemod, listEnable, listDisable);
            }

            // Enable runs before disable. Both are called even when their list is empty.
            EnableMeasurements(listEnable);
            DisableMeasurements(listDisable);

            // hack for the xsa bug: need to set license channel count before changing to another measurement.
            if (!_hasBeenLicensed)
            {
                DataDictionary[NameStringTrace.NumTraces] = licenses.NumTraces;
            }
            
            (DataDictionary[NameStringApp.PlaybackEnabled] as IBooleanParameter).Value = licenses.IsPlayback;
            (DataDictionary[NameStringApp.BbiqEnabled] as IBooleanParameter).Value = licenses.IsBbiq;
            (DataDictionary[NameStringApp.VxaAFPEnabled] as IBooleanParameter).Value = licenses.IsAFP;
            (DataDictionary[NameStringApp.VxaBFPEnabled] as IBooleanParameter).Value = licenses.IsBFP; 
            
            (DataDictionary[NameStringApp.LicenseLevel] as IEnumParameter).Value = (AppLicenseLevel)Math.Max((int)licenses.Level - 1, 0);

            // Set only after the first pass completes, which is what limits the trace count write
            // to that pass.
            _hasBeenLicensed = true;
		}

        /// <summary>
        /// Base class implementation of Preset() must be called for IEEE488 command recall.  If
        /// not it throws an exception attempting to load "Bootup CommandList".
        /// </summary>
        bool _isPresetting = false;
        /// <summary>
        /// The _isPresetting flag blocks re-entry here and also in RecallState. The finally block
        /// clears it even when base.Preset throws. The license is applied again after the base
        /// preset, so the license-derived flags and measurement enables are written last.
        /// </summary>
        public override void Preset(bool ieee)
        {
            // Don't allow reentrant calls to this method.
            if (_isPresetting)
                return;

            // This method can be called before the measurement has set an event handler.
            // Ignore the call if the measurement is presetting.
            VsaMeasurementBase vsaMeasBase = this.CurrentMeasurement as VsaMeasurementBase;
            if (vsaMeasBase != null && vsaMeasBase.IsMeasPresetting)
                return;

            try
            {
                _isPresetting = true;
                base.Preset(ieee);
                SetMeasurementLicense();
            }
            finally
            {
                _isPresetting = false;
            }
        }

        private void InitializeParameterSharing()
        {
            //The NameValueCollection entries are: App parameter name, measurement name,
            //measurement parameter name and readonly
            NameValueCollection sharingList = VsaMeasurementBase.SharingCollection(this.DataDictionary);
            // Each shared parameter is registered with the same fixed SharingInfo flags.
            foreach (string appParameterName in sharingList.Keys)
            {
                _sharingTable.Add(appParameterName, new SharingInfo(sharingList[appParameterName], null, true, true, null));
            }

            // Must run after all measurements are added, since they are named in the sharing list.
            StateSharing.Configure(this, _sharingTable);
        }

        #endregion

        #region event handlers

        private void GpVsaLicense_StateChanged(object sender, EventArgs e)
        {
            // Events that do not carry LogicalLicenseChangedEventArgs are ignored.
            LogicalLicenseChangedEventArgs args = e as LogicalLicenseChangedEventArgs;
            if (args != null)
            {
                SetMeasurementLicense(args.Info);
            }
        }

        #endregion

        private VsaMeasurementBase VsaMeas
        {
            get { return CurrentMeasurement as VsaMeasurementBase; }
        }

        /// <summary>
        /// Add Application specific SCPI commands overrides base class method.
        /// - This method is where specific apps add their commands once
        /// they are made part of the Framework. The commands then come and go as per
        /// the application activation but the SCPI branches need to be added just once so
        /// we do it in the Initialize() method.
        /// </summary>
        private FastCapture _fastCapture;
        protected override void AddScpi(ScpiTree theTree)
	    {
            base.AddScpi(theTree);

            base.AddInitPauResCommands(theTree);

            // A new FastCapture is created on every AddScpi call and replaces the previous one in
            // the field.
            _fastCapture = new FastCapture();
            _fastCapture.AddScpi(theTree, this);
        }

        /// <summary>
        /// Base class implementation. Start is happening because user hit Start, it happens because
        /// of modulation scheme change, modulation filter changed, whatever.
        /// </summary>
        protected override void DoStart()
        {
			// For some reason, base VSA app explicitly turns this off on every measurement.
			IRelativeAmplitudeParameter extGainPreampDb = DataDictionary["ExtGainPreampDb"] as IRelativeAmplitudeParameter;
			// On every start, only the preamp gain stays enabled and the selector is forced to
			// Preamp. Parameters missing from the dictionary are skipped.
			if (extGainPreampDb != null)
			{
				extGainPreampDb.Enabled = true;
			}

			IRelativeAmplitudeParameter extGainMsDb = DataDictionary["ExtGainMsDb"] as IRelativeAmplitudeParameter;
			if (extGainMsDb != null)
			{
				extGainMsDb.Enabled = false;
			}

			IRelativeAmplitudeParameter extGainBtsDb = DataDictionary["ExtGainBtsDb"] as IRelativeAmplitudeParameter;
			if (extGainBtsDb != null)
			{
				extGainBtsDb.Enabled = false;
			}

			IRelativeAmplitudeParameter extGainMsLossDb = DataDictionary["ExtGainMsLossDb"] as IRelativeAmplitudeParameter;
			if (extGainMsLossDb != null)
			{
				extGainMsLossDb.Enabled = false;
			}

			IRelativeAmplitudeParameter extGainBtsLossDb = DataDictionary["ExtGainBtsLossDb"] as IRelativeAmplitudeParameter;
			if (extGainBtsLossDb != null)
			{
				extGainBtsLossDb.Enabled = false;
			}

			IEnumParameter extGainEnum = DataDictionary["ExtGainEnum"] as IEnumParameter;
			if (extGainEnum != null)
			{
				extGainEnum.Value = ExtGain.Preamp;
			}

			// This needs to happen before starting the measurement, but after measurement parameters have been updated.
			SetAmplitudeCorrectionStates(true);
            base.DoStart();
        }

        protected override void DoStop()
        {
			// This needs to happen before stopping the measurement, but after measurement parameters have been updated.
			SetAmplitudeCorrectionStates(false);
            base.DoStop();
        }

        /// <summary>
        /// Prevent reentrancy in apps that refer to themselves when handling state/mode changes of other apps.
        /// </summary>
        public override void RecallState(IDataDictionary dictionary, Hashtable data)
        {
            // Don't allow reentrant calls
            if (_isPresetting)
                return;

            base.RecallState(dictionary, data);
        }
	}
}
