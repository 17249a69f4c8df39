// Stand-in for the analyzer framework: main window, application view, soft key panels and their keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Agilent.Physics;
using Agilent.SA.AppCommon;
using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurement;
using Agilent.SA.Serialize;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.Sa.SystemBase
{
	public class ApplicationMainBase
	{
		public static void DoMain<TMain, TForm>(string[] args) where TForm : Form, new() => Application.Run(new TForm());
	}
}

namespace Agilent.SA.FrameworkCore
{
	public class ApplicationFormBase : Form
	{
		static ScpiTree _consoleTree;
		static Form _consoleForm;
		protected ApplicationBase _theApp;
		protected ApplicationView _theAppView;

		protected virtual void CreateView() { }

		protected void Start<TApp>(string name) where TApp : ApplicationBase, new()
		{
			InstrumentServiceProvider.Reset();
			PanelBase.AppPanelProvider = new PanelProvider();
			ScpiTree tree = new ScpiTree();
			SaveRecallService saveRecall = new SaveRecallService();
			InstrumentServiceProvider.Register<IPhysicsRequestFactories>(new PhysicsRequestFactories());
			InstrumentServiceProvider.Register<IMessageService>(new MessageService());
			InstrumentServiceProvider.Register<ISaveRecallService>(saveRecall);
			InstrumentServiceProvider.Register<ISaveRecallUI>(saveRecall);
			InstrumentServiceProvider.Register(tree);

			_theApp = new TApp();
			_theApp.Initialize(new ApplicationInfo(name), null);
			_theApp.AddScpi(tree);
			CreateView();

			FlowLayoutPanel hardKeys = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44 };
			AddHardKey(hardKeys, "Mode Setup", () => _theAppView.ProcessModeSetup());
			AddHardKey(hardKeys, "Mode Preset", () => _theApp.Preset(false));
			AddHardKey(hardKeys, "Recall", () => _theAppView.ShowPanel(typeof(RecallPanel)));
			AddHardKey(hardKeys, "Import Data", () => _theAppView.ShowPanel(saveRecall.GetPanel(SaveRecallPanelType.SoftImportPanel, _theApp.Name).GetType()));
			AddHardKey(hardKeys, "Export Data", () => _theAppView.ShowPanel(saveRecall.GetPanel(SaveRecallPanelType.SoftExportPanel, _theApp.Name).GetType()));
			_theAppView.Dock = DockStyle.Fill;
			Controls.Add(_theAppView);
			Controls.Add(hardKeys);
			Text = name;
			ClientSize = new Size(960, 600);

			_theApp.DoStart();
			_consoleTree = tree;
			_consoleForm = this;
			StartConsole();
		}

		static Thread _console;
		static void StartConsole()
		{
			if (_console != null) return;
			_console = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					string answer = null;
					_consoleForm.Invoke((MethodInvoker)(() => answer = _consoleTree.Execute(line)));
					if (answer != null) Console.WriteLine(answer);
				}
			}) { IsBackground = true };
			_console.Start();
		}

		static void AddHardKey(Control row, string text, Action press)
		{
			Button key = new Button { Text = text, Size = new Size(110, 36) };
			key.Click += (s, e) => press();
			row.Controls.Add(key);
		}
	}
}

namespace Agilent.SA.AppCommon
{
	public enum SoftKeyStates { Enabled, Disabled }
	public enum SoftKeyPosition { Key1, Key2, Key3, Key4, Key5, Key6 }
	public enum ImmediateActionStyle { Action, Bitmap }
	public enum RotaryStyle { Menu }
	public enum BranchStyle { Menu, Status }
	public enum OneOfNBranchStyle { ActionControlled, Controlled }

	public class SoftPanelActivationInfo
	{
		public SoftPanelActivationInfo(Type type, params object[] args) { Type = type; Args = args; }
		public Type Type { get; }
		public object[] Args { get; }
	}

