/*
 * Pairs a friend mail proxy with a reward flag. sentAt, mailId and message read straight through
 * to friendMail, so friendMail must be set first.
 */
using SG2;

public class MailData
{
	public bool isReward;
	public UserFriendMailProxy friendMail;

	public uint sentAt
	{
		get {
			return friendMail.sentAt;
		}
	}

	public string mailId
	{
		get {
			return friendMail.mailId;
		}
	}

	public string message
	{
		get {
			return friendMail.message;
		}
	}
}
