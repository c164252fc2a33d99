namespace SG2 {
	// Logging utilities.
	public class LoggingUtils {
		// Get logging text from data object, handling null.
		public static string ObjectToString(ILoggableObject data) {
			// Check the excetional case.
			if (data == null) {
				// A null object logs as an empty string, so callers can pass optional members
				// without checking them.
				return string.Empty; // handle empty
			}

			// Use standard implementaion.
			return data.ToLogString();
		}

		// Get logging text from request, handling null.
		public static string RequestToString(ITokenizedRequest request) {
			// Check the excetional case.
			if (request == null) {
				// A null request logs as an empty string rather than throwing.
				return string.Empty; // handle empty
			}

			// Use standard implementaion.
			return string.Format("time={0},ctoken={1},stoken={2},platform={3},client={4},rtoken={5},rcount={6},otime={7}",
				request.time,
				request.ctoken,
				request.stoken,
				request.platform,
				request.client,
				request.rtoken,
				request.rcount,
				request.otime
			);
		}

		// Get logging text from response, handling null.
		public static string ResponseToString(ITokenizedResponse response) {
			// Check the excetional case.
			if (response == null) {
				// A null response logs as an empty string rather than throwing.
				return string.Empty; // handle empty
			}

			// Use standard implementaion.
			return string.Format("time={0},ctoken={1},stoken={2},error={3},otime={4}",
				response.time,
				response.ctoken,
				response.stoken,
				response.error,
				response.otime
			);
		}
	}
}