	public static class SoftPanelInfo { public static readonly SoftPanelActivationInfo ReturnToPrevious = new SoftPanelActivationInfo(null); }

	public interface ISoftKeyInfo
	{
		string Name { get; set; }
		string LabelText1 { get; set; }
		string LabelText2 { get; set; }
		string Readback1 { get; set; }
		bool Visible { get; set; }
		bool Enabled { get; set; }
		int HelpContext { get; set; }
		int Position { get; set; }
		SoftKeyStates KeyState { get; set; }
		Enum ButtonStyle { get; set; }
		SoftPanelActivationInfo BranchContext { get; set; }
	}
	public interface IBranchSoftKeyInfo : ISoftKeyInfo { }
	public interface IRotarySoftKeyInfo : ISoftKeyInfo { void AddElement(string label, object value); IEnumParameter SelectedEnumParameter { get; set; } }
	public interface IAutoSoftKeyInfo : ISoftKeyInfo { IBooleanParameter SelectedBooleanParameter { get; set; } }
	public interface IAutoOneOfNSoftKeyInfo : IAutoSoftKeyInfo { }
	public interface IOneOfNMenuSoftKeyInfo : ISoftKeyInfo { void Add(object value, string label); IParameter Param { get; set; } }
	public interface IOneOfNSelectionInfo { object ButtonData { get; set; } }
	public interface IOneOfNSelectionSoftKeyInfo : ISoftKeyInfo, IOneOfNSelectionInfo { }

	public class OneOfNInfoList
	{
		public OneOfNInfoList(IOneOfNSelectionInfo[] infos) { Infos = infos; foreach (SoftKeyInfo info in infos) info.List = this; }
		public IOneOfNSelectionInfo[] Infos { get; }
		public IParameter BindParameter { get; set; }
	}

	// One soft key; what it shows and does follows the interface (Kind) that its panel declared it as.
	public class SoftKeyInfo : IBranchSoftKeyInfo, IRotarySoftKeyInfo, IAutoOneOfNSoftKeyInfo, IOneOfNMenuSoftKeyInfo, IOneOfNSelectionSoftKeyInfo
	{
		string _label1, _label2, _readback;
		bool _visible = true, _enabled = true;
		public SoftKeyInfo(Type kind) { Kind = kind; }
		public Type Kind { get; }
		public event EventHandler Changed;
		public string Name { get; set; }
		public string LabelText1 { get { return _label1; } set { _label1 = value; Changed?.Invoke(this, EventArgs.Empty); } }
		public string LabelText2 { get { return _label2; } set { _label2 = value; Changed?.Invoke(this, EventArgs.Empty); } }
		public string Readback1 { get { return _readback; } set { _readback = value; Changed?.Invoke(this, EventArgs.Empty); } }
		public bool Visible { get { return _visible; } set { _visible = value; Changed?.Invoke(this, EventArgs.Empty); } }
		public bool Enabled { get { return _enabled; } set { _enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }
		public int HelpContext { get; set; }
		public int Position { get; set; }
		public SoftKeyStates KeyState { get; set; }
		public Enum ButtonStyle { get; set; }
		public SoftPanelActivationInfo BranchContext { get; set; }
		public IEnumParameter SelectedEnumParameter { get; set; }
		public IBooleanParameter SelectedBooleanParameter { get; set; }
		public IParameter Param { get; set; }
		public object ButtonData { get; set; }
		public OneOfNInfoList List { get; set; }
		public List<KeyValuePair<object, string>> Items { get; } = new List<KeyValuePair<object, string>>();
		public void AddElement(string label, object value) => Items.Add(new KeyValuePair<object, string>(value, label));
		public void Add(object value, string label) => Items.Add(new KeyValuePair<object, string>(value, label));
		internal object Next(object value) => Items[(Items.FindIndex(i => Equals(i.Key, value)) + 1) % Items.Count].Key;
		string Label(object value) => Items.Find(i => Equals(i.Key, value)).Value;

		string Readback =>
			Kind == typeof(IRotarySoftKeyInfo) ? Label(SelectedEnumParameter?.Value) :
			Kind == typeof(IOneOfNMenuSoftKeyInfo) ? Label(Param?.ObjValue) :
			Kind == typeof(IAutoOneOfNSoftKeyInfo) ? (Readback1 + (SelectedBooleanParameter?.Value == true ? " Auto" : "")).Trim() : Readback1;

		bool Marked => List != null && Equals(List.BindParameter?.ObjValue, ButtonData);
		internal string Display => string.Join("\n", new[] { (Marked ? "* " : "") + LabelText1, LabelText2, Readback }.Where(s => !string.IsNullOrEmpty(s)));
	}
}

namespace Agilent.SA.Application.Controls
{
	public static class AppHelpProvider { public static bool State => false; }

