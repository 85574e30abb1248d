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

	// The three enums below are cast from the integers that the server sends in a call update; the
	// values are the server's own.

	/// <summary>
	/// The state of a call, from //user/call/state.
	/// </summary>
	public enum CallStateEnum
	{
	}

	/// <summary>
	/// The release cause of a call, from //user/call/releaseCause.
	/// </summary>
	public enum DisconnectModeEnum
	{
	}

	/// <summary>
	/// Which side of the call the user is, from //user/call/personality: tells outgoing calls from
	/// incoming ones.
	/// </summary>
	public enum PersonalityEnum
	{
	}
}
