/*
 * Attribute holding a template file extension as a plain settable string. AttributeUsage allows it
 * on any target, and the value is stored without checks.
 */
using System;
using System.Linq;

namespace VALTABEX.Project.Data.Export
{
    [AttributeUsage(AttributeTargets.All)]
    public class ExportTypeAttribute : Attribute
    {
        #region Fields

        string _TemplateFileExtension;

        #endregion

        #region Properties

        public string TemplateFileExtension
        {
            get { return _TemplateFileExtension; }
            set { _TemplateFileExtension = value; }
        }

        #endregion
    }
}
