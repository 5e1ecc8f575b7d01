/*
 * Serializable network message holding a type, a flag, a float and a sequence number, written to a
 * fixed binary layout and read back in the same field order.
 */
namespace Dordevel
{
	using UnityEngine;
	using System.IO;
    [System.Serializable]
    public class Message {
        [SerializeField]
        public MessageType type;
        [SerializeField]
        public bool status;
        [SerializeField]
        public float value;
        [SerializeField]
        public int messageNum;

		public Message(byte[] bytes)
		{
			try
			{
				// Reads in the order the bytes getter writes: Int32 type, bool, Single, Int32,
				// which is 13 bytes in all.
				using (var reader = new BinaryReader(new MemoryStream(bytes)))
				{
					this.type = (MessageType)reader.ReadInt32();
					this.status = reader.ReadBoolean();
					this.value = reader.ReadSingle();
					this.messageNum = reader.ReadInt32();
				}
			}
			catch
			{
				// A failure is only logged. Fields read before it keep their values and the rest
				// stay at their defaults.
				Debug.LogError("Message deserialization error");
			}
		}
		
		public byte[] bytes
		{
			get{
				var stream = new MemoryStream();
				using (var writer = new BinaryWriter(stream))
				{
					writer.Write((int)type);
					writer.Write(status);
					writer.Write(value);
					writer.Write(messageNum);
				}
				return stream.ToArray();
			}
		}

        public Message(MessageType type)
        {
            this.type = type;
        }

        public Message()
        {

        }

        public override string ToString()
        {
            return type.ToString() + " status= "+ status+" value= "+value;
        }
    }
}