	public class PanelProvider
	{
		readonly List<SoftPanel> _panels = new List<SoftPanel>();
		public void Add(SoftPanel panel) => _panels.Add(panel);
		public SoftPanel this[Type type] => _panels.Find(p => p.GetType() == type);
	}

	public class PanelBase { public static PanelProvider AppPanelProvider { get; internal set; } = new PanelProvider(); }

	public class SoftPanel : UserControl
	{
		readonly Label _title = new Label { Dock = DockStyle.Top, Height = 24, Font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold) };
		public SoftPanel() { Controls.Add(_title); }
		public int HelpContext { get; set; }
		public event EventHandler ActiveContext;
		protected string Title { get { return _title.Text; } set { _title.Text = value; } }
		internal void RaiseActiveContext() => ActiveContext?.Invoke(this, EventArgs.Empty);
		internal virtual void Setup(SoftPanelContainer container, IMeasurement measurement) { }
		protected internal virtual void ConnectEvents() { }
		protected internal virtual void DisconnectEvents() { }
	}

	public class SoftPanelContainer : Panel
	{
		readonly ApplicationView _view;
		readonly Stack<SoftPanel> _stack = new Stack<SoftPanel>();
		public SoftPanelContainer(ApplicationView view) { _view = view; }
		public SoftPanel Current => _stack.Count > 0 ? _stack.Peek() : null;

		public void SetContext(SoftPanelActivationInfo info)
		{
			LeaveCurrent();
			_stack.Clear();
			Push(info);
		}

		public void Push(SoftPanelActivationInfo info)
		{
			if (info == SoftPanelInfo.ReturnToPrevious)
			{
				if (_stack.Count < 2) return;
				LeaveCurrent();
				_stack.Pop();
			}
			else
			{
				SoftPanel panel = PanelBase.AppPanelProvider[info.Type]
					?? (SoftPanel)(info.Args.Length > 0 ? Activator.CreateInstance(info.Type, _view.DataDictionary, info.Args) : Activator.CreateInstance(info.Type, _view.DataDictionary));
				panel.Setup(this, _view.Application.CurrentMeasurement);
				LeaveCurrent();
				_stack.Push(panel);
			}
			Controls.Add(Current);
			Current.Dock = DockStyle.Fill;
			Current.RaiseActiveContext();
			Current.ConnectEvents();
		}

		void LeaveCurrent()
		{
			if (Current == null) return;
			Current.DisconnectEvents();
			Controls.Remove(Current);
		}
	}

	public class ApplicationView : UserControl
	{
		readonly Panel _measurementArea = new Panel { Dock = DockStyle.Fill };
		Control _active;
		protected Hashtable _measurementViews = new Hashtable();
		protected Control _currentMeasView;
		protected SoftPanelContainer _softPanelContainer;

		public ApplicationView(InstrumentStyle style, IApplication app)
		{
			Application = app;
			_softPanelContainer = new SoftPanelContainer(this) { Dock = DockStyle.Right, Width = 170, BorderStyle = BorderStyle.FixedSingle };
			Controls.Add(_measurementArea);
			Controls.Add(_softPanelContainer);
			PanelBase.AppPanelProvider.Add(new RecallPanel());
			app.CurrentMeasurementChanged += (s, e) => ActiveMeasurementView = _measurementViews[app.CurrentMeasurement.Name] as Control;
		}

