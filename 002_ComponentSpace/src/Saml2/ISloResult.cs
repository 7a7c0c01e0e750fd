namespace ComponentSpace.Saml2
{
	/// <summary>
	/// Single logout result.
	/// </summary>
	public interface ISloResult
	{
		#region Public Methods
		/// <summary>
		/// Gets the correlation ID.
		/// </summary>
		string CorrelationID { get; }

		/// <summary>
		/// Gets the partner name.
		/// </summary>
		string PartnerName { get; }

		/// <summary>
		/// Is the result a Single Logout response?
		/// </summary>
		bool IsResponse { get; }

		/// <summary>
		/// Has the Single Logout completed?
		/// </summary>
		bool HasCompleted { get; }

		/// <summary>
		/// Gets the logout reason.
		/// </summary>
		/// <remarks>
		/// Only set on initiation messages.
		/// </remarks>
		string LogoutReason { get; }

		/// <summary>
		/// Gets the relay state.
		/// </summary>
		string RelayState { get; }
		#endregion
	}
}
