// Stand-in for the analyzer framework: services, application bases, measurements, licences and hardware.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agilent.Physics;
using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurement;
using Agilent.SA.Measurements.VSA;
using Agilent.SA.Serialize;
using Agilent.SA.Types;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.InstInterfaces
{
	public enum InstrumentStyle { Software }
	public enum ScpiStatusNumber { UndefinedHeader = -113, ExecutionError = -200, SettingsConflict = -221, DataCorruptOrStale = -230, HardwareMissing = -241 }

	public class InstrumentException : Exception
	{
		public InstrumentException(ScpiStatusNumber number, string format, params object[] args) : base(string.Format(format, args).Trim()) { Number = number; }
		public ScpiStatusNumber Number { get; }
	}

	public interface IApplication
	{
		string Name { get; }
		IDataDictionary DataDictionary { get; }
		IList<IMeasurement> Measurements { get; }
		IMeasurement CurrentMeasurement { get; }
		IMeasurement GetMeasurement(string name);
		event EventHandler CurrentMeasurementChanged;
	}

	public static class InstrumentServiceProvider
	{
		static Dictionary<Type, object> _services = new Dictionary<Type, object>();
		public static T GetService<T>() => _services.TryGetValue(typeof(T), out object s) ? (T)s : default(T);
		internal static void Reset() => _services = new Dictionary<Type, object>();
		internal static void Register<T>(T service) => _services[typeof(T)] = service;
	}

	public interface IMessageService { void PostErrorMsg(ScpiStatusNumber number, Enum message); void SetStatusBit(StatusOperation bit); void ClearStatusBit(StatusOperation bit); }

	public class MessageService : IMessageService
	{
		readonly Queue<string> _errors = new Queue<string>();
		public StatusOperation? Status { get; private set; }
		public void PostErrorMsg(ScpiStatusNumber number, Enum message) => Post((int)number, Keysight.Ccl.Api.UI.Gui.GuiStatusSystem.LookupStatusMessage(message, System.Globalization.CultureInfo.CurrentUICulture));
		public void SetStatusBit(StatusOperation bit) => Status = bit;
		public void ClearStatusBit(StatusOperation bit) => Status = null;
		internal void Post(int number, string text) { string error = number + ",\"" + text + "\""; _errors.Enqueue(error); Console.WriteLine(error); }
		internal string NextError() => _errors.Count > 0 ? _errors.Dequeue() : "0,\"No error\"";
	}

	public enum SaveRecallPanelType { SoftImportPanel, SoftExportPanel }
	public interface ISaveRecallService { void ImportDataFromFile(DataContainerType type, int index); }
	public interface ISaveRecallUI { void Register(SaveRecallPanelType type, string appName, SoftPanel panel); SoftPanel GetPanel(SaveRecallPanelType type, string appName); }

	public class SaveRecallService : ISaveRecallService, ISaveRecallUI
	{
		readonly Dictionary<string, SoftPanel> _panels = new Dictionary<string, SoftPanel>();
		public List<string> Imports { get; } = new List<string>();
		public void Register(SaveRecallPanelType type, string appName, SoftPanel panel) => _panels[type + "/" + appName] = panel;
		public SoftPanel GetPanel(SaveRecallPanelType type, string appName) => _panels.TryGetValue(type + "/" + appName, out SoftPanel p) ? p : null;
		public void ImportDataFromFile(DataContainerType type, int index) { string request = "ImportDataFromFile " + type + " " + index; Imports.Add(request); Console.WriteLine(request); }
	}
}

namespace Agilent.SA.Serialize { public enum DataContainerType { Trace, DataRegister, SegmentedCSDW } }
namespace Agilent.SA.Common { public interface IApplicationInfo { string Name { get; } } }

namespace Agilent.Physics
{
	public class PhysicsRequestFactory { }
	public interface IPhysicsRequestFactories { PhysicsRequestFactory SAPhysicsRequestFactory { get; } }
	public class PhysicsRequestFactories : IPhysicsRequestFactories { public PhysicsRequestFactory SAPhysicsRequestFactory { get; } = new PhysicsRequestFactory(); }
}

namespace Agilent.SA.Measurement
{
	public interface IMeasurement { string Name { get; } string ScpiName { get; } bool Enabled { get; set; } }
}

