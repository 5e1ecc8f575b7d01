/*
 * Abstract participant with a name, an id and a speed. Subclasses define how a Message is sent.
 */
namespace Dordevel
{
	using UnityEngine;
	using ExitGames.Client.Photon;

	public abstract class Player {

		public string name;
		public string participantId;
		public float speed;

		public abstract void SendMessage (Message message);

		public string ToString()
		{
			string str = "";
			str += "PLAYER\n";
			str += "NAME = "+name+"\n";
			str += "ID = "+participantId+"\n";
			return str;
		}
		public Player()
		{
		}
	}
}
