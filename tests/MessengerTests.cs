// Messenger: the bus rules the jobs rest on (exact runtime type, no duplicate listeners, removal).
using SollaVik;
using Xunit;

public class MessengerTests
{
	class Ping : Message { }
	/// <summary>
	/// Pong derives from Ping, so a dispatch typed as Ping carrying a Pong shows which type picks
	/// the listeners.
	/// </summary>
	class Pong : Ping { }

	[Fact]
	public void DeliversByExactRuntimeType()
	{
		int pings = 0, pongs = 0;
		Messenger.MessageDelegate<Ping> onPing = m => pings++;
		Messenger.MessageDelegate<Pong> onPong = m => pongs++;
		Messenger.AddListener(onPing);
		Messenger.AddListener(onPong);

		// Declared as Ping but a Pong at runtime, so only the Pong listener runs.
		Messenger.Dispatch<Ping>(new Pong());
		Assert.Equal(0, pings);
		Assert.Equal(1, pongs);

		Messenger.Dispatch(new Ping());
		Assert.Equal(1, pings);

		// The bus is static, so listeners are removed to leave later tests unaffected.
		Messenger.RemoveListener(onPing);
		Messenger.RemoveListener(onPong);
	}

	[Fact]
	public void ListenerAddedTwiceIsCalledOnceUntilRemoved()
	{
		int calls = 0;
		Messenger.MessageDelegate<Ping> onPing = m => calls++;
		Messenger.AddListener(onPing);
		Messenger.AddListener(onPing);

		Messenger.Dispatch(new Ping());
		Assert.Equal(1, calls);

		Messenger.RemoveListener(onPing);
		Messenger.Dispatch(new Ping());
		Assert.Equal(1, calls);
	}
}
