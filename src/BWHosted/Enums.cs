using System;

namespace PRIRORIO.DS.NetworkSolutions.CTI.BWHosted
{
	/// <summary>
	/// The commandType of a received <see cref="BWMessage"/>; Unrecognized when it is none of these.
	/// </summary>
	public enum MessageTypeEnum
	{
		Unrecognized = 0,
		responseAuthentication,
		registerResponse,
		sessionUpdate,
		profileUpdate,
		callUpdate,
		callControlInfo
	}

	/// <summary>
	/// The state of a call, from //user/call/state.
	/// </summary>
	public enum CallStateEnum
	{
		Idle = 0,
		Alerting = 1,
		Dialing = 2,
		Connected = 3
	}

	/// <summary>
	/// The release cause of a call, from //user/call/releaseCause.
	/// </summary>
	public enum DisconnectModeEnum
	{
		None = 0
	}

	/// <summary>
	/// Which side of the call the user is, from //user/call/personality: tells outgoing calls from
	/// incoming ones.
	/// </summary>
	public enum PersonalityEnum
	{
		Outgoing = 0,
		Incoming = 1
	}
}
