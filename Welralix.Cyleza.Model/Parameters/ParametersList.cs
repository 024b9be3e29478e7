/*
 * A node's parameters, kept as XML in the node's ParamList column: one element a parameter with its
 * name, its type and its value written as ChangeValue reads it back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Welralix.Cyleza.Model.Parameters
{
	public class ParametersList : List<IParam>
	{
		public override string ToString()
		{
			XElement root = new XElement("params");
			foreach (IParam param in this)
				root.Add(new XElement("param", new XAttribute("name", param.Name), new XAttribute("type", param.Type), Convert.ToString(param.Value)));
			return root.ToString(SaveOptions.DisableFormatting);
		}

		internal static ParametersList Parse(string text)
		{
			ParametersList list = new ParametersList();
			if (string.IsNullOrEmpty(text)) return list;
			foreach (XElement element in XElement.Parse(text).Elements("param"))
			{
				IParam param = Create((string)element.Attribute("name"), (ParamType)Enum.Parse(typeof(ParamType), (string)element.Attribute("type")));
				param.ChangeValue(element.Value);
				list.Add(param);
			}
			return list;
		}

		private static IParam Create(string name, ParamType type)
		{
			switch (type)
			{
				case ParamType.Numeric: return new NumericParam(name);
				case ParamType.Yes_No: return new BooleanParam(name);
				case ParamType.Date: return new DateParam(name);
				case ParamType.Time: return new TimeParam(name);
				case ParamType.DateTime: return new DateTimeParam(name);
				default: return new StringParam(name);
			}
		}
	}
}
