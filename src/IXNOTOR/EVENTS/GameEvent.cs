/*
 * Carries an event kind, the receiving class's name, and any control involved.
 */
namespace EVENTS
{
	public class GameEvent
	{
		public GameEventType gameEvent;
		public string target;
		public dfControl control;

		public GameEvent(GameEventType gameEvent, string target) {
			this.gameEvent = gameEvent;
			this.target = target;
		}
	}
}
