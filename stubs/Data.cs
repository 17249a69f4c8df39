// Stand-in for the analyzer framework: data dictionary, parameters, shared helpers and empty namespaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace Keysight.SA.Data
{
	public interface IDataDictionary { object this[string name] { get; set; } T SafeGet<T>(string name); object SafeGet(string name); }

	public class DataDictionary : IDataDictionary
	{
		internal readonly Dictionary<string, object> Items = new Dictionary<string, object>();
		public object this[string name] { get { return Items.TryGetValue(name, out object v) ? v : null; } set { Items[name] = value; } }
		public T SafeGet<T>(string name) => this[name] is T t ? t : default(T);
		public object SafeGet(string name) => this[name];
	}

	public interface IParameter { string Name { get; } object ObjValue { get; set; } bool Enabled { get; set; } string FormattedValue { get; } event EventHandler ValueChanged; void Reset(); }
	public interface IBooleanParameter : IParameter { bool Value { get; set; } }
	public interface IEnumParameter : IParameter { Enum Value { get; set; } }
	public interface IIntParameter : IParameter { int Value { get; set; } }
	public interface IRelativeAmplitudeParameter : IParameter { double Value { get; set; } }

	public class Parameter<T> : IParameter
	{
		T _value;
		bool _enabled = true;
		public Parameter(string name, T def) { Name = name; Default = _value = def; }
		public string Name { get; }
		public T Default { get; }
		public event EventHandler ValueChanged;
		public T Value
		{
			get { return _value; }
			set { if (Equals(_value, value)) return; _value = value; Console.WriteLine(Name + " = " + FormattedValue); ValueChanged?.Invoke(this, EventArgs.Empty); }
		}
		public object ObjValue { get { return _value; } set { Value = value is string s ? Parse(s) : (T)value; } }
		public bool Enabled { get { return _enabled; } set { if (_enabled == value) return; _enabled = value; Console.WriteLine(Name + " enabled = " + (value ? "true" : "false")); } }
		public string FormattedValue => Convert.ToString(_value, CultureInfo.InvariantCulture);
		public void Reset() => Value = Default;
		T Parse(string s) => typeof(T) == typeof(Enum) ? (T)Enum.Parse(Default.GetType(), s, true) : (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
	}

	public class BooleanParameter : Parameter<bool>, IBooleanParameter { public BooleanParameter(string name, bool def) : base(name, def) { } }
	public class EnumParameter : Parameter<Enum>, IEnumParameter { public EnumParameter(string name, Enum def) : base(name, def) { } }
	public class IntParameter : Parameter<int>, IIntParameter { public IntParameter(string name, int def) : base(name, def) { } }
	public class RelativeAmplitudeParameter : Parameter<double>, IRelativeAmplitudeParameter { public RelativeAmplitudeParameter(string name, double def) : base(name, def) { } }

	public static class Resources { public const string String0000 = "{0}"; }
}

namespace Agilent.SA.Types
{
	public enum StatusOperation { Measuring }

	public static class ExtensionMethods
	{
		public static T SafeGet<T>(this Hashtable table, object key) => table != null && table[key] is T t ? t : default(T);
		public static void SafeBeginInvoke(this Control control, Delegate del) { if (control.IsHandleCreated) control.BeginInvoke(del); else del.DynamicInvoke(); }
	}
}

namespace Xsa.Measurement.Core { internal class Placeholder { } }
namespace Agilent.Sa.System { internal class Placeholder { } }
namespace Agilent.Sa.UI.Controls { internal class Placeholder { } }
namespace Agilent.SA.EmbeddedScpiInterfaces { internal class Placeholder { } }
namespace Agilent.SA.Visa { internal class Placeholder { } }
namespace Agilent.SA.Utils { internal class Placeholder { } }
namespace Agilent.SA.Data { internal class Placeholder { } }
namespace Agilent.Physics.SA { internal class Placeholder { } }
namespace Keysight.SA.Utilities { internal class Placeholder { } }
namespace Keysight.SA.DisplayObject { internal class Placeholder { } }
namespace NumberLib { internal class Placeholder { } }
