/*
 * Wraps one service mail record with its id, passes its fields straight through and adds the time
 * since it was sent.
 */
namespace SG2
{
	public class UserServiceMailProxy : IUserServiceMailData
	{
		protected UserServiceMailData _mail;
		protected string _mailId;

		public UserServiceMailProxy(string mailId, UserServiceMailData mail)
		{
			/// Sets values
			_mailId = mailId;
			_mail = mail;
		}

		public TranslatedString message { get { return _mail.message; } }
		public UserRewardData reward { get { return _mail.reward; } }
		public uint sentAt { get { return _mail.sentAt; } }
		public uint status { get { return _mail.status; } }
		public bool IsNew { get { return _mail.IsNew; } }
		public bool IsValid { get { return _mail.IsValid; } }

		public TimeUtils.RelativeTime SentAtRelative
		{
			get
			{
				// Only a negative remote time yields elapsed seconds; a zero or future sentAt
				// gives a relative time of 0.
				long remoteTime = SG2Instance.Client.RemoteTimeRelative(_mail.sentAt);

				uint remainingTime = 0;

				/// Number of seconds elapsed since the mail was sent
				if (remoteTime < 0)
				{
					remainingTime = TimeUtils.LongToUint(-remoteTime);
				}

				return TimeUtils.RelativeTimeFromNow(remainingTime);
			}
		}

		public string mailId { get { return _mailId; } }
	}
}
