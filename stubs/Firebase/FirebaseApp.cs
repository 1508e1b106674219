// Stand-in for Firebase (Firebase.FirebaseApp): its dependencies are always available.
using System.Threading.Tasks;

namespace Firebase {
	public enum DependencyStatus {
		Available,
		UnavailableOther
	}

	public class FirebaseApp {
		public static DependencyStatus CheckDependencies() {
			return DependencyStatus.Available;
		}

		public static Task<DependencyStatus> FixDependenciesAsync() {
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
