/*
 * Stores an operator's account as serializable configuration and checks passwords against a stored
 * hash. Setting Password hashes the text with this instance's HashPad and stores the result
 * through PasswordHash, and ValidatePassword hashes a candidate the same way and compares the two
 * strings. All persisted fields pass through one GetObjectData and constructor pair, while the
 * failed-attempt counter exists only in memory. Every setter records its change for shadow copies.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Access
{
	/// <summary>
	/// A person who logs in: login, password, access and the applets shown to him. The password is kept only as a salted hash.
	/// </summary>
	[Serializable]
	public class Operator : ConfigurationBase, IOperator
	{
		private string _Login = string.Empty;
		private string _PasswordHash = string.Empty;
		/// <summary>
		/// A new GUID string is created for each new operator and used as the salt, so two
		/// operators with the same password get different hashes. The deserializing constructor
		/// replaces it with the stored value.
		/// </summary>
		private string _HashPad = Guid.NewGuid().ToString();
		private IAccessMapping[] _AccessMappings = new IAccessMapping[0];
		private string[] _Profiles = new string[0];
		private int _OperationLevel;
		private string[] _Contact = new string[0];
		private string[] _MiniApplet = new string[0];
		private string[] _MaxiApplet = new string[0];
		private int _Length;
		private string _StartVI = string.Empty;
		private double _Time;
		private double _TimeTo;
		private double _Date;
		private double _DateTo;
		private string _RemoteIP = string.Empty;
		private double _Timeout;
		private double _LoginTime;
		private bool _LoggedIn;

		public Operator()
		{
		}

		/// <summary>
		/// Field initializers run first, so a missing key is logged and every field after it keeps
		/// its default. For example, if _HashPad is missing, a fresh GUID remains and the stored
		/// PasswordHash no longer matches any password.
		/// </summary>
		protected Operator(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_Login = (string)FieldData.GetValue("_Login", typeof(string));
				_PasswordHash = (string)FieldData.GetValue("_PasswordHash", typeof(string));
				_HashPad = (string)FieldData.GetValue("_HashPad", typeof(string));
				_AccessMappings = (IAccessMapping[])FieldData.GetValue("_AccessMappings", typeof(IAccessMapping[]));
				_Profiles = (string[])FieldData.GetValue("_Profiles", typeof(string[]));
				_OperationLevel = (int)FieldData.GetValue("_OperationLevel", typeof(int));
				_Contact = (string[])FieldData.GetValue("_Contact", typeof(string[]));
				_MiniApplet = (string[])FieldData.GetValue("_MiniApplet", typeof(string[]));
				_MaxiApplet = (string[])FieldData.GetValue("_MaxiApplet", typeof(string[]));
				_Length = (int)FieldData.GetValue("_Length", typeof(int));
				_StartVI = (string)FieldData.GetValue("_StartVI", typeof(string));
				_Time = (double)FieldData.GetValue("_Time", typeof(double));
				_TimeTo = (double)FieldData.GetValue("_TimeTo", typeof(double));
				_Date = (double)FieldData.GetValue("_Date", typeof(double));
				_DateTo = (double)FieldData.GetValue("_DateTo", typeof(double));
				_RemoteIP = (string)FieldData.GetValue("_RemoteIP", typeof(string));
				_Timeout = (double)FieldData.GetValue("_Timeout", typeof(double));
				_LoginTime = (double)FieldData.GetValue("_LoginTime", typeof(double));
				_LoggedIn = (bool)FieldData.GetValue("_LoggedIn", typeof(bool));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_Login", _Login);
			FieldData.AddValue("_PasswordHash", _PasswordHash);
			FieldData.AddValue("_HashPad", _HashPad);
			FieldData.AddValue("_AccessMappings", _AccessMappings);
			FieldData.AddValue("_Profiles", _Profiles);
			FieldData.AddValue("_OperationLevel", _OperationLevel);
			FieldData.AddValue("_Contact", _Contact);
			FieldData.AddValue("_MiniApplet", _MiniApplet);
			FieldData.AddValue("_MaxiApplet", _MaxiApplet);
			FieldData.AddValue("_Length", _Length);
			FieldData.AddValue("_StartVI", _StartVI);
			FieldData.AddValue("_Time", _Time);
			FieldData.AddValue("_TimeTo", _TimeTo);
			FieldData.AddValue("_Date", _Date);
			FieldData.AddValue("_DateTo", _DateTo);
			FieldData.AddValue("_RemoteIP", _RemoteIP);
			FieldData.AddValue("_Timeout", _Timeout);
			FieldData.AddValue("_LoginTime", _LoginTime);
			FieldData.AddValue("_LoggedIn", _LoggedIn);
		}

		public string Login
		{
			get { return _Login; }
			set { _Login = value; _RecordItemChange(); }
		}

		/// <summary>
		/// Set this directly only with a value made by hash and the current HashPad; any other
		/// value makes ValidatePassword fail for every input.
		/// </summary>
		public string PasswordHash
		{
			get { return _PasswordHash; }
			set { _PasswordHash = value; _RecordItemChange(); }
		}

		/// <summary>
		/// Changing the pad after a password was set leaves the stored hash unmatchable, so set
		/// HashPad before Password.
		/// </summary>
		public string HashPad
		{
			get { return _HashPad; }
			set { _HashPad = value; _RecordItemChange(); }
		}

		public IAccessMapping[] AccessMappings
		{
			get { return _AccessMappings; }
			set { _AccessMappings = value; _RecordItemChange(); }
		}

		public string[] Profiles
		{
			get { return _Profiles; }
			set { _Profiles = value; _RecordItemChange(); }
		}

		public int OperationLevel
		{
			get { return _OperationLevel; }
			set { _OperationLevel = value; _RecordItemChange(); }
		}

		public string[] Contact
		{
			get { return _Contact; }
			set { _Contact = value; _RecordItemChange(); }
		}

		public string[] MiniApplet
		{
			get { return _MiniApplet; }
			set { _MiniApplet = value; _RecordItemChange(); }
		}

		public string[] MaxiApplet
		{
			get { return _MaxiApplet; }
			set { _MaxiApplet = value; _RecordItemChange(); }
		}

		public int Length
		{
			get { return _Length; }
			set { _Length = value; _RecordItemChange(); }
		}

		public string StartVI
		{
			get { return _StartVI; }
			set { _StartVI = value; _RecordItemChange(); }
		}

		public double Time
		{
			get { return _Time; }
			set { _Time = value; _RecordItemChange(); }
		}

		public double TimeTo
		{
			get { return _TimeTo; }
			set { _TimeTo = value; _RecordItemChange(); }
		}

		public double Date
		{
			get { return _Date; }
			set { _Date = value; _RecordItemChange(); }
		}

		public double DateTo
		{
			get { return _DateTo; }
			set { _DateTo = value; _RecordItemChange(); }
		}

		public string RemoteIP
		{
			get { return _RemoteIP; }
			set { _RemoteIP = value; _RecordItemChange(); }
		}

		public double Timeout
		{
			get { return _Timeout; }
			set { _Timeout = value; _RecordItemChange(); }
		}

		public double LoginTime
		{
			get { return _LoginTime; }
			set { _LoginTime = value; _RecordItemChange(); }
		}

		public bool LoggedIn
		{
			get { return _LoggedIn; }
			set { _LoggedIn = value; _RecordItemChange(); }
		}

		/// <summary>
		/// This field is not among the written keys, so the count starts at 0 on every deserialized
		/// instance, including shadow copies, and it is never recorded as a change.
		/// </summary>
		[NonSerialized]
		private int _FailedPasswordValidations;

		/// <summary>
		/// Write-only. The change is recorded under PasswordHash, because that setter's name is
		/// what _RecordItemChange receives, so a shadow copy hands back the hash and not the text.
		/// </summary>
		public string Password
		{
			set { PasswordHash = hash(value); }
		}

		public int FailedPasswordValidations
		{
			get { return _FailedPasswordValidations; }
		}

		/// <summary>
		/// Compares the password with the stored hash; each failure is counted until the next
		/// success.
		/// </summary>
		public bool ValidatePassword(string Password)
		{
			// A mismatch increments the counter and a match resets it to 0. For example, two wrong
			// tries leave 2, and a right one after them leaves 0. Nothing here refuses further
			// tries; callers read FailedPasswordValidations.
			if (hash(Password) != _PasswordHash)
			{
				_FailedPasswordValidations++;
				return false;
			}
			_FailedPasswordValidations = 0;
			return true;
		}

		/// <summary>
		/// Computes SHA-256 over the UTF-8 bytes of HashPad followed by the password, with null
		/// read as empty. The 32-byte digest always gives a 44-character Base64 string.
		/// </summary>
		private string hash(string Password)
		{
			using (SHA256 Algorithm = SHA256.Create())
				return Convert.ToBase64String(Algorithm.ComputeHash(Encoding.UTF8.GetBytes(_HashPad + (Password ?? string.Empty))));
		}
	}
}
