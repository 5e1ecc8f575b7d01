/*
 * Bundles a sending Player with a Message so both travel as one value.
 */
namespace Dordevel
{
    public class MessagePair
    {
        public Player sender;
        public Message message;

        public MessagePair(Player sender, Message msg)
        {
            this.sender = sender;
            this.message = msg;
        }
    }
}
