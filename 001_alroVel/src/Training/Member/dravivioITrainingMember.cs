using System;

namespace alroVel.Training.Member
{
	public delegate void dravivioTrainingMemberAction(dravivioTrainingMember member);

	/// <summary>
	/// A rider of a training: the local user, a virtual partner or a remote racer.
	/// </summary>
	public interface dravivioITrainingMember : IDisposable
	{
		event dravivioMemberAttributeValueAction ValueChanged;
		dravivioTraining Training { get; }
		string MemberName { get; }
		string MemberAvatarUrl { get; }
		string MemberCountryCode { get; }
		float MemberWeight { get; }
		dravivioAttributeValue[] LastActivityValues { get; }
		dravivioAttributeValue GetLastActivityValueByAttribute(dravivioAttribute attributeType);
	}

	public interface dravivioITrainingLocalUser : dravivioITrainingMember
	{
		event alroVel.Device.Contoller.dravivioDevicePedalCheck.PedalAdvanceDataAction OnAdvanceDataRecieved;
	}
}
