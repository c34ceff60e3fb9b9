/*
 * Wraps a file-based mail attachment and records its source path along with a flag saying whether
 * that file should be deleted after sending. The class only stores the flag and never deletes
 * anything itself.
 */
using System.Net.Mail;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    public class AutoMailerAttachment : Attachment 
    {
        public AutoMailerAttachment(string fileName, bool deleteSourceFileAfterSend)
            : base(fileName) 
        {
            SourceFile = fileName;
            DeleteSourceFileAfterSend = deleteSourceFileAfterSend;
        }

        private string _SourceFile;
        public string SourceFile 
        {
            get { return _SourceFile; }
            set { _SourceFile = value; }
        }

        private bool _DeleteSourceFileAfterSend;
        public bool DeleteSourceFileAfterSend 
        {
            get { return _DeleteSourceFileAfterSend; }
            set { _DeleteSourceFileAfterSend = value;} 
        }
    }
}
