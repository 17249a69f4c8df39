// Stand-in for the analyzer framework: the SCPI tree, its UI actions, error numbers and message texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Agilent.SA.InstInterfaces;
using Keysight.Ccl.Api.UI.Scpi;

namespace Keysight.Ccl.Api
{
	public class ListValue
	{
		public ListValue(double[] values) { Values = values; }
		public double[] Values { get; }
		public override string ToString() => string.Join(",", Values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
	}

	public class OverlappedOperationEvent { public bool IsSet { get; private set; } public void Set() => IsSet = true; }
}

namespace Keysight.Ccl.Api.UI
{
	public class ListDataElement { }
	public class OverlappedOperationEventDataElement : IScpiSetting { public static readonly OverlappedOperationEventDataElement Instance = new OverlappedOperationEventDataElement(); }
}

namespace Keysight.Ccl.Api.UI.Gui
{
	public static class GuiStatusSystem
	{
		public static string LookupStatusMessage(Enum value, CultureInfo culture)
		{
			string text = Regex.Replace(value.ToString(), "(?<=[a-z])([A-Z])", " $1").ToLower(culture);
			return char.ToUpper(text[0], culture) + text.Substring(1);
		}
	}
}

namespace Keysight.Ccl.Api.UI.UIAdapters
{
	public class UIAction { internal Func<string, object> Run; }

	public class CommandUIAction : UIAction
	{
		public CommandUIAction(Delegate action, object a, object b) { Run = arg => action.DynamicInvoke(action.Method.GetParameters().Length == 0 ? null : new object[] { arg }); }
	}

	public class QueryUIAction : UIAction
	{
		public QueryUIAction(Delegate query, object dataElement, IScpiSetting[] settings) { Run = arg => query.DynamicInvoke(); }
	}

	public class OverlappedOperationUIAction : UIAction
	{
		public OverlappedOperationUIAction(Delegate action, object a, IScpiSetting[] settings) { Run = arg => action.DynamicInvoke(new Keysight.Ccl.Api.OverlappedOperationEvent()); }
	}
}

namespace Keysight.Ccl.Api.UI.Scpi
{
	using Keysight.Ccl.Api.UI.UIAdapters;

	public interface IScpiSetting { }
	public class ScpiParameter { }
	public class ListParameter : ScpiParameter { public ListDataElement DataElement { get; } = new ListDataElement(); }
	public class ScpiCommand { public ScpiCommand(object name, UIAction action) { Action = action; } public UIAction Action { get; } }
	public class ScpiQuery { public ScpiQuery(object name, UIAction action, ScpiParameter[] parameters) { Action = action; } public UIAction Action { get; } }

	public class ScpiNode
	{
		public ScpiNode(string name) { Optional = name.StartsWith("["); Name = name.Trim('[', ']'); }
		public string Name { get; }
		public bool Optional { get; }
		public List<ScpiNode> Children { get; } = new List<ScpiNode>();
		public ScpiCommand Command { get; set; }
		public ScpiQuery Query { get; set; }
		public string ShortForm => Name.StartsWith("*") ? Name : new string(Name.TakeWhile(char.IsUpper).ToArray());
		bool Matches(string token) => token.Equals(Name, StringComparison.OrdinalIgnoreCase) || token.Equals(ShortForm, StringComparison.OrdinalIgnoreCase);

		public ScpiNode Add(string path, ScpiCommand command, ScpiQuery query)
		{
			ScpiNode node = this;
			foreach (string part in path.Replace("[:", ":[").TrimStart(':').Split(':'))
			{
				ScpiNode child = node.Children.Find(c => c.Name == part.Trim('[', ']'));
				if (child == null) node.Children.Add(child = new ScpiNode(part));
				node = child;
			}
			node.Command = command ?? node.Command;
			node.Query = query ?? node.Query;
			return node;
		}

		internal ScpiNode Find(string[] tokens, int i)
		{
			if (i == tokens.Length)
				return Command != null || Query != null ? this : Children.Where(c => c.Optional).Select(c => c.Find(tokens, i)).FirstOrDefault(n => n != null) ?? this;
			foreach (ScpiNode child in Children)
			{
				ScpiNode found = (child.Matches(tokens[i]) ? child.Find(tokens, i + 1) : null) ?? (child.Optional ? child.Find(tokens, i) : null);
				if (found != null) return found;
			}
			return null;
		}
	}

	public class ScpiTree
	{
		public ScpiNode Root { get; } = new ScpiNode("");
		public ScpiNode FindNode(string path) => Root.Find(path.TrimStart(':').Split(':'), 0);
		internal void Add(string path, Action<string> set, Func<object> get) =>
			Root.Add(path, set == null ? null : new ScpiCommand(null, new CommandUIAction(set, null, null)), get == null ? null : new ScpiQuery(null, new QueryUIAction(get, null, null), null));

		public string Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0) return null;
			int space = line.IndexOfAny(new[] { ' ', '\t' });
			string header = space < 0 ? line : line.Substring(0, space), arg = space < 0 ? null : line.Substring(space + 1).Trim();
			bool query = header.EndsWith("?");
			ScpiNode node = FindNode(header.TrimEnd('?'));
			UIAction action = query ? node?.Query?.Action : node?.Command?.Action;
			MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();
			if (action == null) { messages.Post((int)ScpiStatusNumber.UndefinedHeader, "Undefined header"); return null; }
			try
			{
				object result = action.Run(arg);
				return !query ? null : result is bool b ? (b ? "1" : "0") : Convert.ToString(result, CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				Exception error = e is TargetInvocationException ? e.InnerException : e;
				messages.Post(error is InstrumentException ie ? (int)ie.Number : (int)ScpiStatusNumber.ExecutionError, error.Message);
				return null;
			}
		}
	}
}

namespace Agilent.SA.Application.ResourceCatalog.files.Common
{
	public enum CommonResources { MeasurementHasNotBeenInitiated, OptionNotInstalledAndLicensed, InvalidArgument }
}
