// Stand-in for Firebase Invites (Firebase.Invites): no invite reaches this machine, so the events never fire; conversions are logged.
using System;
using System.Threading.Tasks;

namespace Firebase.Invites {
	public static class FirebaseInvites {
		public static event EventHandler<InviteReceivedEventArgs> InviteReceived;
		public static event EventHandler<EventArgs> InviteNotReceived;
		public static event EventHandler<InviteErrorReceivedEventArgs> ErrorReceived;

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
