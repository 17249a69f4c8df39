/*
 * xUnit tests that start the GPVSA main window with a temporary platform file, then drive it
 * through SCPI lines sent to the ScpiTree service, simulated button clicks and direct writes to
 * the view's data dictionary. Results are checked through dictionary values, the texts of visible
 * buttons and labels, the SCPI error queue, and what the program writes to the console. Start must
 * run before any helper that reads the view, and each Start disposes the previous form, so one
 * test can restart with other platform overrides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Agilent.SA.Application.Controls;
using Agilent.SA.GPVSA;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements.VSA;
using Agilent.SA.Measurements.VSA.Display;
using Agilent.SA.UI.VSA.SoftPanels;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;
using Xunit;

public class GpVsaTests : IDisposable
{
	/// <summary>
	/// Receives all console output for this test instance, so assertions can search for lines such
	/// as "PlaybackEnabled = False".
	/// </summary>
	readonly StringWriter _out = new StringWriter();
	GpVsaMainForm _form;

	public GpVsaTests() { Console.SetOut(_out); }

	/// <summary>
	/// Clearing XSA_PLATFORM keeps one test's overridden platform file from reaching the next test.
	/// </summary>
	public void Dispose() { _form?.Dispose(); Environment.SetEnvironmentVariable("XSA_PLATFORM", null); }

	// Starts the program's main window, with the platform file changed by "Key=value" overrides.
	void Start(params string[] platform)
	{
		_form?.Dispose();
		// Each line of the bundled Platform.txt is kept unless an override has the same text
		// before '='; that override then replaces the whole line. For example,
		// "FastCaptureHW=false" replaces the line whose key is FastCaptureHW. Keys are compared
		// exactly and are case-sensitive, and an override whose key is not in the file is dropped.
		string file = Path.GetTempFileName();
		File.WriteAllLines(file, File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Platform.txt"))
			.Select(l => platform.FirstOrDefault(p => p.Split('=')[0] == l.Split('=')[0]) ?? l));
		// Set before the form is constructed, so the overridden file is in place when the form
		// starts.
		Environment.SetEnvironmentVariable("XSA_PLATFORM", file);
		_form = new GpVsaMainForm();
		_form.Show();
		// Lets queued UI work from Show run before the test inspects any controls.
		Application.DoEvents();
	}

	/// <summary>
	/// Searches the whole control tree; Single throws when there is no GpVsaAppDisplay or more than
	/// one.
	/// </summary>
	GpVsaAppDisplay View => All(_form).OfType<GpVsaAppDisplay>().Single();
	IDataDictionary Data => View.DataDictionary;
	/// <summary>
	/// The cast throws for dictionary entries that are not IParameter, which is why NumTraces is
	/// read from Data directly.
	/// </summary>
	object Value(string name) => ((IParameter)Data[name]).ObjValue;
	static string Scpi(string line) => InstrumentServiceProvider.GetService<ScpiTree>().Execute(line);
	/// <summary>
	/// Depth-first walk in which each control is followed by its descendants; the root itself is
	/// not included.
	/// </summary>
	static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
	IEnumerable<string> Shown => All(_form).Where(c => c.Visible && (c is Button || c is Label)).Select(c => c.Text);
	/// <summary>
	/// Returns the whole text, such as "Mirror Spectrum\nNormal", so tests can read a key's value
	/// line. The "* " marker is removed only for the match. Null means no visible key has that
	/// first line.
	/// </summary>
	string Key(string label) => Shown.FirstOrDefault(t => t.Replace("* ", "").Split('\n')[0] == label);

	// Captures 1000 points, to be fetched in blocks of 400.
	static void Capture()
	{
		Scpi("FCAP:LENG 1000");
		Scpi("FCAP:BLOC 400");
		Scpi("INIT:FCAP");
	}

	void Press(string label)
	{
		// First throws when no visible button matches, so a wrong label fails the test at once;
		// DoEvents lets the click's handlers update the panel.
		All(_form).OfType<Button>().First(b => b.Visible && b.Text.Replace("* ", "").Split('\n')[0] == label).PerformClick();
		Application.DoEvents();
	}

	[Fact]
	public void StartOpensTheVectorViewWithEveryMeasurementAndPanel()
	{
		Start();
		// Ordering by length gives a fixed order: Vector (6 characters), Analog Demod (12),
		// Digital Demod (13).
		Assert.Equal(new[] { "Vector", "Analog Demod", "Digital Demod" }, View.Application.Measurements.Select(m => m.Name).OrderBy(n => n.Length));
		VsaMeasViewContainer active = Assert.IsType<VectorMeasViewContainer>(View.ActiveMeasurementView);
		Assert.True(active.Connected);
		Assert.Contains("Vector\nconnected to the display", Shown);
		Assert.True(((VsaMeasurementBase)View.Application.CurrentMeasurement).Measurement.Running);
		ISaveRecallUI ui = InstrumentServiceProvider.GetService<ISaveRecallUI>();
		Assert.IsType<GpVsaImportDataPanel>(ui.GetPanel(SaveRecallPanelType.SoftImportPanel, "GPVSA"));
		Assert.IsType<ExportDataPanel>(ui.GetPanel(SaveRecallPanelType.SoftExportPanel, "GPVSA"));
		Assert.Subset(new HashSet<string>(Shown), new HashSet<string> { "Mode Setup", "Mode Preset", "Recall", "Import Data", "Export Data" });
	}

	[Fact]
	public void RefusedLicenceDisablesDigitalDemodAndTheOptions()
	{
		Start();
		Assert.False(View.Application.GetMeasurement("Digital Demod").Enabled);
		// Each option must be false in the dictionary and must also be logged to the console.
		foreach (string option in new[] { "PlaybackEnabled", "BbiqEnabled", "VxaAFPEnabled", "VxaBFPEnabled" })
		{
			Assert.Equal(false, Value(option));
			Assert.Contains(option + " = False", _out.ToString());
		}
		Assert.Equal(4, Data["NumTraces"]);
		Assert.Equal(AppLicenseLevel.Basic, Value("LicenseLevel"));
	}

	[Fact]
	public void ModePresetRestoresDefaultsAndAppliesTheLicenceAgain()
	{
		Start();
		Press("Mode Setup");
		Press("Mirror Spectrum");
		Press("Mode Preset");
		Assert.Equal(SpectrumOrderType.SpectrumNormal, Value("MirrorSpectrum"));
		Assert.Equal(false, Value("PlaybackEnabled"));
		// The regex needs a True line followed later by a False line, so the preset first restored
		// the default and then the licence turned it off again.
		Assert.Matches("PlaybackEnabled = True\r?\n(.*\r?\n)*PlaybackEnabled = False", _out.ToString());
	}

	[Fact]
	public void FastCaptureFetchesEachBlockInTurn()
	{
		Start();
		Capture();
		// Each query returns the next 400-point block of the capture, so the two answers must
		// differ.
		string[] first = Scpi("FETC:FCAP?").Split(','), second = Scpi("FETC:FCAP?").Split(',');
		Assert.Equal(400, first.Length);
		Assert.Equal(400, second.Length);
		Assert.NotEqual(first, second);
		Assert.Equal("0,\"No error\"", Scpi("SYST:ERR?"));
	}

	[Fact]
	public void FastCaptureErrorPaths()
	{
		Start();
		// Fetching before any capture gives null and queues -230.
		Assert.Null(Scpi("FETC:FCAP?"));
		Assert.Equal("-230,\"Measurement data is not available.\"", Scpi("SYST:ERR?"));
		Capture();
		Scpi("FETC:FCAP?");
		Scpi("FETC:FCAP?");
		// With 1000 points in blocks of 400, the third fetch returns the remaining 200, and the
		// queue then holds an error starting -200.
		Assert.Equal(200, Scpi("FETC:FCAP?").Split(',').Length);
		Assert.StartsWith("-200,", Scpi("SYST:ERR?"));
		// After the abort there is nothing to fetch, so the result is -230 again.
		Scpi("FCAP:ABOR");
		Assert.Null(Scpi("FETC:FCAP?"));
		Assert.StartsWith("-230,", Scpi("SYST:ERR?"));

		// Without the hardware but with the upgrade flag, each of the three commands posts -241.
		// Without the upgrade flag, INIT:FCAP gives -113, the number the error queue test gets for
		// an undefined header.
		Start("FastCaptureHW=false", "FastCaptureUpgradable=true");
		foreach (string command in new[] { "INIT:FCAP", "FCAP:ABOR", "FETC:FCAP?" })
		{
			Scpi(command);
			Assert.StartsWith("-241,", Scpi("SYST:ERR?"));
		}
		Start("FastCaptureHW=false");
		Scpi("INIT:FCAP");
		Assert.StartsWith("-113,", Scpi("SYST:ERR?"));
	}

	[Fact]
	public void PauseAndResumeSetTheExternalGainsAndCorrections()
	{
		Start();
		Scpi("INIT:PAUS");
		Assert.Equal(false, Value("AmplitudeCorrections"));
		((IParameter)Data["ExtGainPreampDb"]).Enabled = false;
		((IParameter)Data["ExtGainBtsDb"]).Enabled = true;
		((IParameter)Data["ExtGainEnum"]).ObjValue = ExtGain.MS;
		Scpi("INIT:RES");
		Assert.True(((IParameter)Data["ExtGainPreampDb"]).Enabled);
		Assert.False(((IParameter)Data["ExtGainBtsDb"]).Enabled);
		Assert.Equal(ExtGain.Preamp, Value("ExtGainEnum"));
		Assert.Equal(true, Value("AmplitudeCorrections"));
		Assert.Contains("ExtGainBtsDb enabled = false", _out.ToString());
	}

	[Fact]
	public void ResetPresetsAndAppliesTheLicence()
	{
		Start();
		Scpi("FCAP:LENG 500");
		// *RST brings the length back from 500 to the default of 1000 and applies the licence
		// again, which turns BbiqEnabled off.
		Scpi("*RST");
		Assert.Equal("1000", Scpi("FCAP:LENG?"));
		Assert.Equal(false, Value("BbiqEnabled"));
	}

	[Fact]
	public void RecallBringsBackTheSavedState()
	{
		Start();
		Scpi("FCAP:LENG 700");
		Scpi("*SAV 1");
		Scpi("FCAP:LENG 500");
		// Recalling register 1 restores the 700 saved there and overwrites the later 500.
		Scpi("*RCL 1");
		Assert.Equal("700", Scpi("FCAP:LENG?"));
	}

	[Fact]
	public void ConfigureChoosesTheMeasurementAndTheViewFollows()
	{
		Start();
		Scpi("CONF:ADEM");
		Assert.IsType<DemodAnaMeasViewContainer>(View.ActiveMeasurementView);
		Assert.Contains("Analog Demod\nconnected to the display", Shown);
		Scpi("CONF:DDEM");
		// Digital Demod is disabled by the licence, so the request posts -221 and CONF? still
		// answers ADEM.
		Assert.StartsWith("-221,", Scpi("SYST:ERR?"));
		Assert.Equal("ADEM", Scpi("CONF?"));
		// Headers match case-insensitively in full or short form; CONF? answers with the short
		// form VECT.
		Scpi("conf:vector");
		Assert.Equal("VECT", Scpi("CONF?"));
	}

	[Fact]
	public void ErrorQueueAnswersOldestFirst()
	{
		Start();
		// Queues two errors, undefined header first and then -221.
		Scpi(":NOSuch:HEADer");
		Scpi("CONF:DDEM");
		Assert.Equal("-113,\"Undefined header\"", Scpi("SYST:ERR?"));
		// The long form with NEXT reads the same queue as SYST:ERR?; once both errors are read,
		// the queue reports no error.
		Assert.StartsWith("-221,", Scpi("SYSTem:ERRor:NEXT?"));
		Assert.Equal("0,\"No error\"", Scpi("SYST:ERR?"));
	}

	[Fact]
	public void ModeSetupPanelSwitchesMirrorAndReadsBackTheIFPath()
	{
		Start();
		Press("Mode Setup");
		Assert.Contains("Mode Setup", Shown);
		Assert.Equal("Mirror Spectrum\nNormal", Key("Mirror Spectrum"));
		Press("Mirror Spectrum");
		Assert.Equal(SpectrumOrderType.SpectrumInverted, Value("MirrorSpectrum"));
		Assert.Equal("Mirror Spectrum\nInverted", Key("Mirror Spectrum"));
		Assert.Equal("IF Path\nNB10MHz", Key("IF Path"));
		((IParameter)Data["VsaIFPathMode"]).ObjValue = VsaIFPathMode.DIFB40MHz;
		Application.DoEvents();
		Assert.Equal("IF Path\nDIFB40MHz", Key("IF Path"));
		Press("Fixed");
		Assert.Contains("Fixed Equalization", Shown);
	}

	[Fact]
	public void FixedEqualizationStepsTheModeAndChoosesARegister()
	{
		Start();
		Press("Mode Setup");
		Press("Fixed");
		Assert.Equal("Mode\nOff", Key("Mode"));
		// Each press steps the mode: Off, then Normal, then Inverted.
		Press("Mode");
		Assert.Equal("Mode\nNormal", Key("Mode"));
		Press("Mode");
		Assert.Equal(FixedEQMode.FixedEQModeInverted, Value("FixedEQMode"));
		Press("Register");
		// Register opens six keys, D1 to D6, and they appear in this order.
		Assert.Equal(new[] { "D1", "D2", "D3", "D4", "D5", "D6" }, Shown.Where(t => t.Replace("* ", "").StartsWith("D")).Select(t => t.Replace("* ", "")));
		Press("D3");
		Assert.Equal(RegisterNum.D3, Value("EqualizeReg"));
		Assert.Equal("Register\nSelect\nD3", Key("Register"));
	}

	[Fact]
	public void IFPathKeysFollowTheHardware()
	{
		// Keys lists which of the eight IF path labels are visible; Open restarts with overrides
		// and opens the IF Path menu.
		string[] Keys() => new[] { "10 MHz", "25 MHz", "40 MHz", "85 MHz", "125 MHz", "140 MHz", "160 MHz", "255 MHz" }.Where(k => Key(k) != null).ToArray();
		void Open(params string[] platform) { Start(platform); Press("Mode Setup"); Press("IF Path"); }

		Open();
		Assert.Equal(new[] { "10 MHz", "25 MHz", "40 MHz", "140 MHz", "160 MHz" }, Keys());
		Press("25 MHz");
		Assert.Equal(VsaIFPathMode.DIFB25MHz, Value("VsaIFPathMode"));
		Assert.Equal("IF Path\nDIFB25MHz", Key("IF Path"));
		Press("IF Path");
		Press("Auto");
		Assert.Equal(true, Value("IFPathModeAuto"));
		// Each set of overrides changes which bandwidth keys the hardware flags allow.
		Open("WBDIF85MHz=true", "DIFB25MAvailable=false", "WBPathExtended=false");
		Assert.Equal(new[] { "10 MHz", "40 MHz", "85 MHz" }, Keys());
		Press("85 MHz");
		Assert.Equal(VsaIFPathMode.WBDIF85MHz, Value("VsaIFPathMode"));
		Open("WBDIF125MHz=true", "DIFB40MAvailable=false");
		Assert.Equal(new[] { "10 MHz", "25 MHz", "125 MHz", "160 MHz" }, Keys());
		Open("WBDIF255MHz=true");
		Assert.Equal(new[] { "10 MHz", "25 MHz", "40 MHz", "160 MHz", "255 MHz" }, Keys());
		Open("WBDIFAvailable=false");
		Assert.Equal(new[] { "10 MHz", "25 MHz", "40 MHz" }, Keys());
		// With IfPathSelectable off, the Mode Setup panel has no IF Path key at all.
		Start("IfPathSelectable=false");
		Press("Mode Setup");
		Assert.Null(Key("IF Path"));
	}

	[Fact]
	public void ImportDataOpensWhatIsSelected()
	{
		Start();
		Press("Import Data");
		// "* " marks the selected choice; Trace is selected by default and has an empty value
		// line.
		Assert.Equal("* Trace\n", Key("Trace"));
		Assert.Null(Key("Demod State"));
		Press("Open...");
		Press("Data Register");
		Press("Open...");
		// Both opens are logged with their data type, first Trace and then DataRegister.
		Assert.Contains("ImportDataFromFile Trace 0", _out.ToString());
		Assert.Contains("ImportDataFromFile DataRegister 0", _out.ToString());
		Press("Export Data");
		Assert.Contains("Export Data", All(_form).OfType<Label>().Where(l => l.Visible).Select(l => l.Text));
	}

	[Fact]
	public void RecallPanelHasNoTraceUpdateKey()
	{
		Start();
		Press("Recall");
		Assert.Contains("Recall", Shown);
		// The Recall panel is checked for the absence of this key, not for its value.
		Assert.Null(Key("Trace Update"));
	}
}