		public IApplication Application { get; }
		public IDataDictionary DataDictionary => Application.DataDictionary;
		public void AddView(IMeasurement meas, Control view) => _measurementViews[meas.Name] = view;

		public Control ActiveMeasurementView
		{
			get { return _active; }
			set
			{
				_active = value;
				_measurementArea.Controls.Clear();
				if (value == null) return;
				value.Dock = DockStyle.Fill;
				_measurementArea.Controls.Add(value);
			}
		}

		protected internal virtual void ProcessModeSetup() { }
		internal void ShowPanel(Type type) => _softPanelContainer.SetContext(new SoftPanelActivationInfo(type));
	}

	public class OneOfNSelectionButton : Button
	{
		string _label1, _label2;
		bool _selected;
		SoftKeyPosition _position;
		public OneOfNSelectionButton() { Size = new Size(150, 56); }
		public bool BoolEnabled { get; set; }
		public bool BoolValue { get; set; }
		public SoftPanelActivationInfo BranchContextInfo { get; set; }
		public ImmediateActionStyle ButtonStyle { get; set; }
		public bool DataEnabled { get; set; }
		public string DataText { get; set; }
		public bool EnumEnabled { get; set; }
		public object EnumValue { get; set; }
		public int HelpContext { get; set; }
		public string Hint { get; set; }
		public SoftKeyStates KeyState { get; set; }
		public IBooleanParameter SelectedBooleanParameter { get; set; }
		public IParameter SelectedDataParameter { get; set; }
		public IEnumParameter SelectedEnumParameter { get; set; }
		public IParameter SelectedStringParameter { get; set; }
		public string SupplementalText { get; set; }
		public string SupplementalText2 { get; set; }
		public ContentAlignment TextAlignment { get; set; }
		public bool UserEnabled { get; set; }
		public string LabelText1 { get { return _label1; } set { _label1 = value; Invalidate(); } }
		public string LabelText2 { get { return _label2; } set { _label2 = value; Invalidate(); } }
		public bool SelectedKeyState { get { return _selected; } set { _selected = value; Invalidate(); } }
		public SoftKeyPosition Position { get { return _position; } set { _position = value; Location = new Point(1, 26 + 60 * (int)value); } }
		public override string Text { get { return (SelectedKeyState ? "* " : "") + LabelText1 + "\n" + LabelText2; } set { } }
	}

	public class ExportDataPanel : SoftPanel { public ExportDataPanel(IDataDictionary data, ApplicationView appDisp) { Title = "Export Data"; } }

	public class RecallPanel : SoftPanel
	{
		public RecallPanel() { Title = "Recall"; Controls.Add(TraceUpdateButton); }
		public OneOfNSelectionButton TraceUpdateButton { get; } = new OneOfNSelectionButton { LabelText1 = "Trace Update", Position = SoftKeyPosition.Key1 };
	}

	public class ImportDataPanel : SoftPanel
	{
		protected ApplicationView _appDisp;
		protected OneOfNSelectionButton btnTrcData = new OneOfNSelectionButton { LabelText1 = "Trace", Position = SoftKeyPosition.Key1 };
		protected OneOfNSelectionButton btnRecData = new OneOfNSelectionButton { LabelText1 = "Data Register", Position = SoftKeyPosition.Key2 };
		protected OneOfNSelectionButton m_open = new OneOfNSelectionButton { LabelText1 = "Open...", Position = SoftKeyPosition.Key6 };
		protected OneOfNSelectionButton m_selectedButton;
		protected List<OneOfNSelectionButton> m_oneOfNList;
		protected ISaveRecallService m_saveRecallService = InstrumentServiceProvider.GetService<ISaveRecallService>();

