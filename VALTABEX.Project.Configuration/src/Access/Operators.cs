using System;
using System.Runtime.Serialization;
using System.Web.Services;
using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;

namespace VALTABEX.Project.Configuration.Access
{
	/// <summary>
	/// A collection of VALTABEX.Interface.Project.Configuration.Access.IOperator objects.
	/// </summary>
	[Serializable]
	public class Operators : ConfigurationCollection<IOperator>, IOperators
	{
		private OperatorsEvent _OnAddOperator		= null;
		private OperatorsEvent _OnDeleteOperator	= null;
		private OperatorsEvent _OnEditOperator		= null;
		private OperatorsEvent _OnGetOperator		= null;
		private OperatorsEvent _OnGetOperators		= null;
		private OperatorsEvent _OnReleaseOperator	= null;
		private OperatorsEvent _OnUpdateOperator	= null;
		private OperatorsEvent _OnClearOperators	= null;
		private OperatorsEvent _OnValidateLogin		= null;

		/// <summary>
		/// Initializes a new instance of the Operators class.
		/// </summary>
		/// <remarks>
		/// Sets _MulticastAddress to "225.5.5.3:80".
		/// </remarks>
		public Operators() : base()
		{
			this._MulticastAddress = "225.5.5.3:80";
		}

		/// <summary>
		/// Initializes a new instance of the Operators class deserializing an existing instance.
		/// </summary>
		internal Operators(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
			}
			catch (Exception e)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type "+this.GetType().FullName+", .NET exception raised: "+e.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}
		