namespace Agilent.SA.LogicalLicenseInterfaces
{
	public interface ILogicalLicenseInfo { bool State { get; } object Property { get; } }
	public interface ILogicalLicenseProperty<T> { T Value { get; } }
	public interface ILogicalLicenseHandler { ILogicalLicenseInfo GetLicenseInfo(string name); void Subscribe(string name, EventHandler handler); }
	public class LogicalLicenseChangedEventArgs : EventArgs { public ILogicalLicenseInfo Info { get; } }
}

namespace Agilent.SA.LicenseHandlerInterfaces
{
	using Agilent.SA.LogicalLicenseInterfaces;

	public static class LicenseHandlerHelper { public static ILogicalLicenseHandler GetLicenseHandler() => new RefusingLicenseHandler(); }

	// The analyzer's licence server is not here: this one refuses every licence and never grants one later.
	internal class RefusingLicenseHandler : ILogicalLicenseHandler, ILogicalLicenseInfo
	{
		public bool State => false;
		public object Property => null;
		public ILogicalLicenseInfo GetLicenseInfo(string name) => this;
		public void Subscribe(string name, EventHandler handler) { }
	}
}

namespace Agilent.SA.LogicalLicenses.Vsa
{
	public class GpVsaLicenses
	{
		public bool IsDigDemod, IsPlayback, IsBbiq, IsAFP, IsBFP;
		public int NumTraces = 4;
		public AppLicenseLevel Level;
		public static GpVsaLicenses Empty() => new GpVsaLicenses();
	}
}

namespace Agilent.SA.EmbeddedScpiCore
{
	public class StateFactoryManager : IDisposable
	{
		public StateFactoryManager(IDataDictionary data, object scpiExtender) { }
		public List<object> Factories { get; } = new List<object>();
		public void Add(object factory, bool removeOnDispose) => Factories.Add(factory);
		public void Dispose() { }
	}
}

namespace Agilent.SA.FrameworkInterfaces { public class DataRegistersStep { public DataRegistersStep(int count) { Count = count; } public int Count { get; } } }
namespace Agilent.SA.Platform.View { public static class VxaUxaUtil { public static object Connected; public static void ConnectMeasToDisplay(object measurements) => Connected = measurements; } }

namespace Agilent.SA.SchedulerInterfaces
{
	public class SharingInfo { public SharingInfo(string measName, List<string> a, bool readOnly, bool b, List<string> c) { MeasName = measName; } public string MeasName { get; } }
	public static class StateSharing { public static Hashtable Table; public static void Configure(ApplicationBase app, Hashtable table) => Table = table; }
}

namespace Agilent.SA.Application
{
	public class ApplicationInfo : Agilent.SA.Common.IApplicationInfo { public ApplicationInfo(string name) { Name = name; } public string Name { get; } }
	public class AppStateFactory { public AppStateFactory(ApplicationBase app) { } }
	public static class ScpiListQuery { public static ListParameter ListQueryParameter => new ListParameter(); }

	public static class FastCaptureCommon
	{
		public static bool IsFastCaptureHWAvailable(IDataDictionary data) => Platform.Has(data, "FastCaptureHW");
		public static bool IsFastCaptureAvailableForUpgrade(IDataDictionary data) => Platform.Has(data, "FastCaptureUpgradable");
	}

	public static class Platform
	{
		// The analyzer's fitted hardware, read from a key=value file: Platform.txt beside the program, or the file that XSA_PLATFORM names.
		public static Hashtable Load()
		{
			string file = Environment.GetEnvironmentVariable("XSA_PLATFORM") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Platform.txt");
			Hashtable table = new Hashtable();
			foreach (string[] kv in File.ReadAllLines(file).Select(l => l.Split('=')).Where(kv => kv.Length == 2))
				table[kv[0].Trim()] = bool.Parse(kv[1].Trim());
			return table;
		}

		internal static bool Has(IDataDictionary data, string key) => data.SafeGet<Hashtable>("PlatformDatabase").SafeGet<bool>(key);
	}

	public class ApplicationBase : IApplication
	{
		readonly Hashtable _saved = new Hashtable();
		protected object _scpiExtender;
		protected Hashtable _sharingTable = new Hashtable();
		protected List<IMeasurement> _measurementContainer = new List<IMeasurement>();