		public ImportDataPanel(IDataDictionary data, ApplicationView appDisp)
		{
			_appDisp = appDisp;
			Title = "Import Data";
			m_oneOfNList = new List<OneOfNSelectionButton> { btnTrcData, btnRecData };
			btnTrcData.Click += btnData_Click;
			btnRecData.Click += btnData_Click;
			m_open.Click += (s, e) => OnClickOpen(s, e);
			Controls.AddRange(new Control[] { btnTrcData, btnRecData, m_open });
			btnData_Click(btnTrcData, EventArgs.Empty);
		}

		protected void btnData_Click(object sender, EventArgs e)
		{
			if (!m_oneOfNList.Contains(sender as OneOfNSelectionButton)) return;
			m_selectedButton = (OneOfNSelectionButton)sender;
			foreach (OneOfNSelectionButton b in m_oneOfNList) b.SelectedKeyState = b == m_selectedButton;
		}

		protected virtual void OnClickOpen(object sender, EventArgs e)
		{
			if (m_selectedButton == btnTrcData) m_saveRecallService.ImportDataFromFile(DataContainerType.Trace, 0);
			else if (m_selectedButton == btnRecData) m_saveRecallService.ImportDataFromFile(DataContainerType.DataRegister, 0);
		}
	}
}

namespace Agilent.SA.UI.VSA.Common
{
	public class VsaPanelBase : SoftPanel
	{
		readonly List<SoftKeyInfo> _keys = new List<SoftKeyInfo>();
		readonly FlowLayoutPanel _keyArea = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
		SoftPanelContainer _container;
		bool _built;
		protected IDataDictionary _dataDictionary;

		public VsaPanelBase(IDataDictionary data) { _dataDictionary = data; Controls.Add(_keyArea); _keyArea.BringToFront(); }
		public IMeasurement Measurement { get; private set; }
		public SoftPanel SoftPanel => this;
		public List<OneOfNInfoList> OneOfNInfoListCollection { get; } = new List<OneOfNInfoList>();
		protected virtual ResourceManager ResourceMgr => new ResourceManager(GetType());
		protected virtual void InitializePanel() { }
		public void Add(ISoftKeyInfo key) => _keys.Add((SoftKeyInfo)key);

		protected static string ResString(ResourceManager res, string key)
		{
			try { return res.GetString(key); }
			catch (MissingManifestResourceException) { return null; }
		}

		protected void AddOneOfNMembers(Type enumType, string[] names, IOneOfNMenuSoftKeyInfo key, ResourceManager res)
		{
			foreach (string name in names) key.Add(Enum.Parse(enumType, name), ResString(res, enumType.Name + "_" + name));
		}

		internal override void Setup(SoftPanelContainer container, IMeasurement measurement)
		{
			_container = container;
			Measurement = measurement;
			if (_built) return;
			_built = true;
			ResourceManager res = ResourceMgr;
			foreach (FieldInfo f in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
				if (f.FieldType.IsInterface && typeof(ISoftKeyInfo).IsAssignableFrom(f.FieldType) && f.GetValue(this) == null)
					f.SetValue(this, new SoftKeyInfo(f.FieldType) { Name = f.Name, LabelText1 = ResString(res, f.Name + "_LabelText1"), LabelText2 = ResString(res, f.Name + "_LabelText2") });
			Title = ResString(res, GetType().Name + "_Title");
			InitializePanel();
			foreach (SoftKeyInfo key in _keys)
			{
				Button button = new Button { Size = new Size(150, 56) };
				EventHandler update = (s, e) => { button.Text = key.Display; button.Visible = key.Visible; button.Enabled = key.Enabled; };
				key.Changed += update;
				_updates.Add(update);
				button.Click += (s, e) => Press(key);
				update(null, null);
				_keyArea.Controls.Add(button);
			}
		}

		readonly List<EventHandler> _updates = new List<EventHandler>();
		void UpdateKeys(object sender, EventArgs e) { foreach (EventHandler update in _updates) update(null, null); }
		IEnumerable<IParameter> Watched => _keys.SelectMany(k => new IParameter[] { k.SelectedEnumParameter, k.SelectedBooleanParameter, k.Param })
			.Concat(OneOfNInfoListCollection.Select(l => l.BindParameter)).Where(p => p != null).Distinct().ToList();
		protected internal override void ConnectEvents() { foreach (IParameter p in Watched) p.ValueChanged += UpdateKeys; UpdateKeys(null, null); }
		protected internal override void DisconnectEvents() { foreach (IParameter p in Watched) p.ValueChanged -= UpdateKeys; }

		void Press(SoftKeyInfo key)
		{
			if (key.Kind == typeof(IRotarySoftKeyInfo)) { key.SelectedEnumParameter.Value = (Enum)key.Next(key.SelectedEnumParameter.Value); return; }
			if (key.Kind == typeof(IOneOfNMenuSoftKeyInfo) && key.BranchContext == null) { key.Param.ObjValue = key.Next(key.Param.ObjValue); return; }
			if (key.Kind == typeof(IAutoSoftKeyInfo)) key.SelectedBooleanParameter.Value = true;
			if (key.Kind == typeof(IOneOfNSelectionSoftKeyInfo)) key.List.BindParameter.ObjValue = key.ButtonData;
			if (key.BranchContext != null) _container.Push(key.BranchContext);
		}
	}

