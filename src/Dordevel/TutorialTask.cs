/*
 * Plain data for one tutorial step: its kind, message, press count and flags for raycast blocking,
 * pausing and bots.
 */
using UnityEngine;

namespace Dordevel
{
	public class TutorialTask
	{
		public enum Type
		{
			message,
			power,
			zero,
			press,
			hold,
			damage,
			wait
		}
		public bool blockRaycast;
		public string messageText;
		public Type type;
		public int pressCount = 1;
		public Message message;
		public bool isBot;
		public bool pause;

        public bool super;
    }
}
