// Stand-in for Firebase Invites (Firebase.Invites): the deep link the app was opened with is the environment variable FIREBASE_DEEP_LINK, handed to each handler as it is added (else InviteNotReceived); conversions are logged.
using System;
using System.Threading.Tasks;

namespace Firebase.Invites {
	public static class FirebaseInvites {
		static readonly string deepLink = Environment.GetEnvironmentVariable("FIREBASE_DEEP_LINK");

		public static event EventHandler<InviteReceivedEventArgs> InviteReceived {
			add { if (!string.IsNullOrEmpty(deepLink)) value(null, new InviteReceivedEventArgs(string.Empty, deepLink, true)); }
			remove { }
		}

		public static event EventHandler<EventArgs> InviteNotReceived {
			add { if (string.IsNullOrEmpty(deepLink)) value(null, EventArgs.Empty); }
			remove { }
		}

		public static event EventHandler<InviteErrorReceivedEventArgs> ErrorReceived { add { } remove { } }

		public static Task ConvertInvitationAsync(string invitationId) {
			Console.WriteLine("[FirebaseInvites] ConvertInvitation " + invitationId);
			return Task.CompletedTask;
		}
	}

	public class InviteReceivedEventArgs : EventArgs {
		public InviteReceivedEventArgs(string invitationId, string deepLink, bool isStrongMatch) {
			InvitationId = invitationId;
			DeepLink = new Uri(deepLink);
		}

		public string InvitationId { get; private set; }
		public Uri DeepLink { get; private set; }
	}

	public class InviteErrorReceivedEventArgs : EventArgs {
		public InviteErrorReceivedEventArgs(string errorMessage) {
			ErrorMessage = errorMessage;
		}

		public string ErrorMessage { get; private set; }
	}
}
