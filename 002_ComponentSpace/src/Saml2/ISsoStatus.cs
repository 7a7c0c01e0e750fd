using System.Threading.Tasks;

namespace ComponentSpace.Saml2
{
	/// <summary>
	/// SSO status.
	/// </summary>
	public interface ISsoStatus
	{
		#region Public Methods
		/// <summary>
		/// Is there an active SSO session?
		/// </summary>
		/// <returns>True; if there is an active SSO session.</returns>
		bool IsSso();

		/// <summary>
		/// Is there an active SSO session with the partner?
		/// </summary>
		/// <param name="partnerName">Name of the partner.</param>
		/// <returns>True; if there is an active SSO session.</returns>
		bool IsSso(string partnerName);

		/// <summary>
		/// Is there an SSO completion pending?
		/// </summary>
		/// <returns>True; if SSO completion is pending, else false.</returns>
		bool IsSsoCompletionPending();

		/// <summary>
		/// Is there an SSO completion with the partner pending?
		/// </summary>
		/// <param name="partnerName">Name of the partner.</param>
		/// <returns>True; if SSO completion is pending, else false.</returns>
		bool IsSsoCompletionPending(string partnerName);

		/// <summary>
		/// Is there an SLO completion pending?
		/// </summary>
		/// <returns>True; if SLO completion is pending, else false.</returns>
		bool IsSloCompletionPending();

		/// <summary>
		/// Is there an SLO completion with the partner pending?
		/// </summary>
		/// <returns>True; if SLO completion is pending, else false.</returns>
		bool IsSloCompletionPending(string partnerName);

		/// <summary>
		/// Can SLO be performed?
		/// </summary>
		/// <returns>True; if SLO can be performed, else false.</returns>
		Task<bool> CanSloAsync();

		/// <summary>
		/// Can SLO be performed with the partner?
		/// </summary>
		/// <param name="partnerName">Name of the partner.</param>
		/// <returns>True; if SLO can be performed, else false.</returns>
		Task<bool> CanSloAsync(string partnerName);

		/// <summary>
		/// Gets the partner name for a pending response.
		/// </summary>
		/// <param name="correlationID">Correlation ID for the pending response.</param>
		/// <returns>Partner Name.</returns>
		string GetPartnerPendingResponse(string correlationID);

		/// <summary>
		/// Gets the partners for pending responses.
		/// </summary>
		/// <returns>Partner names.</returns>
		string[] GetPartnersPendingResponse();
		#endregion
	}
}
