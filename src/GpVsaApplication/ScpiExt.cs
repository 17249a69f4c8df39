/*
 * Adds three SCPI nodes for fast capture (initiate, abort and fetch) and implements their handlers
 * against the current VSA measurement's hardware. AddScpi must run first, because it stores the
 * application and data dictionary that every handler reads. Initiate rewinds the shared
 * FastCapturePointer to zero, stops the normal measurement and starts a capture of
 * FastCaptureLength points. Each fetch waits for the capture to finish, reads FastCaptureBlock
 * points from the pointer and advances it, so successive fetches walk through the capture. Abort
 * stops the hardware and rewinds the pointer.
 */
using Agilent.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements.VSA;
using Agilent.SA.UI.VSA.Common;
using System;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Gui;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.GPVSA
{
	using Common = Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources;

	public class FastCapture : Agilent.SA.Measurements.VSA.VsaMeasInterfaceBase
	{
		Agilent.SA.Application.ApplicationBase _app;
		IDataDictionary _data;
		/// <summary>
		/// Each poll sleeps 100 ms, so ten polls put out one wait trace line about every second.
		/// </summary>
		const int NUM_LOOPS_PER_TRACE = 10;

		private delegate void OverlappedOperationDelegate(OverlappedOperationEvent ooEvent);
		private delegate void VoidCommandDelegate();
		private delegate ListValue ListQueryDelegate();

		public FastCapture() : base("")
		{
		}


		/// <summary>
		/// Commands are registered when the hardware is fitted or is available as an upgrade. Each
		/// node is added only if the tree lacks it, so calling this again adds no duplicates.
		/// </summary>
		public void AddScpi(ScpiTree theTree, Agilent.SA.Application.ApplicationBase app)
		{
			_app = app;
			_data = _app.DataDictionary;
			// If the hardware is installed, enable the fast capture commands
			if (Agilent.SA.Application.FastCaptureCommon.IsFastCaptureHWAvailable(_data) ||
				Agilent.SA.Application.FastCaptureCommon.IsFastCaptureAvailableForUpgrade(_data))
			{
				if (theTree.FindNode("INITiate:FCAPture") == null)
					Agilent.SA.Measurements.VSA.MeasUtil.AddScpiNode(theTree.Root,
						"INITiate:FCAPture", CreateInitFastCaptCommand(), null);
				if (theTree.FindNode("SENSe:FCAPture:ABORt") == null)
					Agilent.SA.Measurements.VSA.MeasUtil.AddScpiNode(theTree.Root,
						"[:SENSe]:FCAPture:ABORt", CreateFastCaptAbortCommand(), null);
				if (theTree.FindNode("FETCh:FCAPture") == null)
					Agilent.SA.Measurements.VSA.MeasUtil.AddScpiNode(theTree.Root,
						"FETCh:FCAPture", null, CreateFetchFastCaptQuery());
			}
		}

		private Agilent.SA.Measurements.VSA.VsaMeasurementBase CurrentVsaMeas
		{
			// This is null when the current measurement is not VSA-based, which the handlers
			// report as a measurement that has not been initiated.
			get { return _app.CurrentMeasurement as Agilent.SA.Measurements.VSA.VsaMeasurementBase; }
		}

		private IMessageService MessageService { get { return InstrumentServiceProvider.GetService<IMessageService>(); } }

		private static string CommResourceString(System.Enum customEnum)
		{
			// Turns a status enum into its message text in the current UI culture, for the
			// exceptions thrown by the fetch query.
			return GuiStatusSystem.LookupStatusMessage(customEnum, CultureInfo.CurrentUICulture);
		}

		public ScpiCommand CreateInitFastCaptCommand()
		{
			// The overlapped-operation setting hands FastCaptureInitiate the event that it signals
			// once the capture has started.
			OverlappedOperationUIAction uiAction = new OverlappedOperationUIAction(
				new OverlappedOperationDelegate(this.FastCaptureInitiate), null,
				new IScpiSetting[] { OverlappedOperationEventDataElement.Instance });
			return new ScpiCommand(null, uiAction);
		}

		public ScpiCommand CreateFastCaptAbortCommand()
		{
			CommandUIAction uiAction = new CommandUIAction(new VoidCommandDelegate(this.FastCaptureAbort), null, null);
			return new ScpiCommand(null, uiAction);
		}

		public ScpiQuery CreateFetchFastCaptQuery()
		{
			ListParameter param = Agilent.SA.Application.ScpiListQuery.ListQueryParameter;
			ListDataElement dataElt = param.DataElement;

			QueryUIAction uiAction = new QueryUIAction(new ListQueryDelegate(this.FastCaptureFetch),
				dataElt, new IScpiSetting[0]);
			return new ScpiQuery(null, uiAction, new ScpiParameter[] { param });
		}

		private void FastCaptureInitiate(OverlappedOperationEvent ooEvent)
		{
			TracePrint(TraceLevel.Info, "FastCapt:  FastCaptureInitiate() begin");

			Agilent.SA.Measurements.VSA.VsaMeasurementBase vsa = CurrentVsaMeas;
			// The two commands report problems by posting an error and returning, whereas the
			// fetch query throws, so a failed query returns no data.
			if (vsa == null)
			{
				MessageService.PostErrorMsg(ScpiStatusNumber.SettingsConflict, Common.MeasurementHasNotBeenInitiated);
				return;
			}
			if (!vsa.Hardware.FastCaptSupported)
			{
				MessageService.PostErrorMsg(ScpiStatusNumber.HardwareMissing, Common.OptionNotInstalledAndLicensed);
				return;
			}
			// A capture that is still running is aborted before the new one is started.
			if (vsa.Hardware.FastCaptureInProcess)
			{
				vsa.Hardware.AbortFastCapt();
			}

			IIntParameter ptr = _data.SafeGet<IIntParameter>(Agilent.SA.Measurements.VSA.NameStringFastCapt.FastCapturePointer);
			// Rewinds the read position so the first fetch after this capture reads from point
			// zero.
			ptr.Value = 0;

			int length = (_data[Agilent.SA.Measurements.VSA.NameStringFastCapt.FastCaptureLength] as IIntParameter).Value;

			TracePrint(TraceLevel.Info, "FastCapt:  FastCaptureInitiate() cont mode false");
			// Continuous mode is turned off, and the measurement is reinitialized, restarted and
			// then stopped, so it is idle with current settings when the capture starts.
			_app.ContinuousMode.Value = false;
			TracePrint(TraceLevel.Info, "FastCapt:  FastCaptureInitiate() meas init");
			vsa.Measurement.SetForceInitialize();
			vsa.AbortAndRestart();
			TracePrint(TraceLevel.Info, "FastCapt:  FastCaptureInitiate() meas stop");
			vsa.Measurement.Stop();

			TracePrint(TraceLevel.Info, "FastCapt:  FastCaptureInitiate() Starting fast capture");
			vsa.Hardware.StartFastCapt(length);
			vsa.MessageService.SetStatusBit(Agilent.SA.Types.StatusOperation.Measuring);

			// The overlapped operation is signalled as soon as the capture runs, before this
			// method waits for it to finish. The Measuring status bit stays set until the loop
			// below ends.
			if (ooEvent != null)
				ooEvent.Set();

			int loops = NUM_LOOPS_PER_TRACE;
			// Blocks here, polling every 100 ms, until the hardware reports the capture done.
			while (!vsa.Hardware.FastCaptureDone)
			{
				Thread.Sleep(100);
				if (--loops == 0)
				{
					loops = NUM_LOOPS_PER_TRACE;
					TracePrint(TraceLevel.Info, "FastCapt: FastCaptureInitiate() waiting for capture to complete");
				}
			}
			vsa.MessageService.ClearStatusBit(Agilent.SA.Types.StatusOperation.Measuring);
			TracePrint(TraceLevel.Info, "FastCapt: FastCaptureInitiate() exit after {0} sec", loops / 10d);
		}

		private void FastCaptureAbort()
		{
			Agilent.SA.Measurements.VSA.VsaMeasurementBase vsa = CurrentVsaMeas;
			if (vsa == null)
			{
				MessageService.PostErrorMsg(ScpiStatusNumber.SettingsConflict, Common.MeasurementHasNotBeenInitiated);
				return;
			}
			if (!vsa.Hardware.FastCaptSupported)
			{
				MessageService.PostErrorMsg(ScpiStatusNumber.HardwareMissing, Common.OptionNotInstalledAndLicensed);
				return;
			}

			IIntParameter ptr = _data.SafeGet<IIntParameter>(Agilent.SA.Measurements.VSA.NameStringFastCapt.FastCapturePointer);
			// Unlike initiate, abort leaves the measurement and continuous mode as they are; it
			// only stops the hardware and rewinds the pointer.
			vsa.Hardware.AbortFastCapt();
			ptr.Value = 0;
		}


		private ListValue FastCaptureFetch()
		{
			TracePrint(TraceLevel.Info, "FastCapt: FastCaptureFetch() begin");

			Agilent.SA.Measurements.VSA.VsaMeasurementBase vsa = CurrentVsaMeas;
			if (vsa == null)
			{
				string str = CommResourceString(Common.MeasurementHasNotBeenInitiated);
				throw new InstrumentException(ScpiStatusNumber.SettingsConflict, Keysight.SA.Data.Resources.String0000, str);
			}
			if (!vsa.Hardware.FastCaptSupported)
			{
				string str = CommResourceString(Common.OptionNotInstalledAndLicensed);
				throw new InstrumentException(ScpiStatusNumber.HardwareMissing, Keysight.SA.Data.Resources.String0000, str);
			}

			int loops = NUM_LOOPS_PER_TRACE;
			// A fetch sent while the capture is running waits here until it finishes.
			while (!vsa.Hardware.FastCaptureDone)
			{
				Thread.Sleep(100);
				if (--loops == 0)
				{
					loops = NUM_LOOPS_PER_TRACE;
					TracePrint(TraceLevel.Info, "FastCapt: FastCaptureFetch() waiting for capture to complete");
				}
			}
			// If the hardware no longer reports a capture in process, the fetch fails with a
			// stale-data error instead of reading.
			if (!vsa.Hardware.FastCaptureInProcess)
			{
				throw new InstrumentException(ScpiStatusNumber.DataCorruptOrStale, Keysight.SA.Data.Resources.String0000, " Measurement data is not available.");
			}

			IIntParameter ptr = (_data[Agilent.SA.Measurements.VSA.NameStringFastCapt.FastCapturePointer] as IIntParameter);
			int retrieved = ptr.Value;
			int capCnt = (_data[Agilent.SA.Measurements.VSA.NameStringFastCapt.FastCaptureBlock] as IIntParameter).Value;

			TracePrint(TraceLevel.Info, "FastCapt: FastCaptureFetch() reading {0} points starting at point {1}", capCnt, ptr);

			// ReadFastCapt advances retrieved past the points it read. Example: with the pointer
			// at 2000 and a block of 500, a full read leaves retrieved at 2500, and the next fetch
			// starts there.
			ListValue response = new ListValue(vsa.Hardware.ReadFastCapt(ref retrieved, capCnt));

			// A short read, for example retrieved ending at 2300, posts an error but still returns
			// the points and moves the pointer to 2300.
			if (retrieved != ptr.Value + capCnt)
			{
				MessageService.PostErrorMsg(ScpiStatusNumber.ExecutionError, Common.InvalidArgument);
			}
			ptr.Value = retrieved;

			TracePrint(TraceLevel.Info, "FastCapt: FastCaptureFetch() end");
			return response;
		}
	}
}
