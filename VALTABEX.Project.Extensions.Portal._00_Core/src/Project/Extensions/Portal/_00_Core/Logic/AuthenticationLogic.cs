/*
 * Runs a two-step login for exported Ext.Direct calls. A client first fetches a one-time token
 * whose key masks the password, then sends the masked credentials with the token id.
 * AuthenticateUser consumes the token, unmasks the password, has the project's access manager
 * validate it through an event, and binds the operator to a new or reused session. Token state is
 * one static list shared by all instances under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using ExtDirectStack;
using ExtDirectStack.Attributes;
using ExtDirectStack.Invoker;

using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Logic
{
	internal class AuthenticationLogic
	{
		/// <summary>
		/// A one-time token with a random id and key, usable for three minutes from creation and
		/// removed once validated.
		/// </summary>
		private class AuthToken
		{
			public readonly string ID = Guid.NewGuid().ToString();
			public readonly string Key = Guid.NewGuid().ToString();
			public readonly DateTime ValidUntil = DateTime.UtcNow.AddMinutes(3);
			private static readonly List<AuthToken> _AuthTokens = new List<AuthToken>();
			private static readonly object _TokenLock = new object();

			public static AuthToken GetNewToken()
			{
				lock (_TokenLock)
				{
					// Expired tokens are purged here and in ValidateToken, so the list only holds
					// tokens younger than three minutes.
					_AuthTokens.RemoveAll(token => token.ValidUntil < DateTime.UtcNow);
					AuthToken result = new AuthToken();
					_AuthTokens.Add(result);
					return result;
				}
			}

			/// <summary>
			/// Returns the token's key and removes the token, so each id works once; unknown,
			/// expired or reused ids give an empty string.
			/// </summary>
			public static string ValidateToken(string TokenID)
			{
				string result = string.Empty;
				lock (_TokenLock)
				{
					_AuthTokens.RemoveAll(Token => Token.ValidUntil < DateTime.UtcNow);
					AuthToken token = _AuthTokens.Find(Token => Token.ID == TokenID);
					if (token != null)
					{
						result = token.Key;
						_AuthTokens.Remove(token);
					}
				}
				return result;
			}
		}

		private IBCONProject _HostingProject;
		private static readonly object _SessionsLock = new object();
		private readonly TimeSpan _SESSIONTIMEOUT = new TimeSpan(0, 0, 30);
		private object lockObj = new object();

		public AuthenticationLogic(IBCONProject project)
		{
			_HostingProject = project;
		}

		/// <summary>
		/// Open to unauthenticated callers, since the client needs the key to mask its password
		/// before calling AuthenticateUser.
		/// </summary>
		[ExportMethod("Authentication", NeedsAuthentication = false)]
		public object GetAuthenticationToken()
		{
			AuthToken token = AuthToken.GetNewToken();
			return new 
			{
				success = true, 
				data = new
				{
					id = token.ID,
					key = token.Key,
					validUntil = token.ValidUntil
				}
			};
		}

		[ExportMethod("Authentication", NeedsAuthentication = false)]
		public object AuthenticateUser(string tokenID, string login, string credentials, string sessionGuid, MetaInformation metaInformation)
		{
			lock (lockObj)
			{
				var result0 = new { success = false };

				// An empty key means the token was unknown or expired, which falls through to the
				// failure response.
				string key = AuthToken.ValidateToken(tokenID);
				Session2 session = default(Session2);
				if (!string.IsNullOrEmpty(key))
				{
					byte[] keyBytes = Encoding.UTF8.GetBytes(key);
					byte[] crendentialBytes = new byte[keyBytes.Length];
					var creadentialParts = credentials.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					// Each '|'-separated decimal part is XORed with the key byte at the same
					// position, e.g. part "65" against key character '0' (48) yields 113. The key
					// is a 36-character GUID string, so 36 parts are needed; fewer makes the
					// indexing throw, and extra parts are ignored.
					for (int i = 0; i < keyBytes.Length; i++)
					{
						crendentialBytes[i] = (byte)(byte.Parse(creadentialParts[i]) ^ keyBytes[i]);
					}

					// ValidateLogin reports through OnValidateLogin, so the handler stores the
					// operator and signals this thread, which waits at most 15 seconds; no signal
					// leaves op null and the login fails.
					AutoResetEvent waitHandle = new AutoResetEvent(false);
					IOperator op = null;
					OperatorsEvent h = delegate(object sender, OperatorsEventArgs e)
					{
						op = e.Operator;
						waitHandle.Set();
					};

					_HostingProject.Configuration.AccessManager.OnValidateLogin += h;
					_HostingProject.Configuration.AccessManager.ValidateLogin(login, Encoding.UTF8.GetString(crendentialBytes).Trim(), false);
					waitHandle.WaitOne(15 * 1000);
					_HostingProject.Configuration.AccessManager.OnValidateLogin -= h;

					if (op != null)
					{
						// Only an exactly empty guid skips the session lookup.
						if (!string.Empty.Equals(sessionGuid))
						{
							session = Session2.GetSession(sessionGuid);
						}
						// The caller's session is kept only when it already belongs to this same
						// operator; otherwise a fresh session is created.
						if (session != null && object.Equals(session.Data["operator"], op))
						{
							Session2.RenewSession(session.ID);
						}
						else
						{
							session = Session2.CreateSession();
							session.Data["operator"] = op;
							session.Data["remoteEndPoint"] = metaInformation.Context.Request.RemoteEndPoint;
						}
						session.Data["pwd"] = Encoding.UTF8.GetString(crendentialBytes).Trim();
						return new
						{
							success = session != null,
							data = new
							{
								SessionID = (session != null) ? session.ID : null,
								isAuthenticated = true
							}
						};
					}
				}
			}

			// Every failed login waits four seconds, outside the lock, before answering.
			Thread.Sleep(4 * 1000);
			return new
			{
				userId = string.Empty,
				lseqno = default(DateTime),
				businessGroupId = default(int),
				isAuthenticated = false
			};
		}

		[ExportMethod("Authentication", NeedsAuthentication = true)]
		public object RenewSession(MetaInformation metaInformation)
		{
			lock (lockObj)
			{
				object result = new { success = false };

				if (metaInformation.Session != null)
				{
					Session2 session = metaInformation.Session;
					bool success = Session2.RenewSession(metaInformation.Session.ID);
					result = new
					{
						data = new
						{
							SessionID = (session != null) ? session.ID : null,
							isAuthenticated = success
						},
						success = true
					};
				}

				return result;
			}
		}

		/// <summary>
		/// Removes the caller's session if there is one and reports success either way.
		/// </summary>
		[ExportMethod("Authentication", NeedsAuthentication = true)]
		public object TerminateSession(MetaInformation metaInformation)
		{
			lock (_SessionsLock)
			{
				Session2 s = metaInformation.Session;
				if (s != null)
				{
					Session2.RemoveSession(s.ID);
				}
			}
			return new ExtDirectResult(true, 0L, null);
		}
	}
}