	public abstract class RegisterNameOneOfNMenuPanelInfo : VsaPanelBase
	{
		readonly object[] _args;
		protected RegisterNameOneOfNMenuPanelInfo(IDataDictionary data, object[] args) : base(data) { _args = args; }
		protected abstract IParameter OneOfNParameter { get; }
		protected override ResourceManager ResourceMgr => (ResourceManager)_args[1];

		protected override void InitializePanel()
		{
			List<IOneOfNSelectionInfo> keys = new List<IOneOfNSelectionInfo>();
			foreach (KeyValuePair<object, string> item in ((SoftKeyInfo)_args[0]).Items)
			{
				SoftKeyInfo key = new SoftKeyInfo(typeof(IOneOfNSelectionSoftKeyInfo)) { LabelText1 = item.Value, ButtonData = item.Key, BranchContext = SoftPanelInfo.ReturnToPrevious };
				keys.Add(key);
				Add(key);
			}
			OneOfNInfoListCollection.Add(new OneOfNInfoList(keys.ToArray()) { BindParameter = OneOfNParameter });
		}
	}
}

namespace Agilent.SA.Measurements.VSA.Display
{
	public class VsaMeasViewContainer : UserControl
	{
		readonly Label _label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(FontFamily.GenericSansSerif, 16) };
		public VsaMeasViewContainer(IMeasurement meas, ApplicationView view) { Measurement = meas; _label.Text = meas.Name; Controls.Add(_label); }
		public IMeasurement Measurement { get; }
		public bool Connected { get; private set; }
		public void ConnectMeasurementToDisplay(ApplicationView view) { Connected = true; _label.Text = Measurement.Name + "\nconnected to the display"; }
	}

	public class VectorMeasViewContainer : VsaMeasViewContainer { public VectorMeasViewContainer(IMeasurement m, ApplicationView v) : base(m, v) { } }
	public class DemodAnaMeasViewContainer : VsaMeasViewContainer { public DemodAnaMeasViewContainer(IMeasurement m, ApplicationView v) : base(m, v) { } }
	public class DemodDigMeasViewContainer : VsaMeasViewContainer { public DemodDigMeasViewContainer(IMeasurement m, ApplicationView v) : base(m, v) { } }
	public class WlanDsssMeasViewContainer : VsaMeasViewContainer { public WlanDsssMeasViewContainer(IMeasurement m, ApplicationView v) : base(m, v) { } }
	public class WlanOfdmMeasViewContainer : VsaMeasViewContainer { public WlanOfdmMeasViewContainer(IMeasurement m, ApplicationView v) : base(m, v) { } }
}
