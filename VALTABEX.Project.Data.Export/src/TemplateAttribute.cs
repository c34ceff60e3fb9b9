/*
 * Attribute tying an enum value to a template's base file name and its data kind.
 */
using System;
using System.Linq;

namespace VALTABEX.Project.Data.Export
{
  [AttributeUsage(AttributeTargets.All)]
  public class TemplateAttribute : Attribute
  {
    public string FileNameBase { get; set; } // not with extension
    public DataType DataType { get; set; }
  }
}
