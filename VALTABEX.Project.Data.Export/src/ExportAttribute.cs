using System;
using System.Reflection;
using System.Linq;

namespace VALTABEX.Project.Data.Export
{
  [AttributeUsage(AttributeTargets.All)]
  public class ExportAttribute : Attribute
  {
    public string TemplateMarkup { get; set; }
    /// <summary>
    /// When true, TemplateMarkup holds placeholders that are filled with actual values.
    /// </summary>
    public bool IsRegex { get; set; } // markups also possible with placeholders we can replace with real values
    public PropertyInfo BoundProperty { get; set; }
    public string MarkupBaseName { get; set; }

  }
}