		/// <summary>
		/// Returns the serialized representation of the Operators instance.
		/// </summary>
		public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData,Context);
		}

		// Events
		/// <summary>
		/// The OnAddOperator event is raised on a successful local and remote call to AddOperator.
		/// </summary>
		public event OperatorsEvent OnAddOperator
		{
			add
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnAddOperator;
					NewEvent	= (OperatorsEvent)Delegate.Combine(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnAddOperator, NewEvent, GcEvent)!=GcEvent);
			}
			remove
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnAddOperator;
					NewEvent	= (OperatorsEvent)Delegate.Remove(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnAddOperator, NewEvent, GcEvent)!=GcEvent);
			}
		}

		/// <summary>
		/// Raises the OnAddOperator event.
		/// </summary>
		/// <param name="AddedOperator">The newly added operator.</param>
		public void RaiseOnAddOperator(IOperator AddedOperator)
		{
			if(this._MaintainClientCache && AddedOperator!=null)
			{
				try
				{
					this._Items.Add(AddedOperator.ID,AddedOperator);
				}
				catch(Exception e)
				{
					this._LastException = e;
				}
			}
			OperatorsEvent ev = this._OnAddOperator;
			if(ev!=null) ev(this,new OperatorsEventArgs(AddedOperator));
		}

		/// <summary>
		/// The OnDeleteOperator event is raised on a successful local and remote call to DeleteOperator.
		/// </summary>
		public event OperatorsEvent OnDeleteOperator
		{
			add
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnDeleteOperator;
					NewEvent	= (OperatorsEvent)Delegate.Combine(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnDeleteOperator, NewEvent, GcEvent)!=GcEvent);
			}
			remove
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnDeleteOperator;
					NewEvent	= (OperatorsEvent)Delegate.Remove(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnDeleteOperator, NewEvent, GcEvent)!=GcEvent);
			}
		}

		/// <summary>
		/// Raises the OnDeleteOperator event.
		/// </summary>
		/// <param name="DeletedOperator">The deleted operator.</param>
		public void RaiseOnDeleteOperator(IOperator DeletedOperator)
		{
			if(this._MaintainClientCache && DeletedOperator!=null)
			{
				try
				{
					if(this._Items.ContainsKey(DeletedOperator.ID)) this._Items.Remove(DeletedOperator.ID);
				}
				catch(Exception e)
				{
					this._LastException = e;
				}
			}
			OperatorsEvent ev = this._OnDeleteOperator;
			if(ev!=null) ev(this,new OperatorsEventArgs(DeletedOperator));
		}

		/// <summary>
		/// The OnEditOperator event is raised on a successful local and remote call to EditOperator.
		/// </summary>
		public event OperatorsEvent OnEditOperator
		{
			add
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnEditOperator;
					NewEvent	= (OperatorsEvent)Delegate.Combine(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnEditOperator, NewEvent, GcEvent)!=GcEvent);
			}
			remove
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnEditOperator;
					NewEvent	= (OperatorsEvent)Delegate.Remove(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnEditOperator, NewEvent, GcEvent)!=GcEvent);
			}
		}

		/// <summary>
		/// Raises the OnEditOperator event.
		/// </summary>
		/// <param name="EditedOperator">The edited operator.</param>
		public void RaiseOnEditOperator(IOperator EditedOperator)
		{
			if(this._MaintainClientCache && EditedOperator!=null)
			{
				try
				{
					this._Items[EditedOperator.ID].EditState = EditedOperator.EditState;
				}
				catch(Exception e)
				{
					this._LastException = e;
				}
			}
			OperatorsEvent ev = this._OnEditOperator;
			if(ev!=null) ev(this,new OperatorsEventArgs(EditedOperator));
		}

		/// <summary>
		/// The OnGetOperator event is raised by client instances on a successful call to GetOperator.
		/// </summary>
		public event OperatorsEvent OnGetOperator
		{
			add
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnGetOperator;
					NewEvent	= (OperatorsEvent)Delegate.Combine(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnGetOperator, NewEvent, GcEvent)!=GcEvent);
			}
			remove
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnGetOperator;
					NewEvent	= (OperatorsEvent)Delegate.Remove(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnGetOperator, NewEvent, GcEvent)!=GcEvent);
			}
		}

		/// <summary>
		/// Raises the OnGetOperator event.
		/// </summary>
		/// <param name="GotOperator">The queried operator.</param>
		public void RaiseOnGetOperator(IOperator GotOperator)
		{
			if(this._MaintainClientCache && GotOperator!=null)
			{
				if(this._Items.ContainsKey(GotOperator.ID))
				{
					this._Items[GotOperator.ID] = GotOperator;
				}
				else
				{
					this._Items.Add(GotOperator.ID,GotOperator);
				}
			}
			OperatorsEvent ev = this._OnGetOperator;
			if(ev!=null) ev(this,new OperatorsEventArgs(GotOperator));
		}

		/// <summary>
		/// The OnGetOperators event is raised by client instances on a successful call to GetOperators.
		/// </summary>
		public event OperatorsEvent OnGetOperators
		{
			add
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnGetOperators;
					NewEvent	= (OperatorsEvent)Delegate.Combine(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnGetOperators, NewEvent, GcEvent)!=GcEvent);
			}
			remove
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnGetOperators;
					NewEvent	= (OperatorsEvent)Delegate.Remove(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnGetOperators, NewEvent, GcEvent)!=GcEvent);
			}
		}

		/// <summary>
		/// Raises the OnGetOperators event.
		/// </summary>
		/// <param name="GotOperators">The queried operators.</param>
		public void RaiseOnGetOperators(IOperator[] GotOperators)
		{
			if(this._MaintainClientCache && GotOperators!=null && GotOperators.Length>0)
			{
				foreach(IOperator GotOperator in GotOperators)
				{
					try
					{
						if(this._Items.ContainsKey(GotOperator.ID))
						{
							this._Items[GotOperator.ID] = GotOperator;
						}
						else
						{
							this._Items.Add(GotOperator.ID,GotOperator);
						}
					}
					catch(Exception e)
					{
						this._LastException = e;
					}
				}
			}
			OperatorsEvent ev = this._OnGetOperators;
			if(ev!=null) ev(this,new OperatorsEventArgs(GotOperators));
		}

		/// <summary>
		/// The OnReleaseOperator event is raised on a successful local and remote call to ReleaseOperator.
		/// </summary>
		public event OperatorsEvent OnReleaseOperator
		{
			add
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnReleaseOperator;
					NewEvent	= (OperatorsEvent)Delegate.Combine(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnReleaseOperator, NewEvent, GcEvent)!=GcEvent);
			}
			remove
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnReleaseOperator;
					NewEvent	= (OperatorsEvent)Delegate.Remove(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnReleaseOperator, NewEvent, GcEvent)!=GcEvent);
			}
		}

		/// <summary>
		/// Raises the OnReleaseOperator event.
		/// </summary>
		/// <param name="ReleasedOperator">The released operator.</param>
		public void RaiseOnReleaseOperator(IOperator ReleasedOperator)
		{
			if(this._MaintainClientCache && ReleasedOperator!=null)
			{
				try
				{
					this._Items[ReleasedOperator.ID].EditState = ReleasedOperator.EditState;
				}
				catch(Exception e)
				{
					this._LastException = e;
				}
			}
			OperatorsEvent ev = this._OnReleaseOperator;
			if(ev!=null) ev(this,new OperatorsEventArgs(ReleasedOperator));
		}

		/// <summary>
		/// The OnUpdateOperator event is raised on a successful local and remote call to UpdateOperator.
		/// </summary>
		public event OperatorsEvent OnUpdateOperator
		{
			add
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnUpdateOperator;
					NewEvent	= (OperatorsEvent)Delegate.Combine(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnUpdateOperator, NewEvent, GcEvent)!=GcEvent);
			}
			remove
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnUpdateOperator;
					NewEvent	= (OperatorsEvent)Delegate.Remove(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnUpdateOperator, NewEvent, GcEvent)!=GcEvent);
			}
		}

		/// <summary>
		/// Raises the OnUpdateOperator event.
		/// </summary>
		/// <param name="UpdatedOperator">The updated operator.</param>
		public void RaiseOnUpdateOperator(IOperator UpdatedOperator)
		{
			if(this._MaintainClientCache && UpdatedOperator!=null)
			{
				try
				{
					if(this._Items.ContainsKey(UpdatedOperator.ID)) this._Items[UpdatedOperator.ID] = UpdatedOperator;
				}
				catch(Exception e)
				{
					this._LastException = e;
				}
			}
			OperatorsEvent ev = this._OnUpdateOperator;
			if(ev!=null) ev(this,new OperatorsEventArgs(UpdatedOperator));
		}

		/// <summary>
		/// The OnClearOperators event is raised on a successful local and remote call to ClearOperators.
		/// </summary>
		public event OperatorsEvent OnClearOperators
		{
			add
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnClearOperators;
					NewEvent	= (OperatorsEvent)Delegate.Combine(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnClearOperators, NewEvent, GcEvent)!=GcEvent);
			}
			remove
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnClearOperators;
					NewEvent	= (OperatorsEvent)Delegate.Remove(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnClearOperators, NewEvent, GcEvent)!=GcEvent);
			}
		}

		/// <summary>
		/// Raises the OnClearOperators event.
		/// </summary>
		/// <param name="ClearedOperators">The cleared operators.</param>
		public void RaiseOnClearOperators(IOperator[] ClearedOperators)
		{
			if(this._MaintainClientCache && ClearedOperators!=null && ClearedOperators.Length>0)
			{
				try
				{
					foreach(IOperator ClearedOperator in ClearedOperators)
					{
						if(this._Items.ContainsKey(ClearedOperator.ID)) this._Items.Remove(ClearedOperator.ID);
					}
				}
				catch(Exception e)
				{
					this._LastException = e;
				}
			}
			OperatorsEvent ev = this._OnClearOperators;
			if(ev!=null) ev(this,new OperatorsEventArgs(ClearedOperators));
		}

		/// <summary>
		/// The OnValidateLogin event is raised by client instances on a successful call to ValidateLogin.
		/// </summary>
		public event OperatorsEvent OnValidateLogin
		{
			add
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnValidateLogin;
					NewEvent	= (OperatorsEvent)Delegate.Combine(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnValidateLogin, NewEvent, GcEvent)!=GcEvent);
			}
			remove
			{
				OperatorsEvent GcEvent;
				OperatorsEvent NewEvent;
				do
				{
					GcEvent		= this._OnValidateLogin;
					NewEvent	= (OperatorsEvent)Delegate.Remove(GcEvent,value);
				}
				while(System.Threading.Interlocked.CompareExchange(ref this._OnValidateLogin, NewEvent, GcEvent)!=GcEvent);
			}
		}

		/// <summary>
		/// Raises the OnValidateLogin event.
		/// </summary>
		/// <param name="ValidatedOperator">The validated operator. An empty reference indicates a failed login.</param>
		public void RaiseOnValidateLogin(IOperator ValidatedOperator)
		{
			OperatorsEvent ev = this._OnValidateLogin;
			if(ev!=null) ev(this,new OperatorsEventArgs(ValidatedOperator));
		}

		// Methods
		
		/// <summary>
		/// Adds a new configuration to the collection and the default data storage.
		/// </summary>
		/// <param name="NewOperator">The new operator.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// The added operator on success or an empty reference on a failed operation.
		/// </returns>
		public IOperator AddOperator(IOperator NewOperator, string ClientID)
		{
			#region Parameter validation
			if(NewOperator==null)
			{
				this._LastException = new Exception("The AddOperator method call contained invalid parameters: NewOperator null reference.");
				return null;
			}
			if(ClientID == "")
			{
				this._LastException = new Exception("The AddOperator method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}
			#endregion

			try
			{
				if(this._ServiceProxy==null)
				{
					if(this._AccessManager != null)
					{
						if(!this._AccessManager.ValidateAccess<IOperator>(this,ClientID,AccessPermissionType.Write))
						{
							this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
							RaiseOnAddOperator(null);
							return null;
						}
					}

					this._Items.Add(NewOperator.ID,NewOperator);
					if(this._ConfigurationFolder!=null) this._ConfigurationFolder.Save(NewOperator);
					RaiseOnAddOperator(NewOperator);
					RaiseOnCollectionChange();

					if(ClientID==this._ID && this._ServiceStub != null) this._ServiceStub.BroadcastFunctionResult("AddOperator",NewOperator);
					return NewOperator;
				}
				this._ServiceProxy.ForwardFunctionCall("AddOperator",new object[]{NewOperator,ClientID});
				return null;
			}
			catch(Exception e)
			{
				this._LastException = e;
				return null;
			}
		}

		/// <summary>
		/// Adds a new configuration to the collection and the default data storage.
		/// </summary>
		/// <param name="NewOperator">The new operator.</param>
		/// <returns>
		/// The added operator on success or an empty reference on a failed operation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator AddOperator(IOperator NewOperator)
		{
			return this.AddOperator(NewOperator,this._ID);
		}

		/// <summary>
		/// Returns an VALTABEX.Interface.Project.Configuration.Access.IOperator object.
		/// </summary>
		/// <param name="ID">The ID of the requested operator.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// The selected operator on success or an empty reference otherwise.
		/// </returns>
		public IOperator GetOperator(string ID, string ClientID)
		{
			#region Parameter validation
			if(ID == "")
			{
				this._LastException = new Exception("The GetOperator method call contained invalid parameters: ID must not be empty.");
				return null;
			}
			if(ClientID == "")
			{
				this._LastException = new Exception("The GetOperator method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}
			#endregion

			try
			{
				if(this._ServiceProxy==null || this._MaintainClientCache)
				{
					if(this._AccessManager != null)
					{
						if(!this._AccessManager.ValidateAccess<IOperator>(this,ClientID,AccessPermissionType.Read))
						{
							this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
							if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnGetOperator(null);
							return null;
						}
					}

					IOperator ret = this._Items.ContainsKey(ID) ? this._Items[ID] : null;
					if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnGetOperator(ret);
					return ret;
				}
				else
				{
					this._ServiceProxy.ForwardFunctionCall("GetOperator",new object[]{ID,ClientID},true);
					return null;
				}
			}
			catch(Exception e)
			{
				this._LastException = e;
				return null;
			}
		}

		/// <summary>
		/// Returns an VALTABEX.Interface.Project.Configuration.Access.IOperator object.
		/// </summary>
		/// <param name="ID">The ID of the requested operator.</param>
		/// <returns>
		/// The selected operator ob success or an empty reference otherwise.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator GetOperator(string ID)
		{
			return this.GetOperator(ID,this._ID);
		}

		/// <summary>
		/// Returns an array of VALTABEX.Interface.Project.Configuration.Access.IOperator objects.
		/// </summary>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// The query result on success or an empty reference otherwise.
		/// </returns>
		public IOperator[] GetOperators(string ClientID)
		{
			#region Parameter validation
			if(ClientID == "")
			{
				this._LastException = new Exception("The GetOperators method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}
			#endregion

			try
			{
				if(this._ServiceProxy==null || this._MaintainClientCache)
				{
					if(this._AccessManager != null)
					{
						if(!this._AccessManager.ValidateAccess<IOperator>(this,ClientID,AccessPermissionType.Read))
						{
							this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
							if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnGetOperators(null);
							return null;
						}
					}

					IOperator[] ret = this.ItemArray;
					if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnGetOperators(ret);
					return ret;
				}
				else
				{
					this._ServiceProxy.ForwardFunctionCall("GetOperators",new object[]{ClientID},true);
					return null;
				}
			}
			catch(Exception e)
			{
				this._LastException = e;
				return null;
			}
		}

		/// <summary>
		/// Returns an array of VALTABEX.Interface.Project.Configuration.Access.IOperator objects.
		/// </summary>
		/// <returns>
		/// The query result on success or an empty reference otherwise.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator[] GetOperators()
		{
			return this.GetOperators(this._ID);
		}

		/// <summary>
		/// Edits an operator.
		/// </summary>
		/// <param name="ID">The ID of the operator to be edited.</param>
		/// <param name="IntendedOperation">The operation that is intended to be performed with the selected item after the editing lock is acquired.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// The operator whose editing lock has been acquired or an empty reference if the operator could not be edited.
		/// </returns>
		/// <remarks>
		/// The IntendedOperation
		/// parameter has no effects for most
		/// of the VALTABEX clients and specifies an
		/// expected operation to be performed with
		/// the selected item. This parameter has been
		/// introduced to avoid locks that cannot
		/// be released because the editing instance
		/// failed without disposing the remote
		/// VALTABEX object.
		/// </remarks>
		public IOperator EditOperator(string ID, EditOperationType IntendedOperation, string ClientID)
		{
			#region Parameter validation
			if(ID == "")
			{
				this._LastException = new Exception("The EditOperator method call contained invalid parameters: ID must not be empty.");
				return null;
			}
			if(ClientID == "")
			{
				this._LastException = new Exception("The EditOperator method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}
			#endregion

			try
			{
				if(this._ServiceProxy==null)
				{
					if(this._AccessManager != null)
					{
						if(!this._AccessManager.ValidateAccess<IOperator>(this,ClientID,AccessPermissionType.Write))
						{
							this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
							if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnEditOperator(null);
							return null;
						}
					}

					if(this._Items.ContainsKey(ID) && this._Items[ID].EditState.ApplyStateChange(ClientID,EditOperationType.Edit))
					{
						this._Items[ID].EditState.IntendedOperation = IntendedOperation;
						if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnEditOperator(this._Items[ID]);
						return this._Items[ID];
					}
					if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnEditOperator(null);
					return null;
				}
				this._ServiceProxy.ForwardFunctionCall("EditOperator",new object[]{ID,IntendedOperation ,ClientID},true);
				return null;
			}
			catch(Exception e)
			{
				this._LastException = e;
				return null;
			}
		}

		/// <summary>
		/// Edits an operator.
		/// </summary>
		/// <param name="ID">The ID of the operator to be edited.</param>
		/// <param name="IntendedOperation">The operation that is intended to be performed with the selected item after the editing lock is acquired.</param>
		/// <returns>
		/// The operator whose editing lock has been acquired or an empty reference if the operator could not be edited.
		/// </returns>
		/// <remarks>
		/// The IntendedOperation
		/// parameter has no effects for most
		/// of the VALTABEX clients and specifies an
		/// expected operation to be performed with
		/// the selected item. This parameter has been
		/// introduced to avoid locks that cannot
		/// be released because the editing instance
		/// failed without disposing the remote
		/// VALTABEX object.
		/// </remarks>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator EditOperator(string ID, EditOperationType IntendedOperation)
		{
			return this.EditOperator(ID,IntendedOperation,this._ID);
		}

		/// <summary>
		/// Edits an operator.
		/// </summary>
		/// <param name="ID">The ID of the operator to be edited.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// The operator whose editing lock has been acquired or an empty reference if the operator could not be edited.
		/// </returns>
		/// <remarks>
		/// This method is intended to be used to acquire
		/// a lock in case of the multicast version of this
		/// library. By leaving the intended operation unspecified,
		/// operators should not have their visibility effected.
		/// </remarks>
		public IOperator EditOperator(string ID, string ClientID)
		{
			return this.EditOperator(ID,EditOperationType.None,ClientID);
		}

		/// <summary>
		/// Edits an operator.
		/// </summary>
		/// <param name="ID">The ID of the operator to be edited.</param>
		/// <returns>
		/// The operator whose editing lock has been acquired or an empty reference if the operator could not be edited.
		/// </returns>
		/// <remarks>
		/// This method is intended to be used to acquire
		/// a lock in case of the multicast version of this
		/// library. By leaving the intended operation unspecified,
		/// operators should not have their visibility effected.
		/// </remarks>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator EditOperator(string ID)
		{
			return this.EditOperator(ID,EditOperationType.None,this._ID);
		}

		/// <summary>
		/// Deletes an existing operator.
		/// </summary>
		/// <param name="ID">The ID of the operator to be deleted.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// The deleted operator on success or an empty reference on a failed operation.
		/// </returns>
		public IOperator DeleteOperator(string ID, string ClientID)
		{
			#region Parameter validation
			if(ID == "")
			{
				this._LastException = new Exception("The DeleteOperator method call contained invalid parameters: ID must not be empty.");
				return null;
			}
			if(ClientID == "")
			{
				this._LastException = new Exception("The DeleteOperator method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}
			#endregion

			try
			{
				if(this._ServiceProxy==null)
				{
					if(this._AccessManager != null)
					{
						if(!this._AccessManager.ValidateAccess<IOperator>(this,ClientID,AccessPermissionType.Write))
						{
							this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
							RaiseOnDeleteOperator(null);
							return null;
						}
					}

					if(this._Items.ContainsKey(ID) && this._Items[ID].EditState.ApplyStateChange(ClientID,EditOperationType.Delete))
					{
						IOperator ret = this._Items[ID];
						this._Items.Remove(ID);
						if(this._ConfigurationFolder!=null) this._ConfigurationFolder.Delete(ID);
						RaiseOnDeleteOperator(ret);
						RaiseOnCollectionChange();
						if(ClientID==this._ID && this._ServiceStub != null) this._ServiceStub.BroadcastFunctionResult("DeleteOperator",ret);
						return ret;
					}
					RaiseOnDeleteOperator(null);
					return null;
				}
				this._ServiceProxy.ForwardFunctionCall("DeleteOperator",new object[]{ID,ClientID});
				return null;
			}
			catch(Exception e)
			{
				this._LastException = e;
				return null;
			}
		}

		/// <summary>
		/// Deletes an existing operator.
		/// </summary>
		/// <param name="ID">The ID of the operator to be deleted.</param>
		/// <returns>
		/// The deleted operator on success or an empty reference on a failed operation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator DeleteOperator(string ID)
		{
			return this.DeleteOperator(ID,this._ID);
		}

		/// <summary>
		/// Updates an existing operator.
		/// </summary>
		/// <param name="ModifiedOperator">The modified operator.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// The updated operator on success or an empty reference on a failed operation.
		/// </returns>
		public IOperator UpdateOperator(IOperator ModifiedOperator, string ClientID)
		{
			#region Parameter validation
			if(ModifiedOperator==null)
			{
				this._LastException = new Exception("The UpdateOperator method call contained invalid parameters: ModifiedOperator null reference.");
				return null;
			}
			if(ClientID == "")
			{
				this._LastException = new Exception("The UpdateOperator method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}
			#endregion

			try
			{
				if(this._ServiceProxy==null)
				{
					if(this._AccessManager != null)
					{
						if(!this._AccessManager.ValidateAccess<IOperator>(this,ClientID,AccessPermissionType.Write))
						{
							this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
							RaiseOnUpdateOperator(null);
							return null;
						}
					}

					if(this._Items.ContainsKey(ModifiedOperator.ID) && this._Items[ModifiedOperator.ID].EditState.ApplyStateChange(ClientID,EditOperationType.Update))
					{
						ModifiedOperator.EditState	= this._Items[ModifiedOperator.ID].EditState;
						this._Items[ModifiedOperator.ID] = ModifiedOperator;
						if(this._ConfigurationFolder!=null) this._ConfigurationFolder.Save(ModifiedOperator);
						RaiseOnUpdateOperator(ModifiedOperator);
						RaiseOnCollectionChange();
						if(ClientID==this._ID && this._ServiceStub != null) this._ServiceStub.BroadcastFunctionResult("UpdateOperator",ModifiedOperator);
						return ModifiedOperator;
					}
					RaiseOnUpdateOperator(null);
					return null;
				}
				this._ServiceProxy.ForwardFunctionCall("UpdateOperator",new object[]{ModifiedOperator,ClientID});
				return null;
			}
			catch(Exception e)
			{
				this._LastException = e;
				return null;
			}
		}

		/// <summary>
		/// Updates an existing operator.
		/// </summary>
		/// <param name="ModifiedOperator">The modified operator.</param>
		/// <returns>
		/// The updated operator on success or an empty reference on a failed operation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator UpdateOperator(IOperator ModifiedOperator)
		{
			return this.UpdateOperator(ModifiedOperator,this._ID);
		}

		/// <summary>
		/// Releases the editing lock on an operator.
		/// </summary>
		/// <param name="ID">The ID of the operator to be released.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// The released operator on success or an empty reference on a failed operation.
		/// </returns>
		public IOperator ReleaseOperator(string ID, string ClientID)
		{
			#region Parameter validation
			if(ID == "")
			{
				this._LastException = new Exception("The ReleaseOperator method call contained invalid parameters: ID must not be empty.");
				return null;
			}
			if(ClientID == "")
			{
				this._LastException = new Exception("The ReleaseOperator method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}
			#endregion

			try
			{
				if(this._ServiceProxy==null)
				{
					if(this._AccessManager != null)
					{
						if(!this._AccessManager.ValidateAccess<IOperator>(this,ClientID,AccessPermissionType.Write))
						{
							this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
							if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnReleaseOperator(null);
							return null;
						}
					}

					if(this._Items.ContainsKey(ID) && this._Items[ID].EditState.ApplyStateChange(ClientID,EditOperationType.Release))
					{
						if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnReleaseOperator(this._Items[ID]);
						return this._Items[ID];
					}
					if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnReleaseOperator(null);
					return null;
				}
				this._ServiceProxy.ForwardFunctionCall("ReleaseOperator",new object[]{ID,ClientID},true);
				return null;
			}
			catch(Exception e)
			{
				this._LastException = e;
				return null;
			}
		}

		/// <summary>
		/// Releases the editing lock on an operator.
		/// </summary>
		/// <param name="ID">The ID of the operator to be released.</param>
		/// <returns>
		/// The released operator on success or an empty reference on a failed operation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator ReleaseOperator(string ID)
		{
			return this.ReleaseOperator(ID,this._ID);
		}

		/// <summary>
		/// Clears all configurations.
		/// </summary>
		/// <param name="ClearanceBehaviour">The desired behaviour upon an unsuccessful clearance.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// An array of cleared operators on success or an emtpy reference on a failed operation.
		/// </returns>
		public IOperator[] ClearOperators(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
		{
			#region Parameter validation
			if(ClientID == "")
			{
				this._LastException = new Exception("The ClearOperators method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}
			#endregion

			try
			{
				if(this._ServiceProxy==null)
				{
					if(this._AccessManager != null)
					{
						if(!this._AccessManager.ValidateAccess<IOperator>(this,ClientID,AccessPermissionType.Write))
						{
							this._LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
							RaiseOnClearOperators(null);
							return null;
						}
					}

					System.Collections.Generic.List<IOperator> ClearedOperators = new System.Collections.Generic.List<IOperator>();
					foreach(IOperator DeletedOperator in this._Items.Values)
					{
						if(DeletedOperator.EditState.ApplyStateChange(ClientID,EditOperationType.Edit))
						{
							ClearedOperators.Add(DeletedOperator);
						}
						else if(ClearanceBehaviour == ClearanceBehaviourType.Rollback)
						{
							foreach(IOperator UndeletedOperator in ClearedOperators)
							{
								UndeletedOperator.EditState.ApplyStateChange(ClientID,EditOperationType.Release);
							}
							ClearedOperators.Clear();
							break;
						}
					}

					foreach(IOperator Operator in ClearedOperators)
					{
						this._Items.Remove(Operator.ID);
						if(this._ConfigurationFolder!=null) this._ConfigurationFolder.Delete(Operator.ID);
					}
					RaiseOnClearOperators(ClearedOperators.ToArray());
					if(ClearedOperators.Count>0) RaiseOnCollectionChange();
					if(ClientID==this._ID && this._ServiceStub != null) this._ServiceStub.BroadcastFunctionResult("ClearOperators",ClearedOperators.ToArray());
					return ClearedOperators.ToArray();
				}
				this._ServiceProxy.ForwardFunctionCall("ClearOperators",new object[]{ClearanceBehaviour,ClientID});
				return null;
			}
			catch(Exception e)
			{
				this._LastException = e;
				return null;
			}
		}

		/// <summary>
		/// Clears all configurations.
		/// </summary>
		/// <param name="ClearanceBehaviour">The desired behaviour upon an unsuccessful clearance.</param>
		/// <returns>
		/// An array of cleared operators on success or an emtpy reference on a failed operation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator[] ClearOperators(ClearanceBehaviourType ClearanceBehaviour)
		{
			return this.ClearOperators(ClearanceBehaviour,this._ID);
		}

		/// <summary>
		/// Clears all configurations.
		/// </summary>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// An array of cleared operators on success or an emtpy reference on a failed operation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the ClearanceBehaviour parameter that then builds on the default value 'Rollback'.
		/// </remarks>
		public IOperator[] ClearOperators(string ClientID)
		{
			return this.ClearOperators(ClearanceBehaviourType.Rollback,ClientID);
		}

		/// <summary>
		/// Clears all configurations.
		/// </summary>
		/// <returns>
		/// An array of cleared operators on success or an emtpy reference on a failed operation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the ClearanceBehaviour parameter that then builds on the default value 'Rollback'.
		/// </remarks>
		public IOperator[] ClearOperators()
		{
			return this.ClearOperators(ClearanceBehaviourType.Rollback,this._ID);
		}

		/// <summary>
		/// Validates login for operators.
		/// </summary>
		/// <param name="Login">The Login.</param>
		/// <param name="Password">The password.</param>
		/// <param name="CaseSensitiveLogin">Indicates case sensitivity upon validating the login.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// ADMINISTRATOR PERMISSION!
		/// The validated operator on success or an empty reference on a failed validation.
		/// </returns>
		public IOperator ValidateLogin(string Login, string Password, bool CaseSensitiveLogin, string ClientID)
		{
			try
			{
				if(this._ServiceProxy==null)
				{
					IOperator ret = null;
					foreach(IOperator Op in this._Items.Values)
					{
						if(string.Compare(Op.Login,Login,!CaseSensitiveLogin)==0)
						{
							if(Op.ValidatePassword(Password))
							{
								ret = Op;
								break;
							}
						}
					}

					if(ClientID == this._ID || this._RaiseClientInfoEvents) RaiseOnValidateLogin(ret);
					return ret;
				}
				this._ServiceProxy.ForwardFunctionCall("ValidateLogin",new object[]{Login,Password,CaseSensitiveLogin,ClientID},true);
				return null;
			}
			catch(Exception e)
			{
				this._LastException = e;
				return null;
			}
		}

		/// <summary>
		/// Validates login for operators.
		/// </summary>
		/// <param name="Login">The Login.</param>
		/// <param name="Password">The password.</param>
		/// <param name="CaseSensitiveLogin">Indicates case sensitivity upon validating the login.</param>
		/// <returns>
		/// ADMINISTRATOR PERMISSION!
		/// The validated operator on success or an empty reference on a failed validation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator ValidateLogin(string Login, string Password, bool CaseSensitiveLogin)
		{
			return this.ValidateLogin(Login,Password,CaseSensitiveLogin,this._ID);
		}

		/// <summary>
		/// Validates login for operators.
		/// </summary>
		/// <param name="Login">The Login.</param>
		/// <param name="Password">The password.</param>
		/// <param name="ClientID">The ID of the requesting instance.</param>
		/// <returns>
		/// ADMINISTRATOR PERMISSION!
		/// The validated operator on success or an empty reference on a failed validation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the CaseSensitiveLogin parameter that then builds on the default value 'true'.
		/// </remarks>
		public IOperator ValidateLogin(string Login, string Password, string ClientID)
		{
			return this.ValidateLogin(Login,Password,true,ClientID);
		}

		/// <summary>
		/// Validates login for operators.
		/// </summary>
		/// <param name="Login">The Login.</param>
		/// <param name="Password">The password.</param>
		/// <returns>
		/// ADMINISTRATOR PERMISSION!
		/// The validated operator on success or an empty reference on a failed validation.
		/// </returns>
		/// <remarks>
		/// This method signature omits the CaseSensitiveLogin parameter that then builds on the default value 'true'.
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		public IOperator ValidateLogin(string Login, string Password)
		{
			return this.ValidateLogin(Login,Password,true,this._ID);
		}

		/// <summary>
		/// Validates login for operators.
		/// </summary>
		/// <param name="Login">The Login.</param>
		/// <param name="Password">The password.</param>
		/// <param name="CaseSensitiveLogin">Indicates case sensitivity upon validating the login.</param>
		/// <returns>
		/// True if the login has been validated, false otherwise.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// </remarks>
		[WebMethod()]
		public bool WMValidateLogin(string Login, string Password, bool CaseSensitiveLogin)
		{
			return this.ValidateLogin(Login,Password,CaseSensitiveLogin,this._ID)!=null;
		}

		/// <summary>
		/// Validates login for operators.
		/// </summary>
		/// <param name="Login">The Login.</param>
		/// <param name="Password">The password.</param>
		/// <returns>
		/// True if the login has been validated, false otherwise.
		/// </returns>
		/// <remarks>
		/// This method signature omits the client ID parameter that is automatically substituted with the default client ID.
		/// This method signature omits the CaseSensitiveLogin parameter that then builds on the default value 'true'.
		/// </remarks>
		[WebMethod()]
		public bool WMValidateLogin(string Login, string Password)
		{
			return this.ValidateLogin(Login,Password,true,this._ID)!=null;
		}

		/// <summary>
		/// Validates the permitted operation for an operator to access a specific configuration collection.
		/// </summary>
		/// <param name="Configuration">The configuration collection whose access policy is subject to validation.</param>
		/// <param name="OperatorID">The operator whose access permission is subject to validation.</param>
		/// <param name="RequiredPermission">The access permission required for the operation. Common values are Write and Read.</param>
		/// <returns>
		/// True if the access is permitted, false otherwise.
		/// </returns>
		/// <remarks>
		/// Returns true if this collection is not active.
		/// Returns false if Configuration.AccessPermission is Deny or lower than RequiredPermission.
		/// Otherwise OperatorID has to be among the items of this collection and the operator has to be active;
		/// for the operator's access mapping of the configuration's type, the result is whether the mapped
		/// permission is at least RequiredPermission, or, if Configuration.AccessPermission is CheckAccessLevel,
		/// whether Operator.OperationLevel is at least Configuration.AccessLevelRead or Configuration.AccessLevelWrite.
		/// </remarks>
		public bool ValidateAccess<T>(IConfigurationCollection<T> Configuration, string OperatorID, AccessPermissionType RequiredPermission)
			where T : IConfigurationBase
		{
			try
			{
				if(!this._Active) return true;
				if(Configuration.AccessPermission == AccessPermissionType.Deny || (int)Configuration.AccessPermission < (int)RequiredPermission) return false;
				if(this._Items.ContainsKey(OperatorID))
				{
					IOperator Op = this._Items[OperatorID];
					if(!Op.Active) return false;
					for(int i = 0; i < Op.AccessMappings.Length; i++)
					{
						if(Op.AccessMappings[i].ObjectType == Configuration.GetType())
						{
							if(Configuration.AccessPermission == AccessPermissionType.CheckAccessLevel)
							{
								switch(RequiredPermission)
								{
									case AccessPermissionType.Read: return Op.OperationLevel >= Configuration.AccessLevelRead;
									case AccessPermissionType.Write: return Op.OperationLevel >= Configuration.AccessLevelWrite;
								}
							}
							else
							{
								return (int)Op.AccessMappings[i].AccessPermission >= (int)RequiredPermission;
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				this._LastException = e;
			}
			return false;
		}
	}
}