		public ApplicationBase()
		{
			DataDictionary["PlatformDatabase"] = Platform.Load();
			ContinuousMode = Param(new BooleanParameter("ContinuousMode", true));
		}

		public string ApplicationName { get; set; }
		public string Name => ApplicationName;
		public int HelpContext { get; set; }
		public IDataDictionary DataDictionary { get; } = new DataDictionary();
		public IBooleanParameter ContinuousMode { get; }
		public IList<IMeasurement> Measurements => _measurementContainer;
		public IMeasurement CurrentMeasurement { get; private set; }
		public event EventHandler CurrentMeasurementChanged;

		protected T Param<T>(T parameter) where T : IParameter { DataDictionary[parameter.Name] = parameter; return parameter; }
		public virtual void Initialize(Agilent.SA.Common.IApplicationInfo appInfo, string measName) { }
		public void AddMeasurement(string name, IMeasurement meas) => _measurementContainer.Add(meas);
		public IMeasurement GetMeasurement(string name) => _measurementContainer.Find(m => m.Name == name);
		public void EnableMeasurements(ArrayList list) { foreach (IMeasurement m in list) m.Enabled = true; }
		public void DisableMeasurements(ArrayList list) { foreach (IMeasurement m in list) m.Enabled = false; }
		public void SetDefaultOrSelectedMeasurement(IMeasurement def, string measName) => SelectMeasurement((measName == null ? null : GetMeasurement(measName)) ?? def);

		public void SelectMeasurement(IMeasurement meas)
		{
			if (!meas.Enabled) throw new InstrumentException(ScpiStatusNumber.SettingsConflict, "{0} is not licensed", meas.Name);
			CurrentMeasurement = meas;
			CurrentMeasurementChanged?.Invoke(this, EventArgs.Empty);
		}

		IEnumerable<IParameter> Parameters => ((DataDictionary)DataDictionary).Items.Values.OfType<IParameter>().ToList();
		public virtual void Preset(bool ieee) { foreach (IParameter p in Parameters) p.Reset(); }
		public virtual void RecallState(IDataDictionary dictionary, Hashtable data) { foreach (DictionaryEntry e in data) if (dictionary[(string)e.Key] is IParameter p) p.ObjValue = e.Value; }
		protected internal virtual void DoStart() => (CurrentMeasurement as VsaMeasurementBase)?.Measurement.Start();
		protected internal virtual void DoStop() => (CurrentMeasurement as VsaMeasurementBase)?.Measurement.Stop();

		protected internal virtual void AddScpi(ScpiTree tree)
		{
			MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();
			tree.Add("*RST", s => Preset(true), null);
			tree.Add("*SAV", s => _saved[int.Parse(s)] = Parameters.ToDictionary(p => p.Name, p => p.ObjValue), null);
			tree.Add("*RCL", s => RecallState(DataDictionary, new Hashtable((IDictionary)_saved[int.Parse(s)] ?? new Hashtable())), null);
			foreach (IMeasurement m in _measurementContainer) tree.Add(":CONFigure:" + m.ScpiName, s => SelectMeasurement(m), null);
			tree.Add(":CONFigure", null, () => new string(CurrentMeasurement.ScpiName.TakeWhile(char.IsUpper).ToArray()));
			tree.Add(":SYSTem:ERRor[:NEXT]", null, messages.NextError);
		}

		protected void AddParameterScpi(ScpiTree tree, string path, IParameter p) => tree.Add(path, s => p.ObjValue = s, () => p.ObjValue);
		protected void AddInitPauResCommands(ScpiTree tree) { tree.Add(":INITiate:PAUSe", s => DoStop(), null); tree.Add(":INITiate:RESume", s => DoStart(), null); }
	}
}

namespace Agilent.SA.Measurements
{
	public static class IFPathStateHelpers
	{
		public static bool IsWBDIF255MHz(IDataDictionary data) => Agilent.SA.Application.Platform.Has(data, "WBDIF255MHz");
		public static bool IsWBPathExtended(IDataDictionary data) => Agilent.SA.Application.Platform.Has(data, "WBPathExtended");
		public static bool IsWBDIF85MHz(Hashtable table) => table.SafeGet<bool>("WBDIF85MHz");
		public static bool IsWBDIF125MHz(Hashtable table) => table.SafeGet<bool>("WBDIF125MHz");
	}
}

