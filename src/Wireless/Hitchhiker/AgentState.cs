/*
 * Steps of a connection attempt: preparation, association, authentication, DHCP, DNS, then a web
 * request and its response. Every in-progress step has a failed outcome, and all of them except
 * preparation also have a successful one.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	public enum AgentState {
		
		/// <summary>
		/// Idle is zero, so default(AgentState) is Idle.
		/// </summary>
		Idle=0,
		Preparing,
		FailedPreparation,
		Associating ,
		SkippedAssociation,
		FailedAssociation ,
		SuccessfulAssociation,
		Authenticating ,
		FailedAuthentication,
		SuccessfulAuthentication,
		ContactingDhcp ,
		FailedContactDhcp ,
		SuccessfulContactDhcp,
		ContactingDns ,
		FailedContactDns ,
		SuccessfulContactDns ,
		ConnectingWebServer ,
		FailedConnectWebServer ,
		SuccessfulConnectWebServer,
		SendingRequestToWebServer ,
		FailedSendRequestToWebServer ,
		SuccessfulSendRequestToWebServer ,
		ReceivingResponseFromWebServer ,
		FailedReceiveResponseFromWebServer ,
		SuccessfulReceiveResponseFromWebServer,
		SuccessfulRedirectedConnection,
		SuccessfulDirectConnection,
	}
}