namespace Agilent.SA.Measurements.VSA
{
	public enum AppLicenseLevel { Basic, Standard, Advanced }
	public enum ExtGain { None, Preamp, MS, BTS }
	public enum SpectrumOrderType { SpectrumNormal, SpectrumInverted }
	public enum FixedEQMode { FixedEQModeOff, FixedEQModeNormal, FixedEQModeInverted }
	public enum RegisterNum { D1, D2, D3, D4, D5, D6 }
	public enum VsaIFPathMode { NB10MHz, DIFB25MHz, DIFB40MHz, WBDIF85MHz, WBDIF125MHz, WBDIF140MHz, WBDIF160MHz, WBDIF255MHz }

	public static class NameStringApp
	{
		public const string BbiqEnabled = "BbiqEnabled", PlaybackEnabled = "PlaybackEnabled", VxaAFPEnabled = "VxaAFPEnabled", VxaBFPEnabled = "VxaBFPEnabled";
		public const string LicenseLevel = "LicenseLevel", NumDataRegisters = "NumDataRegisters", StepDataRegisters = "StepDataRegisters";
	}
	public static class NameStringMarker { public const string NumMarkers = "NumMarkers"; }
	public static class NameStringTrace { public const string NumTraces = "NumTraces"; }
	public static class NameStringMeas { public const string MirrorSpectrum = "MirrorSpectrum", EqualizeReg = "EqualizeReg"; }
	public static class NameStringNewMeas { public const string FixedEQMode = "FixedEQMode"; }
	public static class NameStringIFPath { public const string VsaIFPathMode = "VsaIFPathMode"; }
	public static class NameStringFastCapt { public const string FastCaptureLength = "FastCaptureLength", FastCaptureBlock = "FastCaptureBlock", FastCapturePointer = "FastCapturePointer"; }

	public static class MeasUtil { public static ScpiNode AddScpiNode(ScpiNode root, string path, ScpiCommand command, ScpiQuery query) => root.Add(path, command, query); }

	public class VsaMeasInterfaceBase
	{
		public VsaMeasInterfaceBase(string name) { }
		protected void TracePrint(TraceLevel level, string format, params object[] args) => Trace.WriteLine(string.Format(format, args));
	}

	public class VsaBaseMeasConfig
	{
		public VsaBaseMeasConfig(IDataDictionary data, string bbiqName) { }
		public bool SupportAmpcor, SupportExternalMixing;
	}

	public class VsaApplicationBase : ApplicationBase
	{
		readonly IBooleanParameter _amplitudeCorrections;

		public VsaApplicationBase()
		{
			foreach (string name in new[] { NameStringApp.PlaybackEnabled, NameStringApp.BbiqEnabled, NameStringApp.VxaAFPEnabled, NameStringApp.VxaBFPEnabled })
				Param(new BooleanParameter(name, true));
			Param(new EnumParameter(NameStringApp.LicenseLevel, AppLicenseLevel.Advanced));
			Param(new EnumParameter(NameStringMeas.MirrorSpectrum, SpectrumOrderType.SpectrumNormal));
			Param(new EnumParameter(NameStringNewMeas.FixedEQMode, FixedEQMode.FixedEQModeOff));
			Param(new EnumParameter(NameStringMeas.EqualizeReg, RegisterNum.D1));
			Param(new EnumParameter(NameStringIFPath.VsaIFPathMode, VsaIFPathMode.NB10MHz));
			Param(new BooleanParameter("IFPathModeAuto", false));
			foreach (string name in new[] { "ExtGainPreampDb", "ExtGainMsDb", "ExtGainBtsDb", "ExtGainMsLossDb", "ExtGainBtsLossDb" })
				Param(new RelativeAmplitudeParameter(name, 0));
			Param(new EnumParameter("ExtGainEnum", ExtGain.None));
			Param(new IntParameter(NameStringFastCapt.FastCaptureLength, 1000));
			Param(new IntParameter(NameStringFastCapt.FastCaptureBlock, 1000));
			Param(new IntParameter(NameStringFastCapt.FastCapturePointer, 0));
			_amplitudeCorrections = Param(new BooleanParameter("AmplitudeCorrections", false));
			Hardware = new VsaHardware(DataDictionary.SafeGet<Hashtable>("PlatformDatabase"));
		}

		public VsaHardware Hardware { get; }
		protected void SetAmplitudeCorrectionStates(bool on) => _amplitudeCorrections.Value = on;

		protected internal override void AddScpi(ScpiTree tree)
		{
			base.AddScpi(tree);
			AddParameterScpi(tree, "[:SENSe]:FCAPture:LENGth", (IParameter)DataDictionary[NameStringFastCapt.FastCaptureLength]);
			AddParameterScpi(tree, "[:SENSe]:FCAPture:BLOCk", (IParameter)DataDictionary[NameStringFastCapt.FastCaptureBlock]);
		}
	}

	// The analyzer's fast-capture hardware: a capture completes at once with a signal computed from each point's index.
	public class VsaHardware
	{
		double[] _capture;
		public VsaHardware(Hashtable platform) { FastCaptSupported = platform.SafeGet<bool>("FastCaptureHW"); }
		public bool FastCaptSupported { get; }
		public bool FastCaptureDone => true;
		public bool FastCaptureInProcess => _capture != null;
		public void StartFastCapt(int length) => _capture = Enumerable.Range(0, length).Select(i => Math.Round(Math.Sin(i * 0.1), 6)).ToArray();
		public void AbortFastCapt() => _capture = null;

		public double[] ReadFastCapt(ref int pointer, int count)
		{
			double[] points = _capture.Skip(pointer).Take(count).ToArray();
			pointer += points.Length;
			return points;
		}
	}

	public class MeasurementEngine
	{
		public bool Running { get; private set; }
		public bool ForceInitialize { get; private set; }
		public void SetForceInitialize() => ForceInitialize = true;
		public void Start() => Running = true;
		public void Stop() => Running = false;
	}

	public class VsaMeasurementBase : IMeasurement
	{
		protected VsaMeasurementBase(string name, string scpiName, ApplicationBase app, IMessageService messages)
		{
			Name = name;
			ScpiName = scpiName;
			MessageService = messages;
			Hardware = (app as VsaApplicationBase)?.Hardware;
		}

		public string Name { get; }
		public string ScpiName { get; }
		public bool Enabled { get; set; } = true;
		public bool IsMeasPresetting => false;
		public VsaHardware Hardware { get; }
		public MeasurementEngine Measurement { get; } = new MeasurementEngine();
		public IMessageService MessageService { get; }
		public int Restarts { get; private set; }
		public void AbortAndRestart() => Restarts++;
		public static NameValueCollection SharingCollection(IDataDictionary data) => new NameValueCollection();
	}
}

namespace Agilent.SA.Measurements.Vector
{
	public class VectorMeasurement : VsaMeasurementBase
	{
		public const string MeasName = "Vector";
		public VectorMeasurement(PhysicsRequestFactory f, ApplicationBase app, IMessageService m, VsaBaseMeasConfig c) : base(MeasName, "VECTor", app, m) { }
	}
}

namespace Agilent.SA.Measurements.DemodAna
{
	public class DemodAnaMeasurement : VsaMeasurementBase
	{
		public const string MeasName = "Analog Demod";
		public DemodAnaMeasurement(PhysicsRequestFactory f, ApplicationBase app, IMessageService m, VsaBaseMeasConfig c) : base(MeasName, "ADEMod", app, m) { }
	}
}

namespace Agilent.SA.Measurements.DemodDig
{
	public class DemodDigMeasurement : VsaMeasurementBase
	{
		public const string MeasName = "Digital Demod";
		public DemodDigMeasurement(PhysicsRequestFactory f, ApplicationBase app, IMessageService m, VsaBaseMeasConfig c) : base(MeasName, "DDEMod", app, m) { }
	}
}

namespace Agilent.SA.Measurements.WlanDsss { public static class WlanDsssMeasurement { public const string MeasName = "WLAN DSSS"; } }
namespace Agilent.SA.Measurements.WlanOfdm { public static class WlanOfdmMeasurement { public const string MeasName = "WLAN OFDM"; } }
